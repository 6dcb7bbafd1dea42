/*
 * Folds or slides a bayonet on its parent firearm when the player interacts with it, and rewrites
 * the firearm's melee parameters to match. Awake resolves the firearm, records the bayonet's
 * starting local pose and the firearm's original stab and sweep damage, then applies the starting
 * state. On interaction, ToggleBayonet flips the deployed flag, sets a new motion target, applies
 * the melee settings and plays a sound. FVRUpdate then moves the transform toward that target
 * frame by frame, so the melee change takes effect before the blade has finished moving.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

/// <summary>
/// Represents a foldable bayonet for a firearm.
/// When deployed, enables stabbing with the configured blade length, tip and damage.
/// When stowed, reverts to default parameters.
/// </summary>
public class AdvanceToggleableBayonet : FVRInteractiveObject
{
    public enum BayonetAxis
    {
        X,
        Y,
        Z
    }

    public enum BayonetMotionMode
    {
        Rotate,
        Translate
    }

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Component Connections")]
    [Tooltip("Reference to the parent firearm. Automatically found if null.")]
    public FVRFireArm FA;

    [Tooltip("The moving or rotating transform of the bayonet blade/assembly.")]
    public Transform Bayonet;

    [Tooltip("Optional transform marking the forward tip of the bayonet. Uses Bayonet if null.")]
    public Transform BayonetTip;

    [Tooltip("Optional transform pointing in the forward thrust direction of the bayonet. Uses MuzzlePos if null.")]
    public Transform StabDirectionOverride;

    [Tooltip("Colliders belonging to the bayonet blade. Automatically added to firearm melee stab lists when deployed.")]
    public Collider[] BladeColliders;

    [Header("Motion Configuration")]
    [Tooltip("Determines whether the bayonet rotates or translates.")]
    public BayonetMotionMode Mode = BayonetMotionMode.Rotate;

    [Tooltip("Local axis along which the bayonet moves or rotates.")]
    public BayonetAxis MotionAxis = BayonetAxis.X;

    [Tooltip("Value (angle or position) when the bayonet is folded/stowed.")]
    public float Value_Closed = 0f;

    [Tooltip("Value (angle or position) when the bayonet is deployed/locked forward.")]
    public float Value_Open = 180f;

    [Tooltip("Speed of motion in units or degrees per second.")]
    public float MoveSpeed = 720f;

    [Tooltip("If true, the bayonet spawns locked in the deployed position.")]
    public bool StartsDeployed = false;

    [Header("Melee Damage & Penetration")]
    [Tooltip("Exact penetration depth in meters. The rifle physically stops penetrating once this depth is reached.")]
    public float BladeLength = 0.25f;

    [Tooltip("If true, updates the firearm melee damage to piercing/cutting when deployed, and reverts to blunt when stowed.")]
    public bool OverridesMeleeDamage = true;

    [Tooltip("Damage when stabbing while deployed (X=Blunt, Y=Cutting, Z=Piercing).")]
    public Vector3 DeployedStabDamage = new Vector3(10f, 20f, 90f);

    [Tooltip("Damage when slashing/sweeping while deployed (X=Blunt, Y=Cutting, Z=Piercing).")]
    public Vector3 DeployedHighDamage = new Vector3(10f, 60f, 20f);

    [Header("Audio Events")]
    [Tooltip("Sound played when the bayonet deploys and locks forward.")]
    public AudioEvent AudEvent_Deploy;

    [Tooltip("Sound played when the bayonet folds and locks against the stock.")]
    public AudioEvent AudEvent_Stow;

    /// <summary>
    /// Resolved firearm that every melee write goes through; while it is null, ApplyBayonetState
    /// returns at once and ToggleBayonet plays no audio.
    /// </summary>
    private FVRFireArm m_fa;
    /// <summary>
    /// Current and target value on MotionAxis, in degrees for Rotate mode or local units for
    /// Translate mode.
    /// </summary>
    private float m_curVal;
    private float m_tarVal;

    /// <summary>
    /// Pose captured in Awake; ApplyTransformValue replaces only one component, so the other two
    /// axes always keep these starting values.
    /// </summary>
    private Vector3 m_initialLocalPos;
    private Vector3 m_initialLocalRot;

    private bool m_bayonetDeployed = false;

    // Damage snapshots to preserve and safely restore firearm parameters
    private Vector3 m_storedStabDamage = Vector3.zero;
    private Vector3 m_storedHighDamage = Vector3.zero;
    /// <summary>
    /// Set only after Awake passes its firearm check, so a restore never writes the zero vectors
    /// the snapshot starts with.
    /// </summary>
    private bool m_hasCachedDamage = false;

    public override void Awake()
    {
        base.Awake();

        if (FA != null)
        {
            m_fa = FA;
        }
        else
        {
            m_fa = GetComponentInParent<FVRFireArm>();
        }

        if (m_fa == null)
        {
            Debug.LogError("[AdvanceToggleableBayonet] Missing FVRFireArm reference!");
            // Returning here skips the snapshot, the list setup and the initial state.
            return;
        }

        if (Bayonet == null)
        {
            // Falls back to this component's own transform as the moving part.
            Bayonet = transform;
        }

        m_initialLocalPos = Bayonet.localPosition;
        m_initialLocalRot = Bayonet.localEulerAngles;

        // Caching default melee parameters
        m_fa.MP.IsMeleeWeapon = true;
        m_storedStabDamage = m_fa.MP.StabDamageBCP;
        m_storedHighDamage = m_fa.MP.HighDamageBCP;
        m_hasCachedDamage = true;

        // ApplyBayonetState calls Contains, Add and Remove on these lists, so they must exist
        // first.
        if (m_fa.MP.StabColliders == null)
        {
            m_fa.MP.StabColliders = new List<Collider>();
        }
        if (m_fa.MP.HighDamageColliders == null)
        {
            m_fa.MP.HighDamageColliders = new List<Collider>();
        }

        m_bayonetDeployed = StartsDeployed;
        // With StartsDeployed and the defaults, current and target are both 180, so FVRUpdate has
        // nothing to animate and the blade appears open at once.
        m_curVal = m_bayonetDeployed ? Value_Open : Value_Closed;
        m_tarVal = m_curVal;

        ApplyTransformValue(m_curVal);
        ApplyBayonetState(m_bayonetDeployed);
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);

        // Toggling is refused while the firearm is jointed to an object, which the log message
        // describes as being impaled in a target.
        if (m_fa != null && m_fa.MP.IsJointedToObject)
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[AdvanceToggleableBayonet] Cannot toggle bayonet while impaled in target!");
            }
            return;
        }

        if (hand != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }

        ToggleBayonet();
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // MoveTowards clamps at the target, so there is no overshoot. At MoveSpeed 720 and about
        // 90 frames per second, each step is about 8 degrees, so 0 to 180 takes roughly 23 frames.
        if (Mathf.Abs(m_tarVal - m_curVal) > 0.01f)
        {
            m_curVal = Mathf.MoveTowards(m_curVal, m_tarVal, Time.deltaTime * MoveSpeed);
            ApplyTransformValue(m_curVal);
        }
    }

    public void ToggleBayonet()
    {
        m_bayonetDeployed = !m_bayonetDeployed;
        // Toggling mid-motion only retargets; the blade reverses from wherever it currently is.
        m_tarVal = m_bayonetDeployed ? Value_Open : Value_Closed;

        ApplyBayonetState(m_bayonetDeployed);

        if (m_bayonetDeployed)
        {
            // A configured custom sound is preferred; otherwise the firearm's generic stock open
            // event plays.
            if (m_fa != null && AudEvent_Deploy != null)
            {
                m_fa.PlayAudioAsHandling(AudEvent_Deploy, transform.position);
            }
            else if (m_fa != null)
            {
                m_fa.PlayAudioEvent(FirearmAudioEventType.StockOpen, 1.0f);
            }

            if (EnableDebugLogging && m_fa != null)
            {
                // Reports the blade length that ApplyBayonetState has just written.
                Debug.Log($"[AdvanceToggleableBayonet] Bayonet Deployed. BladeLength set to: {m_fa.MP.BladeLength:F2}");
            }
        }
        else
        {
            if (m_fa != null && AudEvent_Stow != null)
            {
                m_fa.PlayAudioAsHandling(AudEvent_Stow, transform.position);
            }
            else if (m_fa != null)
            {
                // Stowing mirrors the deploy branch, falling back to the generic stock closed
                // event.
                m_fa.PlayAudioEvent(FirearmAudioEventType.StockClosed, 1.0f);
            }

            if (EnableDebugLogging)
            {
                Debug.Log("[AdvanceToggleableBayonet] Bayonet Stowed.");
            }
        }
    }

    /// <summary>
    /// Pushes the deployed or stowed configuration into the firearm's melee parameters and blade
    /// colliders; it is called from Awake and on every toggle.
    /// </summary>
    private void ApplyBayonetState(bool isDeployed)
    {
        if (m_fa == null) return;

        m_fa.MP.CanNewStab = isDeployed;

        // Set melee length to full extent when deployed, minimal length when stowed
        m_fa.MP.BladeLength = isDeployed ? BladeLength : 0.01f;

        // A hand point is filled in only when none is set, so an existing one is never replaced.
        if (m_fa.MP.HandPoint == null)
        {
            if (m_fa.StockPos != null)
            {
                m_fa.MP.HandPoint = m_fa.StockPos;
            }
            else
            {
                m_fa.MP.HandPoint = m_fa.transform;
            }
        }

        if (isDeployed)
        {
            // The deployed end point falls back from the tip marker to the bayonet transform. The
            // stab direction falls back from the override to the muzzle, then to the bayonet.
            if (BayonetTip != null)
            {
                m_fa.MP.EndPoint = BayonetTip;
            }
            else
            {
                m_fa.MP.EndPoint = Bayonet;
            }

            if (StabDirectionOverride != null)
            {
                m_fa.MP.StabDirection = StabDirectionOverride;
            }
            else if (m_fa.MuzzlePos != null)
            {
                m_fa.MP.StabDirection = m_fa.MuzzlePos;
            }
            else
            {
                m_fa.MP.StabDirection = Bayonet;
            }
        }
        else
        {
            // When stowed, the muzzle, or failing that the firearm root, serves as both end point
            // and direction.
            if (m_fa.MuzzlePos != null)
            {
                m_fa.MP.EndPoint = m_fa.MuzzlePos;
                m_fa.MP.StabDirection = m_fa.MuzzlePos;
            }
            else
            {
                m_fa.MP.EndPoint = m_fa.transform;
                m_fa.MP.StabDirection = m_fa.transform;
            }
        }

        // Defaults are written only over non-positive values, so any configured thresholds are
        // kept.
        if (m_fa.MP.StabVelocityRequirement <= 0f)
        {
            m_fa.MP.StabVelocityRequirement = 1f;
        }
        if (m_fa.MP.StabAngularThreshold <= 0f)
        {
            m_fa.MP.StabAngularThreshold = 25f;
        }

        // This runs after the blade length and the hand, end and direction points are assigned,
        // and before the damage vectors are written below.
        m_fa.MP.InitMeleeParams(m_fa);

        // Apply elevated damage when deployed, restore default when stowed
        if (OverridesMeleeDamage && m_hasCachedDamage)
        {
            // Stowing restores the Awake snapshot, so any damage change made elsewhere in between
            // is overwritten. With OverridesMeleeDamage false, damage is left untouched in both
            // states.
            if (isDeployed)
            {
                m_fa.MP.StabDamageBCP = DeployedStabDamage;
                m_fa.MP.HighDamageBCP = DeployedHighDamage;
            }
            else
            {
                m_fa.MP.StabDamageBCP = m_storedStabDamage;
                m_fa.MP.HighDamageBCP = m_storedHighDamage;
            }
        }

        if (BladeColliders != null)
        {
            // Deployed blades sit on the "Default" layer, and stowed blades on "NoCol".
            string targetLayerName = isDeployed ? "Default" : "NoCol";
            int layerIndex = LayerMask.NameToLayer(targetLayerName);

            for (int i = 0; i < BladeColliders.Length; i++)
            {
                Collider col = BladeColliders[i];
                if (col != null)
                {
                    col.gameObject.layer = layerIndex;

                    if (isDeployed)
                    {
                        // The Contains checks keep repeated deploys from adding duplicate entries.
                        if (!m_fa.MP.StabColliders.Contains(col))
                        {
                            m_fa.MP.StabColliders.Add(col);
                        }
                        if (!m_fa.MP.HighDamageColliders.Contains(col))
                        {
                            m_fa.MP.HighDamageColliders.Add(col);
                        }
                    }
                    else
                    {
                        // Remove does nothing for a collider that is not in the list, so stowing
                        // an already stowed blade is harmless.
                        m_fa.MP.StabColliders.Remove(col);
                        m_fa.MP.HighDamageColliders.Remove(col);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes val as an absolute value on one local axis, not as an offset. For example, Rotate on
    /// X with a starting rotation of (0, 90, 0) and val 180 gives (180, 90, 0).
    /// </summary>
    private void ApplyTransformValue(float val)
    {
        if (Bayonet == null) return;

        if (Mode == BayonetMotionMode.Rotate)
        {
            Vector3 euler = m_initialLocalRot;
            if (MotionAxis == BayonetAxis.X)
            {
                euler.x = val;
            }
            else if (MotionAxis == BayonetAxis.Y)
            {
                euler.y = val;
            }
            else
            {
                euler.z = val;
            }
            Bayonet.localEulerAngles = euler;
        }
        else
        {
            Vector3 pos = m_initialLocalPos;
            if (MotionAxis == BayonetAxis.X)
            {
                pos.x = val;
            }
            else if (MotionAxis == BayonetAxis.Y)
            {
                pos.y = val;
            }
            else
            {
                pos.z = val;
            }
            Bayonet.localPosition = pos;
        }
    }
}
