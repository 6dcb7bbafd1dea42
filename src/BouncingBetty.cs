/*
 * Turns a pinned grenade into a bounding mine: once every pin ring is detached and it is not held,
 * it sticks to a surface, either on a Default or Environment collision or, when almost at rest,
 * through a raycast from RaycastDir. Sticking starts an arm countdown in FVRUpdate. After ArmDelay
 * seconds each frame checks a sphere of ProxRange for LM_Prox colliders. The first hit launches
 * BounceAndExplode, which throws the mine upward and, after ExplosionDelay, spawns the
 * SpawnOnSplode prefabs and destroys the object. The inherited lever fuse and impact fuse are held
 * off in Awake and FVRFixedUpdate.
 */
using UnityEngine;
using System.Collections;
using FistVR;

public class BouncingBetty : PinnedGrenade
{
    [Header("Parts")]
    public GameObject BottomPartToDisable;
    public AudioEvent LaunchSound;
    public AudioEvent ArmSound;

    [Header("Stick Settings")]
    [Tooltip("Point Z to direction to check. If an layer object is within 0.05m from the raycastdir, it will lock.")]
    public Transform RaycastDir;
    public LayerMask StickLayer;
    public LayerMask LM_Prox;

    [Header("Betty Settings")]
    public float BounceHeight = 2.0f;
    public float ExplosionDelay = 0.5f;
    public float ArmDelay = 0.4f;

    [Header("Proximity Settings")]
    public float ProxRange = 3.0f;
    [Tooltip("If velocity is below this, it will allow it to lock.")]
    public float MinStickVelocity = 0.1f;

    /// <summary>
    /// isSet and isArmed are set together when the arm countdown ends, and the proximity check
    /// requires both.
    /// </summary>
    private bool isArmed = false;
    private bool isSet = false;
    private bool hasBounced = false;
    private bool beginCountdown = false;
    private float timer = 0;
    private bool timerReached = false;
    private bool hasExploded = false;
    /// <summary>
    /// Recomputed each frame, but only while m_rings has entries; with no rings it keeps its last
    /// value, initially false.
    /// </summary>
    private bool isPinPulled = false;
    private bool isStuck = false;
    /// <summary>
    /// Set only by the raycast lock in FVRFixedUpdate, so grabbing the mine can release a kinematic
    /// body that lock made.
    /// </summary>
    private bool isLocked = false;

    private Vector3 stuckNormal;
    private Transform stuckToSurface;

    /// <summary>
    /// Marks the lever as released and leaves the inherited fuse unlit with float.MaxValue times,
    /// then hides both handles and removes the lever joint, so the mine depends on its pins alone.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        m_isLeverReleased = true;
        m_isFused = false;
        m_fuseTime = float.MaxValue;
        m_startFuseTime = float.MaxValue;
        FuseOnSpawn = false;
        if (FakeHandle != null) FakeHandle.SetActive(false);
        if (RealHandle != null) RealHandle.SetActive(false);
        if (LeverJoint != null) Destroy(LeverJoint);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Counts as pulled only if every ring reports HasPinDetached; a single attached pin resets
        // it to false for this frame.
        if (m_rings.Count > 0)
        {
            isPinPulled = true;
            foreach (PinnedGrenadeRing ring in m_rings)
            {
                if (!ring.HasPinDetached()) isPinPulled = false;
            }
        }

        // Once stuck, arming starts on the next frame; beginCountdown and isArmed stop it from
        // restarting while counting or after arming.
        if (isStuck && !beginCountdown && !isArmed)
        {
            BeginArming();
        }

        // timerReached keeps this block from running again, so the countdown fires at most once.
        if (beginCountdown && !timerReached)
        {
            timer += Time.deltaTime;
            if (timer >= ArmDelay)
            {
                isSet = true;
                beginCountdown = false;
                timerReached = true;
                isArmed = true;
            }
        }

        // hasBounced is set before the coroutine starts, so later frames that still find colliders
        // cannot launch a second bounce.
        if (isSet && isArmed && !hasBounced && !hasExploded)
        {
            Collider[] colliders = Physics.OverlapSphere(transform.position, ProxRange, LM_Prox);
            if (colliders.Length > 0)
            {
                hasBounced = true;
                StartCoroutine(BounceAndExplode());
            }
        }
    }

    public override void OnCollisionEnter(Collision collision)
    {
        // A mine with pins in, already stuck, or held in hand ignores collisions.
        if (!isPinPulled || isStuck || IsHeld) return;

        // Check for valid stick layer (default or environment)
        if (((1 << collision.gameObject.layer) & (LayerMask.GetMask("Default") | LayerMask.GetMask("Environment"))) != 0)
        {
            // Snaps the mine to the first contact point and freezes its body, so it stays where it
            // struck.
            ContactPoint contact = collision.contacts[0];
            transform.position = contact.point;
            stuckNormal = contact.normal;
            stuckToSurface = collision.transform;

            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            isStuck = true;
            if (BottomPartToDisable != null) BottomPartToDisable.SetActive(false);
        }
    }

    private void BeginArming()
    {
        beginCountdown = true;
        timer = 0f;
        if (ArmSound != null) SM.PlayCoreSound(FVRPooledAudioType.Generic, ArmSound, transform.position);
    }

    private IEnumerator BounceAndExplode()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody>();

        // A kinematic body from sticking would ignore the launch velocity, so it is released
        // first.
        rb.isKinematic = false;
        
        // Bounce upwards cleanly: v = sqrt(2 * g * BounceHeight)
        float jumpSpeed = Mathf.Sqrt(2f * 9.81f * BounceHeight);
        rb.velocity = Vector3.zero;
        rb.AddForce(Vector3.up * jumpSpeed, ForceMode.VelocityChange);

        if (LaunchSound != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.Generic, LaunchSound, transform.position);
        }

        yield return new WaitForSeconds(ExplosionDelay);

        TriggerExplosion();
    }

    private void TriggerExplosion()
    {
        // hasExploded allows only one explosion per mine.
        if (hasExploded) return;
        hasExploded = true;

        for (int i = 0; i < SpawnOnSplode.Count; i++)
        {
            // Each spawned prefab takes this mine's IFF on whichever of the three explosion
            // components it carries.
            GameObject explosion = Instantiate(SpawnOnSplode[i], transform.position, Quaternion.identity);
            
            Explosion expComp = explosion.GetComponent<Explosion>();
            if (expComp != null) expComp.IFF = IFF;

            ExplosionSound expSound = explosion.GetComponent<ExplosionSound>();
            if (expSound != null) expSound.IFF = IFF;

            GrenadeExplosion grenadeExp = explosion.GetComponent<GrenadeExplosion>();
            if (grenadeExp != null) grenadeExp.IFF = IFF;
        }

        if (SmokeEmitter != null)
        {
            SmokeEmitter.Engaged = true;
        }

        // Removing the mine ends its updates, so its proximity checks and timers stop too.
        Destroy(gameObject);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, ProxRange);
    }

    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();

        // Reset on every physics step so the inherited impact fuse stays off.
        m_isImpactFuseActive = false;
        m_impactFuseBurnDown = float.MaxValue;

        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb != null)
        {
            // Secondary script lock enforcement: If the pin is pulled and we haven't locked yet, maintain safety locks
            if (!isStuck && isPinPulled && !IsHeld)
            {
                // The raycast lock runs only when the mine is almost at rest, with speed at or
                // below MinStickVelocity, and it reaches surfaces on StickLayer up to 2 m along
                // RaycastDir.forward.
                if (rb.velocity.magnitude <= MinStickVelocity)
                {
                    // Only lock via RaycastDir if it is assigned and points at a valid surface
                    if (RaycastDir != null)
                    {
                        if (Physics.Raycast(RaycastDir.position, RaycastDir.forward, out RaycastHit hit, 2.0f, StickLayer))
                        {
                            isStuck = true;
                            isLocked = true; // Mark our script lock active!
                            rb.isKinematic = true;
                            rb.velocity = Vector3.zero;
                            rb.angularVelocity = Vector3.zero;

                            transform.position = hit.point;
                            stuckNormal = hit.normal;
                            stuckToSurface = hit.transform;
                            if (BottomPartToDisable != null) BottomPartToDisable.SetActive(false);
                        }
                    }
                }
            }
        }

        // Absolute failsafe: If the bomb is locked and the player grabs it, immediately unlock physics so they can pick it up
        if (isLocked && IsHeld)
        {
            isLocked = false;
            if (rb != null) rb.isKinematic = false;
        }
    }
}
