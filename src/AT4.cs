/*
 * A single-shot launcher that fires only once its AT4ArmingLever reports armed, animates its
 * trigger from the hand's trigger pull, and destroys itself some time after it is spent. While the
 * lever is unarmed, UpdateInteraction only moves the trigger and skips the base launcher handling;
 * once armed, it runs the base logic and then fires on a trigger press. Firing starts one
 * coroutine that counts DestroyDelay only while the launcher is not held, then destroys the
 * object.
 */
using UnityEngine;
using FistVR;
using System.Collections;

public class AT4 : SimpleLauncher
{
    [Header("Trigger Settings")]
    public Transform Trigger;
    private float m_triggerVal;

    public AT4ArmingLever ArmingLever;

    public FVRPhysicalObject.Axis Trigger_Axis = FVRPhysicalObject.Axis.X;
    /// <summary>
    /// Local-position range along Trigger_Axis: a trigger float of 0 maps to x and 1 maps to y.
    /// With the default 0..10, a half pull places the trigger at 5.
    /// </summary>
    public Vector2 Trigger_ValRange = new Vector2(0f, 10f);

    [Header("Rocket Settings")]
    [HideInInspector] public bool hasFired = false;

    [Header("Self-Destruct")]
    public float DestroyDelay = 10f;
    private bool selfDestructStarted = false;

    /// <summary>
    /// Fires the rocket from the launcher chamber if the arming lever is armed.
    /// </summary>
    private void FireAT4()
    {
        // Returns early when no round is chambered or the chambered round is already spent.
        if (!Chamber.IsFull || Chamber.IsSpent) return;
        if (ArmingLever != null && ArmingLever.IsArmed)
        {
            Chamber.Fire();
            Fire(Chamber, MuzzlePos, true, 1f, -1f);
            FireMuzzleSmoke();
            hasFired = true;
            StartSelfDestructCheck();
        }
    }
    public override void UpdateInteraction(FVRViveHand hand)
    {
        // While unarmed, the base UpdateInteraction is skipped entirely. If ArmingLever is null,
        // this block is bypassed, but the firing check below also requires a lever, so the
        // launcher can never fire.
        if (ArmingLever != null && !ArmingLever.IsArmed)
        {
            if (Trigger != null && hand != null)
            {

                Vector3 localPos = Trigger.localPosition;
                localPos[(int)Trigger_Axis] = Mathf.Lerp(Trigger_ValRange.x, Trigger_ValRange.y, hand.Input.TriggerFloat);
                Trigger.localPosition = localPos;
            }
            return;
        }

        base.UpdateInteraction(hand);

        if (Trigger != null && hand != null)
        {

            Vector3 localPos = Trigger.localPosition;
            localPos[(int)Trigger_Axis] = Mathf.Lerp(Trigger_ValRange.x, Trigger_ValRange.y, hand.Input.TriggerFloat);
            Trigger.localPosition = localPos;
        }

        // Fires only on the trigger-down press, not while the alternate grip is held, and only
        // once, because hasFired blocks later presses.
        if (ArmingLever != null && ArmingLever.IsArmed && !IsAltHeld && hand != null && hand.Input.TriggerDown &&
            !hasFired && Chamber.IsFull && !Chamber.IsSpent)
        {
            FireAT4();
        }

        // Keeps the launcher alive while it is still loaded and unfired, or while it is in a hand.
        if ((Chamber.IsFull && !hasFired) || IsHeld)
        {
            return;
        }

        if (!selfDestructStarted && !IsHeld)
        {
            StartSelfDestructCheck();
        }
    }
    /// <summary>
    /// The flag makes repeated calls harmless, so only one countdown coroutine ever runs.
    /// </summary>
    private void StartSelfDestructCheck()
    {
        if (!selfDestructStarted)
        {
            selfDestructStarted = true;
            StartCoroutine(SelfDestructCheck());
        }
    }
    private IEnumerator SelfDestructCheck()
    {
        float timer = 0f;
        // Time held in a hand does not count. With DestroyDelay 10, a launcher held for 3 of the
        // next 13 seconds is destroyed after about 13 seconds.
        while (timer < DestroyDelay)
        {
            if (!IsHeld)
            {
                timer += Time.deltaTime;
            }
            yield return null;
        }
        Destroy(gameObject);
    }
}
