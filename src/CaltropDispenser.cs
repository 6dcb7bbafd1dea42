/*
 * Scatters caltrops in a single burst as soon as it spawns. Start plays the optional sound, spawns
 * CaltropCount copies of CaltropPrefab 0.1 m above itself with random rotations, and sends each
 * one that has a Rigidbody on a random upward-biased path with random spin, then destroys this
 * object. Without a prefab it logs an error and removes itself.
 */
using UnityEngine;
using FistVR;

public class CaltropDispenser : MonoBehaviour
{
    [Tooltip("The CaltropHazard prefab to scatter upon explosion.")]
    public GameObject CaltropPrefab;

    [Tooltip("Number of caltrops to instantiate and scatter.")]
    public int CaltropCount = 20;

    [Tooltip("Minimum ejection speed in meters per second.")]
    public float MinSpreadSpeed = 3.0f;

    [Tooltip("Maximum ejection speed in meters per second.")]
    public float MaxSpreadSpeed = 7.0f;

    [Tooltip("Upward directional bias added to the radial burst trajectory.")]
    [Range(0.0f, 1.0f)]
    public float UpwardBias = 0.4f;

    [Tooltip("Rotational tumble velocity applied to each caltrop.")]
    public float AngularSpinForce = 15.0f;

    [Tooltip("Optional audio event played when caltrops burst out.")]
    public AudioEvent DispenseAudio;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    private void Start()
    {
        if (CaltropPrefab == null)
        {
            Debug.LogError("[CaltropDispenser] CaltropPrefab is not assigned on " + gameObject.name);
            Destroy(gameObject);
            return;
        }

        if (DispenseAudio != null)
        {
            SM.PlayGenericSound(DispenseAudio, transform.position);
        }

        Vector3 spawnPos = transform.position + Vector3.up * 0.1f;

        // A CaltropCount of zero or less spawns nothing; copies with no Rigidbody on the root or
        // in children are spawned but not launched.
        for (int i = 0; i < CaltropCount; i++)
        {
            GameObject caltropObj = Instantiate(CaltropPrefab, spawnPos, Random.rotation);
            Rigidbody rb = caltropObj.GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = caltropObj.GetComponentInChildren<Rigidbody>();
            }

            if (rb != null)
            {
                // Calculate radial spread with upward bias
                Vector3 randomSphere = Random.insideUnitSphere;
                // Folding y to be non-negative and adding UpwardBias keeps every direction level
                // or above: (0.5, -0.2, 0) becomes (0.5, 0.6, 0) and normalizes to about (0.64,
                // 0.77, 0).
                randomSphere.y = Mathf.Abs(randomSphere.y) + UpwardBias;
                Vector3 directionalVector = randomSphere.normalized;

                float launchSpeed = Random.Range(MinSpreadSpeed, MaxSpreadSpeed);

                rb.velocity = directionalVector * launchSpeed;
                rb.angularVelocity = Random.insideUnitSphere * AngularSpinForce;
            }
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[CaltropDispenser] Dispensed " + CaltropCount + " caltrops at " + transform.position);
        }

        Destroy(gameObject);
    }
}
