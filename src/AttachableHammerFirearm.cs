/*
 * Models a single-chamber attachment firearm that fires only through a manual hammer. Each input
 * frame, ProcessInput rotates the trigger to follow the hand's trigger pull and cocks the hammer
 * on a button press. Once the hammer is cocked and the trigger is pulled, it drops the hammer. If
 * the chamber holds an unspent round, FireHammerAction fires it; otherwise the click plays. The
 * cocked flag and the trigger-reset flag carry state between frames.
 */
using UnityEngine;
using FistVR;

public class AttachableHammerFirearm : AttachableFirearm
{
    [Header("Hammer Params")]
    public Transform Hammer;
    public bool HasVisibleHammer = true;
    public bool CanCockHammer = true;
    public FVRPhysicalObject.InterpStyle HammerInterp = FVRPhysicalObject.InterpStyle.Rotation;
    public FVRPhysicalObject.Axis HammerAxis = FVRPhysicalObject.Axis.X;
    public float HammerMinRot = 0f;
    public float HammerMaxRot = -70f;

    [Header("Trigger Params")]
    public Transform Trigger;
    public Vector2 TriggerForwardBackRots;

    [Header("Chamber")]
    public FVRFireArmChamber Chamber;

    /// <summary>
    /// Cleared once the hammer drops, so the trigger must come back under 0.2 before another pull
    /// can drop the hammer again.
    /// </summary>
    private bool m_isHammerCocked = false;
    private bool m_isTriggerReset = true;

    public void CockHammer()
    {
        // A second press while already cocked does nothing, so the prefire sound plays once per
        // cock.
        if (!m_isHammerCocked && CanCockHammer)
        {
            m_isHammerCocked = true;
            if (Hammer != null)
            {
                SetAnimatedComponent(Hammer, HammerMaxRot, HammerInterp, HammerAxis);
            }

            PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
        }
    }

    public void SetHammerCocked(bool cocked)
    {
        m_isHammerCocked = cocked;
        if (Hammer != null)
        {
            // Snaps straight to the end rotation; with the defaults, cocked is -70 and down is 0.
            float targetRot = cocked ? HammerMaxRot : HammerMinRot;
            SetAnimatedComponent(Hammer, targetRot, HammerInterp, HammerAxis);
        }
    }

    public override void ProcessInput(FVRViveHand hand, bool fromInterface, FVRInteractiveObject o)
    {
        base.ProcessInput(hand, fromInterface, o);

        if (Trigger != null)
        {
            float triggerFloat = hand.Input.TriggerFloat;
            // The trigger's local X angle follows the pull; with rots (0, 20) and a half pull of
            // 0.5 it sits at 10.
            float targetX = Mathf.Lerp(TriggerForwardBackRots.x, TriggerForwardBackRots.y, triggerFloat);
            Vector3 localEuler = Trigger.localEulerAngles;
            localEuler.x = targetX;
            Trigger.localEulerAngles = localEuler;
        }

        // Cocking Input
        if (CanCockHammer)
        {
            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.BYButtonDown)
                {
                    CockHammer();
                }
            }
            else
            {
                if (hand.Input.TouchpadUp)
                {
                    CockHammer();
                }
            }
        }

        // Firing Input
        if (m_isHammerCocked && hand.Input.TriggerFloat > 0.7f && m_isTriggerReset)
        {
            m_isTriggerReset = false;
            // The hammer falls before the chamber is checked, so an empty or spent chamber still
            // uses up the cock.
            SetHammerCocked(false);
            if (Chamber != null && Chamber.IsFull && !Chamber.IsSpent)
            {
                FireHammerAction(fromInterface);
            }
            else
            {
                PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1f);
            }
        }
        else if (hand.Input.TriggerFloat < 0.2f && !m_isTriggerReset)
        {
            m_isTriggerReset = true;
        }
    }

    private void FireHammerAction(bool firedFromInterface)
    {
        // Nothing happens unless Chamber.Fire() reports true.
        if (Chamber != null && Chamber.Fire())
        {
            FireMuzzleSmoke();
            Fire(Chamber, GetMuzzle(), true, null);

            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
            // The round is read for the shot sound before it is cleared on the next line, so this
            // order must be kept.
            PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

            Chamber.SetRound(null, false);
            Chamber.UpdateProxyDisplay();
        }
    }

    /// <summary>
    /// Writes the angle into only the chosen local Euler axis and keeps the other two.
    /// </summary>
    protected void SetAnimatedComponent(Transform t, float rot, FVRPhysicalObject.InterpStyle interp, Axis axis)
    {
        if (t == null) return;

        Vector3 localEuler = t.localEulerAngles;
        switch (axis)
        {
            case Axis.X:
                localEuler.x = rot;
                break;
            case Axis.Y:
                localEuler.y = rot;
                break;
            case Axis.Z:
                localEuler.z = rot;
                break;
        }
        t.localEulerAngles = localEuler;
    }
}
