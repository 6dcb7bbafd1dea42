// Each component's object layout as the item's prefab would hold it: built inactive, fields set,
// then activated. The scenes and the tests use the same layouts.
using System.Collections.Generic;
using FistVR;
using UnityEngine;
using static Host;

public static class Layouts
{
    public static PIPScopeControllerLadder Ladder(params float[] rots)
    {
        GameObject scope = Part("Scope");
        PIPScopeControllerLadder controller = scope.AddComponent<PIPScopeControllerLadder>();
        controller.Ladder = Part("Ladder", scope).transform;
        controller.LadderRots = new List<float>(rots);
        scope.SetActive(true);
        return controller;
    }

    public static FVRFireArm StockedFirearm()
    {
        GameObject gun = Part("Rifle");
        FVRFireArm firearm = gun.AddComponent<FVRFireArm>();
        firearm.StockPos = Part("StockPos", gun, new Vector3(0f, 0f, -0.3f)).transform;
        firearm.HasActiveShoulderStock = true;
        gun.AddComponent<AttachableStockFix>();
        gun.SetActive(true);
        return firearm;
    }

    /// <summary>An attachable stock on the firearm whose attachment sits on a mount.</summary>
    public static AttachableStock MountedStock(FVRFireArm firearm)
    {
        GameObject stockObject = Part("FoldingStock", firearm.gameObject);
        AttachableStock stock = stockObject.AddComponent<AttachableStock>();
        stock.Attachment = stockObject.AddComponent<FVRFireArmAttachment>();
        stock.Attachment.curMount = Part("StockMount", firearm.gameObject).AddComponent<FVRFireArmAttachmentMount>();
        return stock;
    }
}
