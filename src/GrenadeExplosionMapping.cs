/*
 * Serializable pairing of a rifle grenade round's asset name with the explosion prefabs to spawn
 * for it; the list starts empty.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

[System.Serializable]
public class GrenadeExplosionMapping
{
    [Tooltip("The ScriptableObject asset name of the rifle grenade round (e.g., 'RifleGrenade_HEAT' or 'M9_Frag').")]
    public string RoundNameID;

    [Tooltip("The custom explosion prefabs to trigger if this specific grenade is loaded and shot with a live round.")]
    public List<GameObject> ExplosionPrefabs = new List<GameObject>();
}
