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

    /// <summary>A loaded launcher with its arming lever (0.2 m of travel along Z) and sight cover.</summary>
    public static AT4 Launcher()
    {
        GameObject root = Part("AT4");
        AT4 launcher = root.AddComponent<AT4>();
        launcher.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.5f)).transform;
        launcher.Chamber = Part("Chamber", root).AddComponent<FVRFireArmChamber>();
        launcher.Trigger = Part("Trigger", root, new Vector3(0f, -0.05f, 0f)).transform;
        GameObject lever = Part("ArmingLever", root);
        launcher.ArmingLever = lever.AddComponent<AT4ArmingLever>();
        launcher.ArmingLever.Weapon = launcher;
        launcher.ArmingLever.LeverRoot = Part("LeverRoot", root, new Vector3(0f, 0.05f, -0.1f)).transform;
        launcher.ArmingLever.RearPoint = Part("LeverRear", root, new Vector3(0f, 0.05f, -0.1f)).transform;
        launcher.ArmingLever.ForwardPoint = Part("LeverForward", root, new Vector3(0f, 0.05f, 0.1f)).transform;
        AT4SightCover cover = Part("SightCover", root).AddComponent<AT4SightCover>();
        cover.Sight = Part("Sight", root, new Vector3(0f, 0.06f, 0f)).transform;
        cover.Cover = Part("Cap", root, new Vector3(0f, 0.08f, -0.2f)).transform;
        cover.CoverRearPos = Part("CoverRear", root, new Vector3(0f, 0.08f, -0.2f)).transform;
        cover.CoverForwardPos = Part("CoverForward", root, new Vector3(0f, 0.08f, 0f)).transform;
        cover.SightUpLocalPos = new Vector3(0f, 0.04f, 0f);
        cover.SightUpRot = new Vector3(60f, 0f, 0f);
        root.SetActive(true);
        launcher.Chamber.Autochamber(FireArmRoundClass.HE);
        return launcher;
    }
}
