/*
 * Covers a bouncing mine, a sticky grenade and a stackable grenade, each spawned through Layouts
 * over a ground box made in the constructor. The mine and sticky-grenade tests follow the pattern
 * of pin or lever, then stick, then arm or fuse, then explode. They use the rigidbody's kinematic
 * flag as the sign that an object has stuck. The stacking tests join grenades with Scenes.Dock and
 * check count, size, throw speed, detaching, and saving and restoring the count through generic
 * ints.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;
using Xunit;
using static Host;

public class GrenadeTests : WorldTest
{
    private readonly FVRViveHand m_hand;
    private readonly BoxCollider m_ground;

    public GrenadeTests()
    {
        m_hand = NewHand("RightHand");
        m_ground = Layouts.Ground();
    }

    /// <summary>
    /// Grabbing the ring and letting go pulls the pin, and the following frame lets the removal
    /// take effect before the caller goes on.
    /// </summary>
    private void PullPin(BouncingBetty mine)
    {
        Grab(m_hand, mine.GetComponentInChildren<PinnedGrenadeRing>());
        Release(m_hand);
        Frames();
    }

    [Fact]
    public void PulledMineSticksArmsThenLaunchesAndExplodesWhenATargetComesNear()
    {
        BouncingBetty mine = Layouts.BouncingMine(new Vector3(0f, 0.3f, 0f));
        Frames();
        // With the pin still in, hitting the ground does not stick the mine.
        Scenes.Hit(mine, m_ground, new Vector3(0.1f, 0f, 0f), Vector3.up);
        Assert.False(mine.RootRigidbody.isKinematic);
        PullPin(mine);
        // Once the pin is out, the same hit sticks the mine: it turns kinematic, sits at the hit
        // point and hides its bottom part.
        Scenes.Hit(mine, m_ground, new Vector3(0.1f, 0f, 0f), Vector3.up);
        Assert.True(mine.RootRigidbody.isKinematic);
        Near(new Vector3(0.1f, 0f, 0f), mine.transform.position);
        Assert.False(mine.BottomPartToDisable.activeSelf);
        // A sosig placed nearby arms the mine within the next frame.
        Layouts.Sosig(new Vector3(1f, -1.1f, 0f), 2);
        Frames();
        Assert.Contains("sound BettyArm", TakeLog());
        // Forty percent of a second after arming, the mine still rests; by 0.5 s it has launched
        // upward at 6.264. It is destroyed between 0.8 and 1.1 s, and the explosion is logged at
        // the planted point under IFF 1 a frame later.
        Seconds(0.3f);
        Near(Vector3.zero, mine.RootRigidbody.velocity);
        Seconds(0.2f);
        Assert.Equal(6.264f, mine.RootRigidbody.velocity.y, 3);
        Assert.Contains("sound BettyLaunch", TakeLog());
        Seconds(0.3f);
        Assert.True(mine != null);
        Seconds(0.3f);
        Assert.True(mine == null);
        Frames();
        Assert.Contains("Explosion(Clone): grenade explosion at (0.10, 0.00, 0.00), IFF 1", TakeLog());
    }

    [Fact]
    public void MineSticksOnlyToDefaultOrEnvironmentOrByItsRaycastAndIsFreedWhenGrabbed()
    {
        BouncingBetty mine = Layouts.BouncingMine(new Vector3(5f, 1f, 0f));
        PullPin(mine);
        Sosig sosig = Layouts.Sosig(new Vector3(5f, 0f, 0f), 2);
        // A hit on a sosig body link does not stick the mine, and neither does lying at the ground
        // while still moving down.
        Scenes.Hit(mine, sosig.Links[0].GetComponent<Collider>(), new Vector3(5f, 1.6f, 0f), Vector3.up);
        Assert.False(mine.RootRigidbody.isKinematic);
        mine.RootRigidbody.velocity = new Vector3(0f, -1f, 0f);
        mine.transform.position = new Vector3(0f, 0.02f, 0f);
        Frames();
        Assert.False(mine.RootRigidbody.isKinematic);
        // Once it is at rest near the ground, the next frame sticks it and sets it at the origin.
        mine.RootRigidbody.velocity = Vector3.zero;
        Frames();
        Assert.True(mine.RootRigidbody.isKinematic);
        Near(Vector3.zero, mine.transform.position);
        // Grabbing a stuck mine unsticks it.
        Grab(m_hand, mine);
        Frames();
        Assert.False(mine.RootRigidbody.isKinematic);
    }

    [Fact]
    public void StickyGrenadePopsItsLeverWaitsInASlotSticksToASosigFollowsItAndExplodes()
    {
        Semtex_MW4 semtex = Layouts.StickyGrenade();
        Sosig sosig = Layouts.Sosig(new Vector3(0f, 0f, 4f), 2);
        Collider own = semtex.GetComponent<Collider>();
        Grab(m_hand, semtex);
        // Two touchpad presses while held release the lever only once. The real handle is
        // unparented and flung at about (0, 3.5, 0.7) while the fake one hides, yet the grenade is
        // not fused while in hand.
        Press(m_hand, i => i.TouchpadDown = true);
        Press(m_hand, i => i.TouchpadDown = true);
        Assert.Single(TakeLog().Split('\n'), l => l.Contains("sound LeverRelease"));
        Assert.Null(semtex.RealHandle.transform.parent);
        Near(new Vector3(0f, 3.5f, 0.7f), semtex.RealHandle.GetComponent<Rigidbody>().velocity);
        Assert.False(semtex.FakeHandle.activeSelf);
        Assert.False(semtex.IsFused());
        Release(m_hand);
        // An unfused grenade does not stick when it hits the sosig.
        Scenes.Hit(semtex, sosig.Links[1].GetComponent<Collider>(), new Vector3(0f, 1.1f, 3.8f), Vector3.back);
        Assert.False(semtex.RootRigidbody.isKinematic);
        Grab(m_hand, semtex);
        // Held in a belt slot for a second, it stays unfused. Only a grab and release fuses it,
        // two frames later.
        Belt(m_hand, semtex);
        Seconds(1f);
        Assert.False(semtex.IsFused());
        Grab(m_hand, semtex);
        Release(m_hand);
        Frames(2);
        Assert.True(semtex.IsFused());
        // Once fused, the same hit sticks it to the link, ignores collisions with the sosig's
        // other link and logs the stick point. Moving the sosig then carries the grenade along.
        Scenes.Hit(semtex, sosig.Links[1].GetComponent<Collider>(), new Vector3(0f, 1.1f, 3.8f), Vector3.back);
        Assert.True(semtex.RootRigidbody.isKinematic);
        Assert.True(Physics.GetIgnoreCollision(own, sosig.Links[0].GetComponent<Collider>()));
        Assert.Contains("sound Stick at (0.00, 1.10, 3.80)", TakeLog());
        sosig.transform.position += new Vector3(1f, 0f, 0f);
        Frames();
        Near(new Vector3(1f, 1.1f, 3.8f), semtex.transform.position);

        // Grabbing unsticks the grenade and restores the collision with that link.
        Grab(m_hand, semtex);
        Assert.False(semtex.RootRigidbody.isKinematic);
        Assert.False(Physics.GetIgnoreCollision(own, sosig.Links[0].GetComponent<Collider>()));
        Release(m_hand);
        TakeLog();
        Seconds(1f);
        // Counts the beeps logged in the first second after release; more must follow in the next
        // 1.5 s.
        int early = TakeLog().Split("sound Beep").Length;
        Seconds(1.5f);
        Assert.True(TakeLog().Split("sound Beep").Length > early);
        // Near the end the warning particles play and the LED shows a non-default colour. Three
        // seconds after release the grenade is gone and the fuse-out line is logged.
        Assert.True(semtex.WarningParticles.isPlaying);
        Assert.NotEqual(default(Color).ToString(), Scenes.Led(semtex));
        Seconds(0.5f);
        Assert.True(semtex == null);
        Assert.Contains("Semtex: fuse out", TakeLog());
    }

    [Fact]
    public void FuseOnlyAfterStickingWaitsForTheStickAndTheFixedTrackPlaysOnce()
    {
        Semtex_MW4 semtex = Layouts.StickyGrenade();
        // With FuseOnlyAfterSticking, releasing the lever and throwing do not start the fuse.
        // Sticking to the ground does, within 60 frames, and the fixed fuse track plays once.
        semtex.FuseOnlyAfterSticking = true;
        semtex.UseFixedFuseAudio = true;
        semtex.AudEvent_FuseTrack = Layouts.Sound("FuseTrack");
        m_hand.IsInStreamlinedMode = true;
        Grab(m_hand, semtex);
        Press(m_hand, i => i.BYButtonDown = true);
        Release(m_hand);
        Frames(10);
        Assert.False(semtex.IsFused());
        Scenes.Hit(semtex, m_ground, Vector3.zero, Vector3.up);
        Frames(60);
        Assert.True(semtex.IsFused());
        Assert.Single(TakeLog().Split('\n'), l => l.Contains("sound FuseTrack"));
    }

    private static NammoScalableGrenade Spawn(NammoScalableGrenade prefab)
    {
        // Places each copy one unit above the origin, clear of the ground.
        return Object.Instantiate(prefab, new Vector3(0f, 1f, 0f), Quaternion.identity);
    }

    [Fact]
    public void DockedGrenadesJoinTheStackWhichGrowsHeavierAndIsThrownSlower()
    {
        NammoScalableGrenade prefab = Layouts.StackableGrenadePrefab();
        NammoScalableGrenade stack = Spawn(prefab);
        Grab(m_hand, stack);
        FVRViveHand left = NewHand("LeftHand");
        NammoScalableGrenade incoming = Spawn(prefab);
        Grab(left, incoming);
        // Docking consumes the incoming grenade and empties the hand that held it. It raises the
        // count to 2, which makes the stack Medium, shows its bottom coupler, moves the bottom
        // trigger to -0.13 and adds a booster child at -0.07.
        Scenes.Dock(incoming, stack);
        Assert.True(incoming == null);
        Assert.Null(left.CurrentInteractable);
        Assert.Equal(2, stack.StackCount);
        Assert.Equal(FVRPhysicalObjectSize.Medium, stack.Size);
        Assert.True(stack.BottomCoupler.gameObject.activeSelf);
        Near(new Vector3(0f, -0.13f, 0f), stack.BottomTrigger.transform.localPosition);
        Transform booster = stack.transform.GetChild(stack.transform.childCount - 1);
        Assert.Equal("Booster(Clone)", booster.name);
        Near(new Vector3(0f, -0.07f, 0f), booster.localPosition);
        Assert.Contains("sound Attach", TakeLog());
        NammoScalableGrenade pair = Spawn(prefab);
        // Docking a pair adds both of its grenades: 2 + 2 gives 4, size Large.
        Scenes.Dock(Spawn(prefab), pair);
        Scenes.Dock(pair, stack);
        Assert.Equal(4, stack.StackCount);
        Assert.Equal(FVRPhysicalObjectSize.Large, stack.Size);
        // At four the throw multiplier is 1/1.36, so a hand speed of 13.6 along z releases the
        // stack at 13.6 / 1.36 = 10.
        Assert.Equal(1f / 1.36f, stack.ThrowVelMultiplier, 5);
        m_hand.Input.VelLinearWorld = new Vector3(0f, 0f, 13.6f);
        Release(m_hand);
        Near(new Vector3(0f, 0f, 10f), stack.RootRigidbody.velocity);
    }

    [Fact]
    public void ArmedIncomingFullStackAndRecentDetachRefuseDocking()
    {
        NammoScalableGrenade prefab = Layouts.StackableGrenadePrefab();
        NammoScalableGrenade stack = Spawn(prefab);
        NammoScalableGrenade armed = Spawn(prefab);
        // A grenade whose lever has been released is refused.
        armed.ReleaseLever();
        Scenes.Dock(armed, stack);
        Assert.Equal(1, stack.StackCount);
        // With MaxStack at 2, the second grenade docks but a third is refused and survives.
        stack.MaxStack = 2;
        Scenes.Dock(Spawn(prefab), stack);
        NammoScalableGrenade extra = Spawn(prefab);
        Scenes.Dock(extra, stack);
        Assert.Equal(2, stack.StackCount);
        Assert.True(extra != null);

        stack.MaxStack = 30;
        // Pressing the touchpad on the held bottom coupler detaches one grenade. The stack then
        // refuses the extra grenade 1.4 s later and accepts it by 1.6 s.
        Grab(m_hand, stack.BottomCoupler);
        Press(m_hand, i => i.TouchpadDown = true);
        Assert.Equal(1, stack.StackCount);
        Seconds(1.4f);
        Scenes.Dock(extra, stack);
        Assert.Equal(1, stack.StackCount);
        Seconds(0.2f);
        Scenes.Dock(extra, stack);
        Assert.Equal(2, stack.StackCount);
    }

    [Fact]
    public void DetachedModuleAppearsAsASingleGrenadeInTheCouplerHand()
    {
        NammoScalableGrenade prefab = Layouts.StackableGrenadePrefab();
        NammoScalableGrenade stack = Spawn(prefab);
        // A generic-int list of {3} sets the count, so the detach below leaves 2.
        stack.SetGenericInts(new List<int> { 3 });
        Frames();
        m_hand.IsInStreamlinedMode = true;
        m_hand.Input.Pos = new Vector3(0f, 0.7f, 0f);
        Grab(m_hand, stack.BottomCoupler);
        Press(m_hand, i => i.BYButtonDown = true);
        Assert.Equal(2, stack.StackCount);
        Assert.Contains("sound Detach", TakeLog());
        // The detached module arrives as a separate grenade of count 1 in the hand that held the
        // coupler. It is bound to that hand, placed at (0, 0.55, 0) and has no active coupler.
        NammoScalableGrenade single = (NammoScalableGrenade)m_hand.CurrentInteractable;
        Assert.Equal(1, single.StackCount);
        Assert.Same(m_hand, single.m_hand);
        Near(new Vector3(0f, 0.55f, 0f), single.transform.position);
        Assert.False(single.BottomCoupler.gameObject.activeSelf);
    }

    [Fact]
    public void SavedAndSpawnLockedStacksKeepTheirCountAndAStackExplodesScaled()
    {
        NammoScalableGrenade prefab = Layouts.StackableGrenadePrefab();
        NammoScalableGrenade stack = Spawn(prefab);
        // The count round-trips as a one-element list of generic ints, and a spawn-lock duplicate
        // keeps it too.
        stack.SetGenericInts(new List<int> { 4 });
        List<int> saved = stack.GetGenericInts();
        Assert.Equal(new[] { 4 }, saved);
        NammoScalableGrenade restored = Spawn(prefab);
        restored.SetGenericInts(saved);
        Assert.Equal(4, restored.StackCount);
        Assert.Equal(4, stack.DuplicateFromSpawnLock(m_hand).GetComponent<NammoScalableGrenade>().StackCount);

        // Releasing the lever on a stack of four explodes it within 3.1 s as a single explosion
        // with scaled figures, and the stack is destroyed.
        stack.ReleaseLever();
        Seconds(3.1f);
        string log = TakeLog();
        Assert.Contains("IFF 1, damage 400, force 200, radius 8, force radius 10, stun 4, blind 2, scale (1.60, 1.60, 1.60)", log);
        Assert.Single(log.Split('\n'), l => l.Contains("grenade explosion"));
        Assert.True(stack == null);
    }
}
