using UnityEngine;
using FistVR;

public class AT4SightCover : FVRInteractiveObject
{
    [Header("Sight References")]
    public Transform Sight;              // The sight having the local position change
    public Transform Cover;               // The cap that moves along the path (e.g. Launcher_Sight_Cap)
    public Transform CoverRearPos;        // Start path point for the pointer/cap
    public Transform CoverForwardPos;     // End path point for the pointer/cap

    [Header("Sight Local Positions & Rotations")]
    public Vector3 SightDownLocalPos;     // Sight local position when down
    public Vector3 SightUpLocalPos;       // Sight local position when up
    public Vector3 SightDownRot;          // Sight local Euler angles when down
    public Vector3 SightUpRot;            // Sight local Euler angles when up

    [Header("Interaction Settings")]
    [Range(0f, 1f)]
    public float CoverThreshold = 0.95f;  // Progress at which the sight counts as up

    private bool sightUp = false;         // Current sight status

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (Sight == null || CoverRearPos == null || CoverForwardPos == null)
            return;

        Vector3 worldRear = CoverRearPos.position;
        Vector3 worldForward = CoverForwardPos.position;

        // Get the closest point on the segment
        Vector3 targetPoint = GetClosestValidPoint(worldRear, worldForward, hand.Input.Pos);

        // Calculate progress (0 at rear, 1 at forward)
        float totalDistance = Vector3.Distance(worldRear, worldForward);
        float currentDistance = Vector3.Distance(worldRear, targetPoint);
        // 0 at CoverRearPos and 1 at CoverForwardPos. The cover, the sight position and the sight
        // angles all follow this one value.
        float progress = currentDistance / totalDistance;
        progress = Mathf.Clamp01(progress);

        // Update Cap position
        if (Cover != null)
        {
            // This equals the clamped projected point, so the cap stays on the segment.
            Cover.position = Vector3.Lerp(CoverRearPos.position, CoverForwardPos.position, progress);
        }
        else
        {
            // Fallback: move the base interactive object if no cap is assigned
            transform.position = Vector3.Lerp(CoverRearPos.position, CoverForwardPos.position, progress);
        }

        // Update Sight local transform
        Sight.localPosition = Vector3.Lerp(SightDownLocalPos, SightUpLocalPos, progress);
        // Angles are interpolated per component as plain numbers, so going from 350 to 10 turns
        // through 180 rather than through 0.
        Sight.localEulerAngles = Vector3.Lerp(SightDownRot, SightUpRot, progress);

        // State check
        if (progress >= CoverThreshold && !sightUp)
        {
            sightUp = true;
        }
        else if (progress < CoverThreshold && sightUp)
        {
            sightUp = false;
        }
    }
}
