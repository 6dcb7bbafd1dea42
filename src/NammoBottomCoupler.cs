/*
 * A grab handle at the bottom of a grenade stack: while a hand interacts with it, pressing BY in
 * streamlined mode or touchpad down otherwise asks the parent grenade to remove its lowest module.
 */
using UnityEngine;
using FistVR;

public class NammoBottomCoupler : FVRInteractiveObject
{
    [Tooltip("The parent scalable grenade component.")]
    public NammoScalableGrenade Grenade;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        bool detachTriggered = false;
        if (hand.IsInStreamlinedMode)
        {
            if (hand.Input.BYButtonDown)
            {
                detachTriggered = true;
            }
        }
        else
        {
            if (hand.Input.TouchpadDown)
            {
                detachTriggered = true;
            }
        }

        if (detachTriggered && Grenade != null)
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[NammoBottomCoupler] Detach button triggered by hand.");
            }
            Grenade.DetachLowestModule(hand);
        }
    }
}
