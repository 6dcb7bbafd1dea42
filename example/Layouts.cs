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

    /// <summary>The player body as the game keeps it (GM.CurrentPlayerBody), with its head and a hitbox
    /// collider on AgentBody.</summary>
    public static FVRPlayerBody Player(int iff = 0)
    {
        GameObject body = Part("PlayerBody");
        FVRPlayerBody player = body.AddComponent<FVRPlayerBody>();
        player.PlayerIFF = iff;
        player.Head = Part("Head", body, new Vector3(0f, 1.7f, 0f)).transform;
        GameObject torso = Part("Torso", body, new Vector3(0f, 1.2f, 0f));
        torso.layer = LayerMask.NameToLayer("AgentBody");
        torso.AddComponent<SphereCollider>().radius = 0.3f;
        torso.AddComponent<FVRPlayerHitbox>();
        body.SetActive(true);
        GM.CurrentPlayerBody = player;
        return player;
    }

    /// <summary>A revolving launcher with five chambers on its cylinder, loaded as a save restores it
    /// (-1 for an empty chamber).</summary>
    public static Arwen RevolvingLauncher(params int[] rounds)
    {
        GameObject root = Part("Arwen");
        Arwen arwen = root.AddComponent<Arwen>();
        arwen.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.4f)).transform;
        arwen.EjectionPos = Part("EjectionPort", root, new Vector3(0.04f, 0.03f, 0f)).transform;
        arwen.Trigger = Part("Trigger", root, new Vector3(0f, -0.05f, 0f)).transform;
        arwen.Hammer = Part("Hammer", root, new Vector3(0f, 0.04f, -0.1f)).transform;
        arwen.BoltTransform = Part("Bolt", root).transform;
        arwen.Point_Bolt_Forward = Part("BoltForward", root).transform;
        arwen.Point_Bolt_Rear = Part("BoltRear", root, new Vector3(0f, 0f, -0.03f)).transform;
        arwen.SafetySwitchLeft = Part("SafetyLeft", root).transform;
        arwen.SafetySwitchRight = Part("SafetyRight", root).transform;
        GameObject cylinder = Part("Cylinder", root, new Vector3(0f, 0f, 0.05f));
        arwen.Cylinder = cylinder.AddComponent<ArwenCylinder>();
        arwen.Cylinder.Arwen = arwen;
        arwen.Chambers = new FVRFireArmChamber[5];
        for (int i = 0; i < 5; i++)
        {
            GameObject chamber = Part("Chamber" + i, cylinder, Quaternion.Euler(0f, 0f, 72f * i) * new Vector3(0f, 0.04f, 0f));
            arwen.Chambers[i] = chamber.AddComponent<FVRFireArmChamber>();
            arwen.Chambers[i].ProxyRound = Part("Proxy", chamber).transform;
            arwen.Chambers[i].ProxyRound.gameObject.SetActive(false);
        }
        root.SetActive(true);
        arwen.SetLoadedChambers(new List<int>(rounds).ConvertAll(r => (FireArmRoundClass)r));
        return arwen;
    }

    /// <summary>A closed-bolt rifle with its bolt, charging handle, bolt release button and bolt catch.</summary>
    public static ClosedBoltWeapon ClosedBoltRifle()
    {
        GameObject root = Part("Rifle");
        ClosedBoltWeapon rifle = root.AddComponent<ClosedBoltWeapon>();
        rifle.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.6f)).transform;
        rifle.Bolt = Part("Bolt", root).AddComponent<ClosedBolt>();
        rifle.Handle = Part("ChargingHandle", root, new Vector3(0f, 0.03f, -0.1f)).AddComponent<ClosedBoltHandle>();
        rifle.Handle.Weapon = rifle;
        rifle.Chamber = Part("Chamber", root).AddComponent<FVRFireArmChamber>();
        Part("BoltRelease", root, new Vector3(-0.02f, 0f, 0f)).AddComponent<AdvanceCloseBoltRelease>();
        root.AddComponent<ClosedBoltHandleCatch>();
        root.SetActive(true);
        return rifle;
    }

    /// <summary>A rifle with a folding bayonet hinged about Z under its muzzle, with a blade collider.</summary>
    public static AdvanceToggleableBayonet BayonetRifle()
    {
        GameObject root = Part("Rifle");
        FVRFireArm rifle = root.AddComponent<FVRFireArm>();
        rifle.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.6f)).transform;
        rifle.StockPos = Part("StockPos", root, new Vector3(0f, 0f, -0.3f)).transform;
        rifle.MP.StabDamageBCP = new Vector3(20f, 0f, 0f);
        GameObject hinge = Part("BayonetHinge", root, new Vector3(0f, -0.02f, 0.55f));
        AdvanceToggleableBayonet bayonet = hinge.AddComponent<AdvanceToggleableBayonet>();
        bayonet.MotionAxis = AdvanceToggleableBayonet.BayonetAxis.Z;
        GameObject blade = Part("Blade", hinge, new Vector3(0f, 0f, 0.1f));
        blade.layer = LayerMask.NameToLayer("NoCol");
        bayonet.BladeColliders = new Collider[] { blade.AddComponent<BoxCollider>() };
        bayonet.BayonetTip = Part("BayonetTip", hinge, new Vector3(0f, 0f, 0.25f)).transform;
        root.SetActive(true);
        return bayonet;
    }

    /// <summary>A hammer-fired under-barrel gun with a live round in its chamber.</summary>
    public static AttachableHammerFirearm UnderBarrelGun()
    {
        GameObject root = Part("UnderBarrelGun");
        AttachableHammerFirearm gun = root.AddComponent<AttachableHammerFirearm>();
        gun.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.3f)).transform;
        gun.Hammer = Part("Hammer", root, new Vector3(0f, 0.02f, -0.05f)).transform;
        gun.Trigger = Part("Trigger", root, new Vector3(0f, -0.03f, 0f)).transform;
        gun.TriggerForwardBackRots = new Vector2(0f, 20f);
        gun.Chamber = Part("Chamber", root).AddComponent<FVRFireArmChamber>();
        root.SetActive(true);
        gun.Chamber.Autochamber(FireArmRoundClass.Buckshot);
        return gun;
    }
}
