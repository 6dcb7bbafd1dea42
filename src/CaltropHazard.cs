/*
 * Adds a trigger sphere to a caltrop, then arms it ArmDelay seconds after spawning. The first
 * armed trigger contact with a living Sosig, or with the player body or head when AffectsPlayer is
 * set, deals piercing damage with optional hobble and bleeding for a Sosig, plays the step sound
 * and destroys the caltrop.
 */
using UnityEngine;
using FistVR;

public class CaltropHazard : MonoBehaviour
{
    [Tooltip("Minimum flight duration in seconds before the caltrop can damage targets.")]
    public float ArmDelay = 0.5f;

    [Tooltip("Radius of the foot detection trigger volume.")]
    public float TriggerRadius = 0.25f;

    [Tooltip("Kinetic piercing damage dealt upon contact.")]
    public float PiercingDamage = 30.0f;

    [Tooltip("Whether contact breaks the lower leg joints and forces the Sosig to limp.")]
    public bool CausesHobble = true;

    [Tooltip("Whether contact initiates a mustard bleeding spout.")]
    public bool CausesBleeding = true;

    [Tooltip("Amount of mustard bleeding inflicted.")]
    public float BleedAmount = 15.0f;

    [Tooltip("Whether the caltrop can also be triggered by and damage the player.")]
    public bool AffectsPlayer = false;

    [Tooltip("Audio event played when stepped on.")]
    public AudioEvent StepAudio;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    private Rigidbody m_rb;
    private float m_armTimer;
    private bool m_isArmed;
    private bool m_isTriggered;

    private void Awake()
    {
        m_rb = GetComponent<Rigidbody>();
        if (m_rb != null)
        {
            m_rb.isKinematic = false;
            m_rb.useGravity = true;
        }

        // The trigger radius is read once here, so changing TriggerRadius after Awake does not
        // resize it.
        SphereCollider sCollider = gameObject.AddComponent<SphereCollider>();
        sCollider.isTrigger = true;
        sCollider.radius = TriggerRadius;

        m_armTimer = 0.0f;
        m_isArmed = false;
        m_isTriggered = false;
    }

    private void Update()
    {
        if (!m_isArmed)
        {
            m_armTimer += Time.deltaTime;
            if (m_armTimer >= ArmDelay)
            {
                m_isArmed = true;
                if (EnableDebugLogging)
                {
                    Debug.Log("[CaltropHazard] Hazard armed on " + gameObject.name);
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // m_isTriggered stops a second contact in the same frame from dealing damage again,
        // because Destroy takes effect only at the end of the frame.
        if (!m_isArmed || m_isTriggered) return;

        SosigLink link = null;
        // The SosigLink is looked up first on the collider's attached rigidbody, then on the
        // collider itself.
        if (other.attachedRigidbody != null)
        {
            link = other.attachedRigidbody.gameObject.GetComponent<SosigLink>();
        }

        if (link == null)
        {
            link = other.GetComponent<SosigLink>();
        }

        // Dead Sosigs fall through to the player check, which matches only colliders under the
        // player body or head.
        if (link != null && link.S != null && link.S.BodyState != Sosig.SosigBodyState.Dead)
        {
            TriggerOnSosig(link);
        }
        else if (AffectsPlayer && GM.CurrentPlayerBody != null)
        {
            // Check if we collided with the player body
            bool isPlayerBody = other.transform.IsChildOf(GM.CurrentPlayerBody.transform);
            if (!isPlayerBody && GM.CurrentPlayerBody.Head != null)
            {
                isPlayerBody = other.transform.IsChildOf(GM.CurrentPlayerBody.Head);
            }

            if (isPlayerBody)
            {
                TriggerOnPlayer(other);
            }
        }
    }

    private void TriggerOnSosig(SosigLink link)
    {
        m_isTriggered = true;

        // Piercing and total kinetic both carry PiercingDamage, and the hit normal and direction
        // point straight up, as from a spike under the foot.
        Damage damage = new Damage();
        damage.Class = Damage.DamageClass.Environment;
        damage.Dam_Piercing = PiercingDamage;
        damage.Dam_TotalKinetic = PiercingDamage;
        damage.point = transform.position;
        damage.hitNormal = Vector3.up;
        damage.strikeDir = Vector3.up;
        damage.damageSize = 0.05f;

        link.S.ProcessDamage(damage, link);

        if (CausesHobble)
        {
            link.S.Hobble(false);
        }

        if (CausesBleeding)
        {
            link.S.AccurueBleedingHit(link, transform.position, Vector3.up, BleedAmount);
        }

        if (StepAudio != null)
        {
            SM.PlayGenericSound(StepAudio, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[CaltropHazard] Triggered on Sosig " + link.S.gameObject.name);
        }

        // Destroy after impact
        Destroy(gameObject);
    }

    private void TriggerOnPlayer(Collider playerCol)
    {
        m_isTriggered = true;

        Damage damage = new Damage();
        damage.Class = Damage.DamageClass.Environment;
        damage.Dam_Piercing = PiercingDamage;
        damage.Dam_TotalKinetic = PiercingDamage;
        damage.point = transform.position;
        damage.hitNormal = Vector3.up;
        damage.strikeDir = Vector3.up;
        damage.damageSize = 0.05f;

        // If neither the collider nor its rigidbody has an IFVRDamageable, no damage is dealt, but
        // the sound still plays and the caltrop is still destroyed.
        IFVRDamageable damageable = playerCol.GetComponent<IFVRDamageable>();
        if (damageable == null && playerCol.attachedRigidbody != null)
        {
            damageable = playerCol.attachedRigidbody.GetComponent<IFVRDamageable>();
        }

        if (damageable != null)
        {
            damageable.Damage(damage);
        }

        if (StepAudio != null)
        {
            SM.PlayGenericSound(StepAudio, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[CaltropHazard] Triggered on Player");
        }

        Destroy(gameObject);
    }
}
