/*
 * Exercises a five-chamber revolving launcher driven by a held hand's trigger, with log lines
 * written by the scene's objects checked as evidence of firing, sound and ejection. Each test
 * starts with the launcher already grabbed, then steps frames with a given trigger value and reads
 * chamber state, part angles and the log. Trigger pressure decides the order: a near-full pull
 * fires, easing off ejects the spent round, and a full release turns the cylinder to the next
 * chamber.
 */
using System.Collections.Generic;
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;
using static Host;

public class RevolvingLauncherTests : WorldTest
{
    /// <summary>
    /// Built from per-chamber round codes, where -1 leaves a chamber empty; the assertions show 1
    /// firing as HE and 2 as Smoke.
    /// </summary>
    private readonly Arwen m_arwen;
    private readonly FVRViveHand m_hand;

    public RevolvingLauncherTests()
    {
        Layouts.Player();
        // Chambers start as HE, empty, Smoke, HE, HE, so chamber 1 is the empty one later used for
        // the click and loading cases.
        m_arwen = Layouts.RevolvingLauncher(1, -1, 2, 1, 1);
        m_hand = NewHand("RightHand");
        Grab(m_hand, m_arwen);
    }

    /// <summary>
    /// Holds the trigger at the given value for the given number of frames, so pulls and releases
    /// take effect in steps.
    /// </summary>
    private void Pull(float trigger, int frames = 1)
    {
        Scenes.Pull(m_hand, trigger, frames);
    }

    /// <summary>
    /// The twenty frames let the launcher notice the new round before the test checks anything.
    /// </summary>
    private void Load(int chamber, FireArmRoundClass roundClass)
    {
        FVRFireArmRound round = new GameObject("round").AddComponent<FVRFireArmRound>();
        round.RoundClass = roundClass;
        m_arwen.Chambers[chamber].SetRound(round);
        Frames(20);
    }

    [Fact]
    public void PullFiresTheChamberReleaseEjectsAndTurnsAndAnEmptyChamberClicks()
    {
        // At 0.9 the chamber must still be unspent; the shot only happens at 0.95.
        Pull(0.9f);
        Assert.False(m_arwen.Chambers[0].IsSpent);
        Pull(0.95f);
        Assert.True(m_arwen.Chambers[0].IsSpent);
        string log = TakeLog();
        foreach (string line in new[] { "Arwen: shot HE from (0.00, 0.00, 0.40)", "Arwen: muzzle smoke", "Arwen: recoil", "Arwen: gunshot of HE" }) Assert.Contains(line, log);
        Pull(0.4f);
        Assert.True(m_arwen.Chambers[0].IsFull);
        Pull(0.3f);
        Assert.Contains("Chamber0: ejected HE round at (0.04, 0.03, 0.00) with velocity (0.20, 0.50, 0.00)", TakeLog());
        Assert.False(m_arwen.Chambers[0].IsFull);
        Pull(0.05f, 20);
        // Five chambers give 72 degrees each, and turning one chamber on from 0 lands at 360 − 72
        // = 288.
        Assert.Equal(288f, m_arwen.Cylinder.transform.localEulerAngles.z, 2);
        Assert.Contains("Arwen: sound TriggerReset", TakeLog());

        // Chamber 1 is empty, so a full pull only clicks the hammer.
        Pull(1f);
        Assert.Contains("Arwen: sound HammerHit", TakeLog());
        Pull(0.2f, 20);
        // A partial release of 0.2 keeps the cylinder on chamber 1; only the full release at 0
        // advances it to 2.
        Assert.Equal(1, m_arwen.Cylinder.GetClosestChamberIndex());
        Pull(0f, 20);
        Assert.Equal(2, m_arwen.Cylinder.GetClosestChamberIndex());
    }

    [Fact]
    public void LettingGoMidPullSnapsThePartsBackAndStillEjectsAndAdvances()
    {
        Pull(1f);
        Release(m_hand);
        Assert.Equal(0f, m_arwen.Trigger.localEulerAngles.x, 3);
        Assert.Equal(0f, m_arwen.Hammer.localEulerAngles.x, 3);
        Assert.False(m_arwen.Chambers[0].IsFull);
        Frames(20);
        Assert.Equal(1, m_arwen.Cylinder.GetClosestChamberIndex());
    }

    [Fact]
    public void InfiniteAmmoFromTheSceneOrThePlayerKeepsTheRoundInItsChamber()
    {
        // Scene-wide infinite ammo: the shot leaves the round whole, so releasing ejects nothing.
        GM.CurrentSceneSettings.IsAmmoInfinite = true;
        Pull(1f);
        Assert.False(m_arwen.Chambers[0].IsSpent);
        Pull(0f, 20);
        Assert.True(m_arwen.Chambers[0].IsFull);
        Assert.DoesNotContain("ejected", TakeLog());
        GM.CurrentSceneSettings.IsAmmoInfinite = false;
        // Player-level infinite ammo is checked separately, with the scene flag turned back off.
        GM.CurrentPlayerBody.IsInfiniteAmmo = true;
        Load(1, FireArmRoundClass.HE);
        Pull(0f, 20);
        Pull(1f);
        Assert.Contains("Arwen: shot HE", TakeLog());
        Assert.False(m_arwen.Chambers[1].IsSpent);
    }

    [Fact]
    public void SafetyTogglesFromTheLeftTouchpadOrOncePerBYPressAndBlocksFiring()
    {
        m_hand.Input.TouchpadAxes = new Vector2(0f, 1f);
        Press(m_hand, i => i.TouchpadDown = true);
        Assert.Equal(0f, m_arwen.SafetySwitchLeft.localEulerAngles.x, 3);
        // An upward touchpad press leaves the safety alone; only a press to the left flips it.
        m_hand.Input.TouchpadAxes = new Vector2(-1f, 0.2f);
        Press(m_hand, i => i.TouchpadDown = true);
        Assert.Equal(45f, m_arwen.SafetySwitchLeft.localEulerAngles.x, 3);
        Assert.Equal(45f, m_arwen.SafetySwitchRight.localEulerAngles.x, 3);
        // With the safety on, a full pull moves neither the hammer, the bolt nor the proxy round.
        Pull(1f);
        Assert.False(m_arwen.Chambers[0].IsSpent);
        Assert.Equal(0f, m_arwen.Hammer.localEulerAngles.x, 3);
        Assert.Equal(0f, m_arwen.BoltTransform.localPosition.z, 3);
        Assert.Equal(0f, m_arwen.Chambers[0].ProxyRound.localPosition.z, 4);
        Pull(0f);

        // In streamlined mode the button is held for three frames and must still toggle the safety
        // only once.
        m_hand.IsInStreamlinedMode = true;
        m_hand.Input.BYButtonDown = true;
        Frames(3);
        m_hand.Input.BYButtonDown = false;
        Frames();
        Assert.Equal(0f, m_arwen.SafetySwitchLeft.localEulerAngles.x, 3);
        Pull(1f);
        Assert.True(m_arwen.Chambers[0].IsSpent);
    }

    [Fact]
    public void RoundLoadedIntoTheCurrentChamberStepsBackAndRemovalMovesToTheNextLoaded()
    {
        Assert.All(m_arwen.Chambers, c => Assert.True(c.IsAccessible));
        Pull(1f);
        Pull(0f, 20);
        Load(1, FireArmRoundClass.Smoke);
        Assert.Contains("Arwen: sound MagazineInsertRound", TakeLog());
        // Loading chamber 1 while it is the current one turns the cylinder back to chamber 0,
        // which is empty after its ejection; that pull clicks, and the next one fires the Smoke.
        Assert.Equal(0, m_arwen.Cylinder.GetClosestChamberIndex());
        Pull(1f);
        Pull(0f, 20);
        Pull(1f);
        Assert.Contains("Arwen: shot Smoke", TakeLog());
        Pull(0f, 20);

        // Chamber 2 is current here, so emptying it sends the cylinder on to chamber 3, the next
        // loaded one.
        m_arwen.Chambers[2].SetRound(null);
        Frames(20);
        Assert.Equal(3, m_arwen.Cylinder.GetClosestChamberIndex());
        Pull(1f);
        Assert.True(m_arwen.Chambers[3].IsSpent);
    }

    [Fact]
    public void SavedChambersRestoreOnANewLauncherWithNoSoundOrTurn()
    {
        Pull(1f);
        List<FireArmRoundClass> saved = m_arwen.GetChamberRoundList();
        // The spent chamber 0 is saved as -1, the same as the empty chamber 1.
        Assert.Equal(new[] { -1, -1, 2, 1, 1 }, saved.Select(r => (int)r));
        TakeLog();
        Arwen restored = Layouts.RevolvingLauncher(saved.Select(r => (int)r).ToArray());
        Frames(20);
        Assert.Equal(new[] { false, false, true, true, true }, restored.Chambers.Select(c => c.IsFull));
        Assert.Equal(FireArmRoundClass.Smoke, restored.Chambers[2].GetRound().RoundClass);
        Assert.DoesNotContain("MagazineInsertRound", TakeLog());
        Assert.Equal(0, restored.Cylinder.GetClosestChamberIndex());
        // A launcher with every chamber empty yields null, not a list of -1 values.
        Assert.Null(Layouts.RevolvingLauncher(-1, -1, -1, -1, -1).GetChamberRoundList());
    }

    [Fact]
    public void SpunCylinderClicksPerChamberThenSnapsAndTheNextPullFiresThatChamber()
    {
        FVRViveHand left = NewHand("LeftHand");
        Grab(left, m_arwen.Cylinder);
        left.Input.VelLinearWorld = new Vector3(0f, -0.5f, 0f);
        Frames(10);
        Assert.Equal(60f, m_arwen.Cylinder.transform.localEulerAngles.z, 2);
        Assert.Single(TakeLog().Split('\n'), l => l.Contains("Arwen: sound 42"));
        Release(left);
        Frames(120);
        // Two chambers on at 72 degrees each gives 360 − 144 = 216, which is chamber 2.
        Assert.Equal(216f, m_arwen.Cylinder.transform.localEulerAngles.z, 2);
        Assert.Equal(2, m_arwen.Cylinder.GetClosestChamberIndex());
        Pull(1f);
        Assert.True(m_arwen.Chambers[2].IsSpent);
    }
}
