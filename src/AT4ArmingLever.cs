/*
 * A two-stage lever whose slide state arms the AT4. First the hand drags LeverRoot along the
 * segment from RearPoint to ForwardPoint. Once the lever reaches the forward end, sideways hand
 * movement rotates it between StartRotation and EndRotation. Progress along the slide sets
 * IsArmed, which AT4 reads before firing. Arming plays a sound on the weapon, and the armed state
 * clears only when progress falls well below the arming threshold. Releasing the lever snaps it to
 * whichever end is nearer.
 */
using UnityEngine;
using FistVR;

public class AT4ArmingLever : FVRInteractiveObject
{
    public AT4 Weapon;

    [Header("Lever Movement")]
    public Transform LeverRoot;
    public Transform ForwardPoint;
    public Transform RearPoint;

    private Vector3 startLocalPos;
    private Vector3 endLocalPos;

    [Header("Arming Settings")]
    public float ArmThreshold = 0.9f; // Arming threshold 90%

    [Header("Lever Rotation Settings")]
    [Tooltip("Which local axis to rotate around: 0=X, 1=Y, 2=Z")]
    public int RotationAxis = 1;

    [Tooltip("Starting rotation (degrees) for the selected axis.")]
    public float StartRotation = 0f;

    [Tooltip("Ending rotation (degrees) for the selected axis.")]
    public float EndRotation = 45f;

    [Tooltip("How far right (in local X units) the hand must move for full rotation.")]
    public float MaxRightOffset = 0.1f;

    private bool isArmed = false;
    private float leverProgress = 0f; // 0..1
    public bool IsArmed => isArmed;

    public override void Awake()
    {
        base.Awake();

        if (LeverRoot != null && ForwardPoint != null && RearPoint != null)
        {
            startLocalPos = RearPoint.localPosition;
            endLocalPos = ForwardPoint.localPosition;
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (LeverRoot == null || ForwardPoint == null || RearPoint == null || Weapon == null)
            return;

        // Get points in world space
        Vector3 worldRear = RearPoint.position;
        Vector3 worldForward = ForwardPoint.position;

        // Get closest point along the segment
        Vector3 targetPoint = GetClosestValidPoint(worldRear, worldForward, hand.Input.Pos);

        // Calculate progress
        float totalDistance = Vector3.Distance(worldRear, worldForward);
        float currentDistance = Vector3.Distance(worldRear, targetPoint);
        // Fraction of the slide covered, measured from the rear point. A target point 0.3 along a
        // 0.4 segment gives 0.75.
        float progress = currentDistance / totalDistance;
        progress = Mathf.Clamp01(progress);

        // Below 1 the lever is in the sliding stage. Only at the full forward position does it
        // switch to the rotation stage.
        if (progress < 1f)
        {
            // Still sliding forward
            LeverRoot.position = targetPoint;
            leverProgress = progress;

            // Keep lever root rotation aligned to the start rotation while sliding
            SetLeverRotation(StartRotation);
        }
        else
        {
            // Reached forward point: lock position
            LeverRoot.position = worldForward;

            // Determine left/right orientation relative to ForwardPoint
            Vector3 localHand = ForwardPoint.InverseTransformPoint(hand.Input.Pos);
            float clampedRight = Mathf.Clamp(localHand.x, -MaxRightOffset, MaxRightOffset);

            // Shifts the clamped offset into a 0..1 range. With MaxRightOffset 0.1 and the hand at
            // x = 0.05, t = 0.15 / 0.2 = 0.75, which gives an angle of 33.75 between 0 and 45. A
            // non-positive MaxRightOffset pins t at 0.
            float t = (MaxRightOffset > 0f) ? (clampedRight + MaxRightOffset) / (2f * MaxRightOffset) : 0f;
            float targetAngle = Mathf.Lerp(StartRotation, EndRotation, t);

            SetLeverRotation(targetAngle);
            leverProgress = 1f;
        }

        // --- Arming Logic ---
        if (!isArmed && leverProgress >= ArmThreshold)
        {
            // Arms once progress reaches ArmThreshold. Because the condition requires !isArmed,
            // the HandleUp sound plays only on this transition.
            isArmed = true;
            if (Weapon != null)
            {
                Weapon.PlayAudioEvent(FirearmAudioEventType.HandleUp, 1f);

            }
        }
        else if (isArmed && leverProgress < 0.2f)
        {
            // Disarming needs progress below 0.2, so between 0.2 and ArmThreshold the previous
            // state is kept rather than toggling around a single cutoff.
            isArmed = false;
        }
    }

    /// <summary>
    /// Replaces the whole local rotation, so the two unselected axes are reset to zero.
    /// </summary>
    private void SetLeverRotation(float angle)
    {
        Vector3 euler = Vector3.zero;
        if (RotationAxis == 0) euler.x = angle;
        else if (RotationAxis == 1) euler.y = angle;
        else euler.z = angle;

        LeverRoot.localRotation = Quaternion.Euler(euler);
    }

    /// <summary>
    /// Snaps position and rotation only and leaves isArmed unchanged, so a lever left at the
    /// forward end stays armed.
    /// </summary>
    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);

        // Snap lever back toward Rear or Forward based on proximity
        Vector3 rearPos = RearPoint.position;
        Vector3 forwardPos = ForwardPoint.position;
        float rearDist = Vector3.Distance(LeverRoot.position, rearPos);
        float forwardDist = Vector3.Distance(LeverRoot.position, forwardPos);

        // Equal distances resolve to the rear position.
        if (forwardDist < rearDist)
        {
            LeverRoot.position = forwardPos;
            SetLeverRotation(EndRotation);
        }
        else
        {
            LeverRoot.position = rearPos;
            SetLeverRotation(StartRotation);
        }
    }

}
