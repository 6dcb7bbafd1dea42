/*
 * A grabbable mine that sticks where it collides, scans for enemies at intervals, and explodes
 * after a delay once one is found, or immediately on any damage. Sticking records the hit
 * transform and the mine's pose relative to it. FVRFixedUpdate reapplies that pose every physics
 * step so the mine follows a moving target, and collisions with the target's colliders stay
 * ignored until a hand grabs the mine. FVRUpdate drives the emission pulse, the scan timer and the
 * detonation countdown only while the mine is stuck. Explode spawns the payload prefabs carrying
 * the mine's IFF, releases any holding hand and destroys the object.
 */
using FistVR;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adhesive proximity mine projectile.
/// Sticks to surfaces (walls, floors, and sosigs) on impact,
/// performs periodic proximity scans to detect enemy targets, and detonates.
/// Pulses a glowing emission on the warning light renderer.
/// </summary>
public class StickyMineProj : FVRPhysicalObject, IFVRDamageable
{
    [Header("Renderers")]
    [Tooltip("Main body renderer.")]
    public Renderer Rend;
    [Tooltip("Dedicated renderer for the warning light/LED mesh. If unassigned, falls back to Rend.")]
    public Renderer LightRenderer;

    /// <summary>
    /// Colliders with no rigidbody, or belonging to a Sosig, are stuck to even when their layer is
    /// outside this mask.
    /// </summary>
    [Tooltip("Layers that the mine can stick to. If 0, defaults to Default, Environment, and AgentBody.")]
    public LayerMask StickyLayers;
    [Tooltip("Layers checked for target entities (typically AgentBody and AIEntity).")]
    public LayerMask TargetLayers;

    [Header("Audio Events")]
    [Tooltip("Sound played when the mine successfully sticks to a surface.")]
    public AudioEvent AudEvent_Stick;
    [Tooltip("Sound played when an enemy enters detection range.")]
    public AudioEvent AudEvent_Warning;

    // Runtime state
    private Transform m_stuckTarget;
    /// <summary>
    /// The mine's pose expressed in the stuck target's local space, so the world pose can be
    /// rebuilt as the target moves.
    /// </summary>
    private Vector3 m_stuckLocalPos;
    private Quaternion m_stuckLocalRot;

    /// <summary>
    /// Reused every frame to write _EmissionColor on the light renderer.
    /// </summary>
    private MaterialPropertyBlock m_mpb;
    private int m_emissionColorId;

    /// <summary>
    /// Includes inactive children, so every collider of the mine takes part in the ignore and
    /// restore passes.
    /// </summary>
    private Collider[] m_myColliders;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Sticking Configuration")]
    [Tooltip("Enables adhesive sticking to surfaces and entities.")]
    public bool IsSticky = true;

    [Header("Proximity Settings")]
    [Tooltip("Radius in meters within which enemy Sosigs or players trigger detonation.")]
    public float DetectionRadius = 3.5f;

    [Tooltip("Time interval in seconds between proximity physics scans to preserve performance.")]
    public float ScanInterval = 0.1f;

    [Tooltip("Delay in seconds between detecting a target and triggering detonation.")]
    public float DetonationDelay = 0.35f;

    [Header("Pulsing Emission")]
    [Tooltip("Color of the pulsing warning emission.")]
    public Color EmissionColor = Color.red;

    [Tooltip("Pulsing frequency in cycles per second when armed and idle.")]
    public float IdlePulseSpeed = 2.0f;

    [Tooltip("Pulsing frequency in cycles per second when triggered and about to explode.")]
    public float AlertPulseSpeed = 12.0f;

    [Tooltip("Maximum emission intensity multiplier.")]
    public float MaxEmissionIntensity = 3.0f;

    [Header("Payload")]
    [Tooltip("Explosion prefabs instantiated upon detonation.")]
    public List<GameObject> SpawnOnExplode = new List<GameObject>();
    /// <summary>
    /// A value of 0 is replaced in Awake by the current player's IFF, when a player body exists.
    /// </summary>
    [Tooltip("Team identification index. Auto-set from player on spawn if 0.")]
    public int IFF = 0;

    // Status
    private bool m_isStuck = false;
    private bool m_isTriggered = false;
    private bool m_hasExploded = false;

    private float m_scanTimer = 0f;
    private float m_detonationTimer = 0f;
    private float m_spawnGraceTimer = 0f;

    /// <summary>
    /// Colliders currently ignored against the mine, kept so that grabbing can turn their
    /// collisions back on.
    /// </summary>
    private List<Collider> m_ignoredColliders = new List<Collider>();
    /// <summary>
    /// Fixed buffer for the proximity scan. Each scan considers at most 16 overlapping colliders.
    /// </summary>
    private Collider[] m_overlapColliders = new Collider[16];

    public override void Awake()
    {
        base.Awake();

        m_mpb = new MaterialPropertyBlock();
        m_emissionColorId = Shader.PropertyToID("_EmissionColor");

        // Cached once, so the ignore and restore loops work on the same set of colliders.
        m_myColliders = GetComponentsInChildren<Collider>(true);

        // Bind IFF to current player if unset
        if (IFF == 0 && GM.CurrentPlayerBody != null)
        {
            IFF = GM.CurrentPlayerBody.GetPlayerIFF();
        }

        // Initialize emission keywords
        Renderer targetLightRend = LightRenderer != null ? LightRenderer : Rend;
        // Turns on the emission keyword so that the _EmissionColor values written in
        // UpdateEmission have a visible effect.
        if (targetLightRend != null && targetLightRend.material != null)
        {
            targetLightRend.material.EnableKeyword("_EMISSION");
        }

        // Default mask values
        if (StickyLayers.value == 0)
        {
            // NameToLayer returns -1 for a layer that does not exist, and such layers are skipped.
            // If none of the three exist, the mask stays 0.
            int defaultLayer = LayerMask.NameToLayer("Default");
            int envLayer = LayerMask.NameToLayer("Environment");
            int agentBodyLayer = LayerMask.NameToLayer("AgentBody");

            int val = 0;
            if (defaultLayer != -1) val |= 1 << defaultLayer;
            if (envLayer != -1) val |= 1 << envLayer;
            if (agentBodyLayer != -1) val |= 1 << agentBodyLayer;

            if (val != 0) StickyLayers.value = val;
        }

        // Same fallback for the scan mask, built from AgentBody and AIEntity when present.
        if (TargetLayers.value == 0)
        {
            int agentBody = LayerMask.NameToLayer("AgentBody");
            int aiEntity = LayerMask.NameToLayer("AIEntity");

            int val = 0;
            if (agentBody != -1) val |= 1 << agentBody;
            if (aiEntity != -1) val |= 1 << aiEntity;

            if (val != 0) TargetLayers.value = val;
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Once exploded, no timers or scans run.
        if (m_hasExploded) return;

        if (m_spawnGraceTimer > 0f)
        {
            m_spawnGraceTimer -= Time.deltaTime;
        }

        if (m_isStuck)
        {
            // Update visual emission pulse
            UpdateEmission();

            // After triggering, scanning stops and only the countdown runs. The countdown pauses
            // while the mine is unstuck, because grabbing does not reset m_isTriggered.
            if (m_isTriggered)
            {
                m_detonationTimer -= Time.deltaTime;
                if (m_detonationTimer <= 0f)
                {
                    Explode();
                }
            }
            else
            {
                // The scan timer starts at 0, so the first scan happens on the first stuck frame.
                // After that it repeats every ScanInterval, for example about 10 scans per second
                // at 0.1.
                m_scanTimer -= Time.deltaTime;
                if (m_scanTimer <= 0f)
                {
                    m_scanTimer = ScanInterval;
                    CheckProximity();
                }
            }
        }
    }

    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();

        // Keep the mine locked to the transform it is stuck to
        if (m_isStuck)
        {
            if (m_stuckTarget != null)
            {
                // TransformPoint applies the target's position, rotation and scale, so the mine
                // stays on the same spot of a moving or rotating target.
                transform.position = m_stuckTarget.TransformPoint(m_stuckLocalPos);
                transform.rotation = m_stuckTarget.rotation * m_stuckLocalRot;
            }
            else
            {
                // Target disintegrated/destroyed
                SetIsKinematicLocked(false);
                // The stuck target is gone, so the mine falls free under physics. Its triggered
                // state is kept.
                m_isStuck = false;
            }
        }
    }

    public override void OnCollisionEnter(Collision col)
    {
        base.OnCollisionEnter(col);

        // Sticks only when free, not held, not yet exploded and past the spawn grace time.
        if (IsSticky && !IsHeld && !m_isStuck && !m_hasExploded && m_spawnGraceTimer <= 0f)
        {
            // 1. Check if the collider is on the sticky layers mask, is part of a Sosig body, or has no rigidbody
            Sosig targetSosig = col.gameObject.GetComponentInParent<Sosig>();
            // When the hit object's own hierarchy has no Sosig, the search retries from the
            // hierarchy of the collider's rigidbody.
            if (targetSosig == null && col.collider.attachedRigidbody != null)
            {
                targetSosig = col.collider.attachedRigidbody.GetComponentInParent<Sosig>();
            }

            // Tests the hit layer's bit in the mask. For example, layer 8 corresponds to bit value
            // 256.
            bool stuckOnValidLayer = ((StickyLayers.value & 1 << col.gameObject.layer) != 0);
            // Anything without a rigidbody counts as fixed geometry and is sticky regardless of
            // the layer mask.
            if (stuckOnValidLayer || targetSosig != null || col.collider.attachedRigidbody == null)
            {
                // 2. Get contact point normal/position
                ContactPoint[] contacts = col.contacts;
                if (contacts != null && contacts.Length > 0)
                {
                    m_isStuck = true;
                    // Follows the specific object that was hit, such as a single Sosig link,
                    // rather than the Sosig root.
                    m_stuckTarget = col.gameObject.transform;

                    // Calculate local offsets relative to the hit surface
                    transform.position = contacts[0].point;
                    m_stuckLocalPos = m_stuckTarget.InverseTransformPoint(transform.position);
                    m_stuckLocalRot = Quaternion.Inverse(m_stuckTarget.rotation) * transform.rotation;

                    // Halt physics
                    if (RootRigidbody != null)
                    {
                        RootRigidbody.velocity = Vector3.zero;
                        RootRigidbody.angularVelocity = Vector3.zero;
                    }
                    // Kinematic lock keeps physics from pushing the mine off while FVRFixedUpdate
                    // positions it.
                    SetIsKinematicLocked(true);

                    // 3. Ignore collisions with the target to prevent physics conflicts
                    Collider[] targetColliders;
                    // For a Sosig, every collider in its hierarchy is ignored, not just the one
                    // that was hit.
                    if (targetSosig != null)
                    {
                        targetColliders = targetSosig.GetComponentsInChildren<Collider>();
                    }
                    else
                    {
                        targetColliders = col.gameObject.GetComponentsInChildren<Collider>();
                    }

                    for (int i = 0; i < targetColliders.Length; i++)
                    {
                        if (targetColliders[i] != null)
                        {
                            for (int j = 0; j < m_myColliders.Length; j++)
                            {
                                if (m_myColliders[j] != null)
                                {
                                    Physics.IgnoreCollision(m_myColliders[j], targetColliders[i], true);
                                }
                            }
                            // Prevents duplicates, so each collider is restored only once on grab.
                            if (!m_ignoredColliders.Contains(targetColliders[i]))
                            {
                                m_ignoredColliders.Add(targetColliders[i]);
                            }
                        }
                    }

                    // Play sticking sound
                    if (AudEvent_Stick != null)
                    {
                        SM.PlayGenericSound(AudEvent_Stick, transform.position);
                    }

                    if (EnableDebugLogging)
                    {
                        Debug.Log("[StickyMineProj] Stuck to " + col.gameObject.name + " on layer " + LayerMask.LayerToName(col.gameObject.layer));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grabbing unsticks the mine, clears its velocity and turns back on every collision it
    /// ignored. m_isTriggered is not cleared.
    /// </summary>
    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        // If grabbed, unstuck
        if (m_isStuck)
        {
            m_isStuck = false;
            m_stuckTarget = null;
            SetIsKinematicLocked(false);

            if (RootRigidbody != null)
            {
                RootRigidbody.velocity = Vector3.zero;
                RootRigidbody.angularVelocity = Vector3.zero;
            }

            // Restore collisions
            for (int i = 0; i < m_ignoredColliders.Count; i++)
            {
                if (m_ignoredColliders[i] != null)
                {
                    for (int j = 0; j < m_myColliders.Length; j++)
                    {
                        if (m_myColliders[j] != null)
                        {
                            Physics.IgnoreCollision(m_myColliders[j], m_ignoredColliders[i], false);
                        }
                    }
                }
            }
            m_ignoredColliders.Clear();

            if (EnableDebugLogging)
            {
                Debug.Log("[StickyMineProj] Unstuck by hand interaction.");
            }
        }
    }

    /// <summary>
    /// Any damage, whatever its type or amount, detonates the mine.
    /// </summary>
    public void Damage(Damage d)
    {
        if (m_hasExploded) return;

        if (EnableDebugLogging)
        {
            Debug.Log("[StickyMineProj] Damage received. Detonating!");
        }

        // Any damage detonates the mine
        Explode();
    }

    private void UpdateEmission()
    {
        Renderer targetLightRend = LightRenderer != null ? LightRenderer : Rend;
        if (targetLightRend == null) return;

        float speed = m_isTriggered ? AlertPulseSpeed : IdlePulseSpeed;
        // Maps the sine wave onto 0..1. At speed 2 the light completes two full pulses per second;
        // at the peak, the color is multiplied by MaxEmissionIntensity, for example 3.
        float pulseNormVal = (Mathf.Sin(Time.time * speed * Mathf.PI * 2f) + 1f) * 0.5f;

        Color finalEmission = EmissionColor * (pulseNormVal * MaxEmissionIntensity);

        // Reads the existing block first, so other per-renderer overrides are preserved when the
        // color is written.
        targetLightRend.GetPropertyBlock(m_mpb);
        m_mpb.SetColor(m_emissionColorId, finalEmission);
        targetLightRend.SetPropertyBlock(m_mpb);
    }

    private void CheckProximity()
    {
        // Overlap scanning non-allocatively
        int hitCount = Physics.OverlapSphereNonAlloc(transform.position, DetectionRadius, m_overlapColliders, TargetLayers.value, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < hitCount; i++)
        {
            Collider col = m_overlapColliders[i];
            // The first enemy found triggers the mine, and the rest of the hits are skipped.
            if (col != null && IsEnemy(col))
            {
                TriggerMine();
                break;
            }
        }
    }

    /// <summary>
    /// Checks in order for a Sosig link, then an AIEntity, then a player body, and returns the
    /// result of the first match. Colliders matching none of these are treated as non-enemies.
    /// </summary>
    private bool IsEnemy(Collider col)
    {
        // 1. Check Sosig on the collider or its attached rigidbody object
        SosigLink link = col.GetComponent<SosigLink>();
        if (link == null && col.attachedRigidbody != null)
        {
            link = col.attachedRigidbody.GetComponent<SosigLink>();
        }

        if (link != null && link.S != null && link.S.E != null)
        {
            // Applies only when the link's Sosig and its E member are both set; otherwise the
            // check falls through to the AIEntity test.
            return link.S.GetIFF() != IFF;
        }

        // 2. Check AIEntity (Turrets, Drones)
        AIEntity ai = col.GetComponent<AIEntity>();
        if (ai == null && col.attachedRigidbody != null)
        {
            ai = col.attachedRigidbody.GetComponent<AIEntity>();
        }
        // An AI with a negative IFFCode falls through to the player check.
        if (ai != null && ai.IFFCode >= 0)
        {
            return ai.IFFCode != IFF;
        }

        // 3. Check Player Body
        FVRPlayerBody playerBody = col.GetComponentInParent<FVRPlayerBody>();
        if (playerBody != null && GM.CurrentPlayerBody != null)
        {
            // Compares the current player's IFF, not the IFF of the body that was found.
            return GM.CurrentPlayerBody.GetPlayerIFF() != IFF;
        }

        return false;
    }

    /// <summary>
    /// Arms the countdown only; Explode is called from FVRUpdate once m_detonationTimer runs out.
    /// </summary>
    private void TriggerMine()
    {
        m_isTriggered = true;
        m_detonationTimer = DetonationDelay;

        // Play warning signal sound
        if (AudEvent_Warning != null)
        {
            SM.PlayGenericSound(AudEvent_Warning, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[StickyMineProj] Target acquired! Detonating in " + DetonationDelay.ToString("F2") + "s");
        }
    }

    private void Explode()
    {
        // Guards against a second detonation when damage and the countdown both reach Explode.
        if (m_hasExploded) return;
        m_hasExploded = true;

        if (SpawnOnExplode != null)
        {
            for (int i = 0; i < SpawnOnExplode.Count; i++)
            {
                if (SpawnOnExplode[i] != null)
                {
                    // Each payload spawns at the mine's position with identity rotation, and each
                    // explosion component found on it receives the mine's IFF.
                    GameObject exp = UnityEngine.Object.Instantiate(SpawnOnExplode[i], transform.position, Quaternion.identity);

                    Explosion expComp = exp.GetComponent<Explosion>();
                    if (expComp != null) expComp.IFF = IFF;

                    ExplosionSound soundComp = exp.GetComponent<ExplosionSound>();
                    if (soundComp != null) soundComp.IFF = IFF;

                    GrenadeExplosion grenadeComp = exp.GetComponent<GrenadeExplosion>();
                    if (grenadeComp != null) grenadeComp.IFF = IFF;
                }
            }
        }

        // Release the holding hand
        if (IsHeld && m_hand != null)
        {
            // Clears the hand's interactable, then ends the interaction, so the hand does not keep
            // a reference to the object being destroyed.
            FVRViveHand hand = m_hand;
            hand.ForceSetInteractable(null);
            this.EndInteraction(hand);
        }

        UnityEngine.Object.Destroy(gameObject);
    }
}
