/*
 * Drives a disposable launcher through its arming lever, trigger, firing, timed removal and sight
 * cover. The right hand holds the launcher and the left hand works its controls. SlideLever moves
 * the left hand to a point at height 0.05 and steps one frame, so a grabbed lever follows it along
 * z and turns with x.
 */
using FistVR;
using UnityEngine;
using Xunit;
using static Host;

public class LauncherTests : WorldTest
{
    private readonly AT4 m_launcher;
    private readonly FVRViveHand m_right;
    private readonly FVRViveHand m_left;

    public LauncherTests()
    {
        m_launcher = Layouts.Launcher();
        m_right = NewHand("RightHand");
        m_left = NewHand("LeftHand");
    }

    private void SlideLever(float z, float x = 0f)
    {
        m_left.Input.Pos = new Vector3(x, 0.05f, z);
        Frames();
    }

    [Fact]
    public void ArmedLauncherFiresOnTriggerAndIsDestroyedAfterItsDelayOutOfTheHand()
    {
        Grab(m_right, m_launcher);
        m_right.Input.TriggerFloat = 0.5f;
        Press(m_right, i => i.TriggerDown = true);
        // A half trigger pull moves the trigger to x = 5, and a full press without arming fires
        // nothing.
        Assert.Equal(5f, m_launcher.Trigger.localPosition.x, 3);
        Assert.False(m_launcher.Chamber.IsSpent);

        Grab(m_left, m_launcher.ArmingLever);
        // Arming needs the lever slid past a point between z 0.075 and 0.085.
        SlideLever(0.075f);
        Assert.False(m_launcher.ArmingLever.IsArmed);
        SlideLever(0.085f);
        Assert.True(m_launcher.ArmingLever.IsArmed);
        Assert.Contains("AT4: sound HandleUp", TakeLog());
        Release(m_left);

        Press(m_right, i => i.TriggerDown = true);
        Assert.True(m_launcher.Chamber.IsSpent);
        string log = TakeLog();
        Assert.Contains("AT4: shot HE from (0.00, 0.00, 0.50)", log);
        Assert.Contains("AT4: muzzle smoke", log);

        // A fired launcher stays while held, even 12 s on. Once released it lasts 9.9 s and is
        // gone by 10.1 s.
        Seconds(12f);
        Assert.True(m_launcher != null);
        Release(m_right);
        Seconds(9.9f);
        Assert.True(m_launcher != null);
        Seconds(0.2f);
        Assert.True(m_launcher == null);
    }

    [Fact]
    public void LeverTurnsWithTheHandAtTheForwardEndAndSnapsToTheNearerEnd()
    {
        AT4ArmingLever lever = m_launcher.ArmingLever;
        Grab(m_left, lever);
        // At the forward end the lever turns with the hand's x offset: 0.05 gives 33.75 degrees
        // and 0.5 stops at 45.
        SlideLever(0.3f, 0.05f);
        Assert.Equal(33.75f, lever.LeverRoot.localEulerAngles.y, 2);
        SlideLever(0.3f, 0.5f);
        Assert.Equal(45f, lever.LeverRoot.localEulerAngles.y, 2);
        // On release the lever snaps to the nearer end, z -0.1 here and 0.1 below, and keeps its
        // 45-degree turn.
        SlideLever(-0.05f);
        Release(m_left);
        Assert.Equal(new Vector3(0f, 0.05f, -0.1f), lever.LeverRoot.localPosition);
        Assert.True(lever.IsArmed);

        Grab(m_left, lever);
        SlideLever(0.05f);
        Release(m_left);
        Assert.Equal(new Vector3(0f, 0.05f, 0.1f), lever.LeverRoot.localPosition);
        Assert.Equal(45f, lever.LeverRoot.localEulerAngles.y, 2);
    }

    [Fact]
    public void ArmedLeverDisarmsWhenDraggedBackAndTheTriggerThenDoesNothing()
    {
        Grab(m_right, m_launcher);
        Grab(m_left, m_launcher.ArmingLever);
        SlideLever(0.1f);
        // Dragging the lever back to -0.07 after arming disarms it, so the trigger leaves the
        // chamber unspent.
        SlideLever(-0.07f);
        Assert.False(m_launcher.ArmingLever.IsArmed);
        Press(m_right, i => i.TriggerDown = true);
        Assert.False(m_launcher.Chamber.IsSpent);
    }

    [Fact]
    public void SightCoverFollowsTheHandAndMovesTheSightInStep()
    {
        AT4SightCover cover = m_launcher.GetComponentInChildren<AT4SightCover>();
        // The cover keeps x = 0 and y = 0.08 whatever the hand does and follows the hand in z up
        // to 0. The sight rises with it, 30 degrees at z -0.1 and 60 at 0.
        Grab(m_left, cover);
        m_left.Input.Pos = new Vector3(0.02f, 0.1f, -0.1f);
        Frames();
        Assert.Equal(new Vector3(0f, 0.08f, -0.1f), cover.Cover.position);
        Assert.Equal(new Vector3(0f, 0.02f, 0f), cover.Sight.localPosition);
        Assert.Equal(30f, cover.Sight.localEulerAngles.x, 2);
        m_left.Input.Pos = new Vector3(0f, 0.08f, 0.4f);
        Frames();
        Assert.Equal(new Vector3(0f, 0.08f, 0f), cover.Cover.position);
        Assert.Equal(60f, cover.Sight.localEulerAngles.x, 2);
    }
}
