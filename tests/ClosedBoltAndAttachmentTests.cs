/*
 * Checks the closed-bolt release button, the charging-handle catch, chamber access, a folding
 * bayonet and an attachable hammer-fired gun. Each test builds its weapon through Layouts, then
 * drives it with simulated grabs, presses, pokes and frame steps. It checks both object state and
 * the log lines that sounds and haptics write. Each test instance makes two hands: the right one
 * usually holds the weapon and the left one works its controls.
 */
using FistVR;
using UnityEngine;
using Xunit;
using static Host;

public class ClosedBoltAndAttachmentTests : WorldTest
{
    private readonly FVRViveHand m_right;
    private readonly FVRViveHand m_left;

    public ClosedBoltAndAttachmentTests()
    {
        m_right = NewHand("RightHand");
        m_left = NewHand("LeftHand");
    }

    /// <summary>
    /// Sets the hand's linear world velocity before the poke because the button judges the poke by
    /// that velocity. Only x and z are set and y stays zero.
    /// </summary>
    private static void Poke(AdvanceCloseBoltRelease button, FVRViveHand hand, float x, float z)
    {
        hand.Input.VelLinearWorld = new Vector3(x, 0f, z);
        button.Poke(hand);
    }

    [Fact]
    public void FastPokeByTheOtherHandReleasesTheBoltOnceThenWaitsOutTheCooldown()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        AdvanceCloseBoltRelease button = rifle.GetComponentInChildren<AdvanceCloseBoltRelease>();
        Grab(m_right, rifle);
        Scenes.LockBack(rifle);
        // A hard poke from the hand that holds the rifle leaves the bolt locked, so only the other
        // hand's pokes count.
        Poke(button, m_right, 0f, -3f);
        // A speed of 0.4 from the left hand is still too slow and 0.6 releases, so the release
        // threshold lies between them.
        Poke(button, m_left, 0f, -0.4f);
        Assert.True(rifle.Bolt.IsBoltLocked());
        // Clears the log so the haptic check below sees only the releasing poke.
        TakeLog();
        Poke(button, m_left, 0f, -0.6f);
        Assert.False(rifle.Bolt.IsBoltLocked());
        Assert.Contains("LeftHand: haptic buzz BeginInteraction", TakeLog());

        Scenes.LockBack(rifle);
        // Ten frames after the last release the button is still cooling down, so even a fast poke
        // is ignored. Three more frames end the cooldown.
        Frames(10);
        Poke(button, m_left, 0f, -1f);
        Assert.True(rifle.Bolt.IsBoltLocked());
        Frames(3);
        Poke(button, m_left, 0f, -1f);
        Assert.False(rifle.Bolt.IsBoltLocked());
    }

    [Fact]
    public void DirectionalSlapMustFollowTheInwardNormal()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        AdvanceCloseBoltRelease button = rifle.GetComponentInChildren<AdvanceCloseBoltRelease>();
        // With the direction check on, speed alone is not enough. A purely sideways poke and one
        // moving along +z both fail, while one with a -z component releases the bolt.
        button.CheckSlapDirection = true;
        Scenes.LockBack(rifle);
        Poke(button, m_left, 1f, 0f);
        Poke(button, m_left, 0f, 1f);
        Assert.True(rifle.Bolt.IsBoltLocked());
        Poke(button, m_left, 1f, -0.5f);
        Assert.False(rifle.Bolt.IsBoltLocked());
    }

    [Fact]
    public void GrabbedButtonReleasesTheBoltOnItsInputAndLetsGo()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        AdvanceCloseBoltRelease button = rifle.GetComponentInChildren<AdvanceCloseBoltRelease>();
        Scenes.LockBack(rifle);
        // Grabbing the button does not release the bolt, even over two frames. Only the
        // touchpad-down input does, and the button then leaves the hand.
        Grab(m_left, button);
        Frames(2);
        Assert.True(rifle.Bolt.IsBoltLocked());
        Press(m_left, i => i.TouchpadDown = true);
        Assert.False(rifle.Bolt.IsBoltLocked());
        Assert.False(button.IsHeld);

        // In streamlined mode the AX button stands in for the touchpad press.
        m_left.IsInStreamlinedMode = true;
        Scenes.LockBack(rifle);
        Grab(m_left, button);
        Press(m_left, i => i.AXButtonDown = true);
        Assert.False(rifle.Bolt.IsBoltLocked());
    }

    [Fact]
    public void HandleHandCatchesTheBoltOnlyAtTheLockPointAndLetsGoOfTheHandle()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        m_left.IsInStreamlinedMode = true;
        Grab(m_left, rifle.Handle);
        // The catch works only at the Locked position: at ForwardToMid the same press leaves the
        // bolt free.
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.ForwardToMid;
        Press(m_left, i => i.AXButtonDown = true);
        Assert.False(rifle.Bolt.IsBoltLocked());
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        Press(m_left, i => i.AXButtonDown = true);
        Assert.True(rifle.Bolt.IsBoltLocked());
        // Catching the bolt also drops the handle from the hand and logs the sear sound and a
        // haptic buzz.
        Assert.False(rifle.Handle.IsHeld);
        string log = TakeLog();
        Assert.Contains("Rifle: sound CatchOnSear", log);
        Assert.Contains("LeftHand: haptic buzz BeginInteraction", log);

        // With streamlined mode off, the touchpad direction decides. A press at (0.5, 0.5) does
        // nothing, and one at (0.2, -0.8) locks the bolt even though it sits at Rear. This path
        // logs no sear sound.
        rifle.Bolt.ReleaseBolt();
        m_left.IsInStreamlinedMode = false;
        Grab(m_left, rifle.Handle);
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Rear;
        m_left.Input.TouchpadAxes = new Vector2(0.5f, 0.5f);
        Press(m_left, i => i.TouchpadDown = true);
        Assert.False(rifle.Bolt.IsBoltLocked());
        m_left.Input.TouchpadAxes = new Vector2(0.2f, -0.8f);
        Press(m_left, i => i.TouchpadDown = true);
        Assert.True(rifle.Bolt.IsBoltLocked());
        Assert.DoesNotContain("CatchOnSear", TakeLog());
    }

    [Fact]
    public void FiringHandHoldingTheTouchpadRightCatchesTheBoltWhenItReachesTheLockPoint()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        Grab(m_right, rifle);
        // The firing hand holds the touchpad pressed. Pointing left never catches the bolt, and
        // pointing right catches it only once the bolt reaches Locked, not at ForwardToMid.
        m_right.Input.TouchpadPressed = true;
        m_right.Input.TouchpadAxes = new Vector2(-1f, 0f);
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        Frames();
        Assert.False(rifle.Bolt.IsBoltLocked());
        m_right.Input.TouchpadAxes = new Vector2(1f, 0f);
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.ForwardToMid;
        Frames();
        Assert.False(rifle.Bolt.IsBoltLocked());
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        Frames();
        Assert.True(rifle.Bolt.IsBoltLocked());
    }

    [Fact]
    public void ChamberOpensBehindTheLockPointUnlessARoundIsInTheWay()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        ClosedBoltHandleCatch boltCatch = rifle.GetComponent<ClosedBoltHandleCatch>();
        // By default the chamber opens only with the bolt at or behind the lock point, and an
        // extracted round keeps it shut.
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.ForwardToMid;
        Frames();
        Assert.False(rifle.Chamber.IsAccessible);
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.LockedToRear;
        Frames();
        Assert.True(rifle.Chamber.IsAccessible);
        rifle.ExtractedRound = new GameObject("round").AddComponent<FVRFireArmRound>();
        Frames();
        Assert.False(rifle.Chamber.IsAccessible);
        rifle.ExtractedRound = null;
        // Turning off RequireBoltAtOrBehindLock opens the chamber at ForwardToMid too, but a fully
        // Forward bolt still closes it.
        boltCatch.RequireBoltAtOrBehindLock = false;
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.ForwardToMid;
        Frames();
        Assert.True(rifle.Chamber.IsAccessible);
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Forward;
        Frames();
        Assert.False(rifle.Chamber.IsAccessible);
    }

    [Fact]
    public void BayonetDeploysAndStowsWithItsMeleeParamsUnlessJointedToATarget()
    {
        AdvanceToggleableBayonet bayonet = Layouts.BayonetRifle();
        FVRFireArm rifle = bayonet.GetComponentInParent<FVRFireArm>();
        Collider blade = bayonet.BladeColliders[0];
        // SimpleInteraction toggles the bayonet, and the turn is animated over frames: 60 degrees
        // after five frames and the full 180 by 25.
        bayonet.SimpleInteraction(m_left);
        Frames(5);
        Assert.Equal(60f, bayonet.Bayonet.localEulerAngles.z, 2);
        Frames(20);
        Assert.Equal(180f, bayonet.Bayonet.localEulerAngles.z, 2);
        // Once deployed, the firearm's melee params take the bayonet's blade length, tip, stab
        // damage and blade colliders, and the blade goes back to layer 0.
        Assert.Equal(0.25f, rifle.MP.BladeLength);
        Assert.Same(bayonet.BayonetTip, rifle.MP.EndPoint);
        Assert.Equal(new Vector3(10f, 20f, 90f), rifle.MP.StabDamageBCP);
        Assert.True(rifle.MP.CanNewStab);
        Assert.Equal(0, blade.gameObject.layer);
        Assert.Equal(new[] { blade }, rifle.MP.StabColliders);
        Assert.Equal(new[] { blade }, rifle.MP.HighDamageColliders);

        // Stowing restores the muzzle as the end point, a 0.01 blade length and stab damage (20,
        // 0, 0). It also empties the stab colliders and moves the blade to NoCol.
        bayonet.SimpleInteraction(m_left);
        Frames(25);
        Assert.Equal(0f, bayonet.Bayonet.localEulerAngles.z, 2);
        Assert.Equal(0.01f, rifle.MP.BladeLength);
        Assert.Same(rifle.MuzzlePos, rifle.MP.EndPoint);
        Assert.Equal(new Vector3(20f, 0f, 0f), rifle.MP.StabDamageBCP);
        Assert.Empty(rifle.MP.StabColliders);
        Assert.Equal("NoCol", LayerMask.LayerToName(blade.gameObject.layer));

        // While the firearm is jointed to an object, the toggle has no effect and new stabs are
        // blocked.
        rifle.MP.IsJointedToObject = true;
        bayonet.SimpleInteraction(m_left);
        Frames(25);
        Assert.Equal(0f, bayonet.Bayonet.localEulerAngles.z, 2);
        Assert.False(rifle.MP.CanNewStab);
    }

    [Fact]
    public void CockedHammerFiresTheRoundOncePerTriggerResetAndClicksWhenEmpty()
    {
        Layouts.Player();
        AttachableHammerFirearm gun = Layouts.UnderBarrelGun();
        Grab(m_left, gun);
        // With the hammer down, a 0.8 trigger pull leaves the round in the chamber.
        m_left.Input.TriggerFloat = 0.8f;
        Frames();
        Assert.True(gun.Chamber.IsFull);
        m_left.Input.TriggerFloat = 0f;
        // Two touchpad-up presses cock the hammer to 290 degrees, but Prefire is logged once, so
        // the second press on a cocked hammer adds nothing.
        Press(m_left, i => i.TouchpadUp = true);
        Press(m_left, i => i.TouchpadUp = true);
        Assert.Equal(290f, gun.Hammer.localEulerAngles.x, 2);
        Assert.Single(TakeLog().Split('\n'), l => l.Contains("sound Prefire"));
        // Pulling the trigger on the cocked hammer fires buckshot from (0, 0, 0.3), drops the
        // hammer to 0 and empties the chamber.
        m_left.Input.TriggerFloat = 0.8f;
        Frames();
        Assert.False(gun.Chamber.IsFull);
        Assert.Equal(0f, gun.Hammer.localEulerAngles.x, 2);
        string log = TakeLog();
        foreach (string line in new[] { "shot Buckshot from (0.00, 0.00, 0.30)", "sound HammerHit", "gunshot of Buckshot" }) Assert.Contains(line, log);

        // In streamlined mode BY cocks the hammer. Letting the trigger down to 0.1 and pulling it
        // to 0.9 logs the trigger-reset sound.
        m_left.IsInStreamlinedMode = true;
        Press(m_left, i => i.BYButtonDown = true);
        Frames();
        Assert.Equal(290f, gun.Hammer.localEulerAngles.x, 2);
        m_left.Input.TriggerFloat = 0.1f;
        Frames();
        m_left.Input.TriggerFloat = 0.9f;
        Frames();
        Assert.Contains("sound TriggerReset", TakeLog());
    }
}
