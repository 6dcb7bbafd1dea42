/*
 * Passes trigger entries on this object's collider to the grenade's docking check.
 */
using UnityEngine;

public class NammoDockTriggerListener : MonoBehaviour
{
    [Tooltip("The parent scalable grenade component.")]
    public NammoScalableGrenade Grenade;

    private void OnTriggerEnter(Collider other)
    {
        if (Grenade != null)
        {
            Grenade.OnBottomTriggerEntered(other);
        }
    }
}
