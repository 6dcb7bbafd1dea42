/*
 * A pinned grenade that can stack with others. Other grenades dock onto its bottom, and modules
 * can be unscrewed one at a time. The stack count drives where the boosters, dock trigger and
 * coupler sit, along with the object's size, its throw speed and the strength of its explosion.
 * OnBottomTriggerEntered absorbs an incoming grenade and adds boosters through AddBoosterModule.
 * DetachLowestModule removes one booster and hands back a new grenade, which ForceCleanSingleStack
 * resets to a single module. After any count change, UpdatePositionsAndCoupler and
 * UpdateStackParameters must both run. Near the end of the fuse, the payload spawns scaled by the
 * count, and the count survives saving through the generic ints.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class NammoScalableGrenade : PinnedGrenade
{
    /// <summary>
    /// Static, so one detach on any grenade blocks docking on every grenade for the lockout window.
    /// It starts at -10 so docking works from the start when the lockout is under 10 seconds.
    /// </summary>
    private static float s_lastDetachTime = -10f;

    [Header("Modular Stack Setup")]
    [Tooltip("Prefab containing the booster cylinder body and its physical collider.")]
    public GameObject BoosterPrefab;
    
    [Tooltip("The full Nammo Grenade prefab spawned into the hand when detaching a module.")]
    public GameObject GrenadePrefab;

    [Tooltip("Height in meters of one booster module segment.")]
    public float ModuleHeight = 0.07f;
    
    [Tooltip("Maximum number of booster modules allowed in a single stack.")]
    public int MaxStack = 30;
    
    [Tooltip("Trigger collider located at the bottom collar of the grenade.")]
    public Collider BottomTrigger;
    
    [Tooltip("Trigger collider located at the top collar around the fuze.")]
    public Collider TopTrigger;
    
    [Tooltip("Interactive handle located at the bottom of the stack used to detach modules.")]
    public NammoBottomCoupler BottomCoupler;
    
    [Tooltip("Lockout time in seconds after detaching before any docking can occur.")]
    public float DetachLockoutDuration = 1.5f;

    [Header("Throw Inertia Scaling")]
    [Tooltip("Base throw velocity multiplier for a single grenade.")]
    public float BaseThrowMultiplier = 1.0f;
    
    [Tooltip("Percentage by which throw velocity is dampened per attached module.")]
    public float ThrowDampenPerModule = 0.12f;

    [Header("Explosion Scaling")]
    [Tooltip("List of explosion and particle prefabs spawned upon detonation.")]
    public List<GameObject> ExplosionPrefabs = new List<GameObject>();
    
    [Tooltip("Scale multiplier added to particle effect transforms per attached booster module (e.g. 0.2 = +20% size per booster).")]
    public float ParticleScalePerModule = 0.2f;

    [Header("Audio Events")]
    [Tooltip("Sound played when a module is threaded/screwed onto the bottom.")]
    public AudioEvent AudEvent_Attach;
    
    [Tooltip("Sound played when a module is unthreaded/detached from the bottom.")]
    public AudioEvent AudEvent_Detach;

    /// <summary>
    /// Counts the grenade itself as one, so the number of boosters is m_stackCount - 1 whenever the
    /// two stay in step.
    /// </summary>
    private int m_stackCount = 1;
    private List<GameObject> m_boosterInstances = new List<GameObject>();
    /// <summary>
    /// Both base positions are stored before any offset is applied, so later offsets are measured
    /// from the single-grenade layout and do not add up.
    /// </summary>
    private Vector3 m_initialBottomTriggerLocalPos;
    private Vector3 m_initialBottomCouplerLocalPos;
    private bool m_hasCustomExploded = false;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// Gets the current stack count.
    /// </summary>
    public int StackCount => m_stackCount;

    public override void Awake()
    {
        base.Awake();

        if (BottomTrigger != null)
        {
            m_initialBottomTriggerLocalPos = BottomTrigger.transform.localPosition;
        }

        if (BottomCoupler != null)
        {
            m_initialBottomCouplerLocalPos = BottomCoupler.transform.localPosition;
            // With only one module there is nothing to detach, so the coupler starts hidden.
            BottomCoupler.gameObject.SetActive(false);
        }

        // Move prefabs from SpawnOnSplode to ExplosionPrefabs so detonation goes through the stack-aware logic
        if (SpawnOnSplode != null && SpawnOnSplode.Count > 0)
        {
            for (int i = 0; i < SpawnOnSplode.Count; i++)
            {
                if (SpawnOnSplode[i] != null && !ExplosionPrefabs.Contains(SpawnOnSplode[i]))
                {
                    ExplosionPrefabs.Add(SpawnOnSplode[i]);
                }
            }
            // Emptying the vanilla list leaves DetonateScaledPayload as the only spawner of
            // explosion prefabs.
            SpawnOnSplode.Clear(); // Clear this so vanilla logic doesn't spawn duplicates
        }

        // Initialize grenade parameters based on current stack count
        UpdateStackParameters();
    }

    public override void FVRUpdate()
    {
        // Spawn the stack-aware payload just before the fuse runs out
        if (IsFused() && (FuseTime() - Time.deltaTime) <= 0.05f && !m_hasCustomExploded)
        {
            m_hasCustomExploded = true;
            DetonateScaledPayload();
        }

        base.FVRUpdate();
    }

    public override GameObject DuplicateFromSpawnLock(FVRViveHand hand)
    {
        GameObject duplicate = base.DuplicateFromSpawnLock(hand);
        NammoScalableGrenade script = duplicate.GetComponent<NammoScalableGrenade>();
        if (script != null && m_stackCount > 1)
        {
            // The copy is grown by one booster per extra module: a stack of 3 calls
            // AddBoosterModule twice.
            int extraBoosters = m_stackCount - 1;
            for (int i = 0; i < extraBoosters; i++)
            {
                script.AddBoosterModule(null);
            }
        }
        return duplicate;
    }

    /// <summary>
    /// Cleans all physical and visual modifications from a mirrored standalone grenade, 
    /// collapsing it back down to a pure 1-module stack and resetting trigger layouts.
    /// </summary>
    public void ForceCleanSingleStack()
    {
        // Clears the list without destroying anything: the clones are found by name below, because
        // this list can be empty on a newly spawned copy.
        m_stackCount = 1;
        m_boosterInstances.Clear();

        // Destroy any child booster clones
        if (BoosterPrefab != null)
        {
            string boosterName = BoosterPrefab.name;
            // Loops backward so that destroying children does not shift the indices still to be
            // visited.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child != null)
                {
                    if (child == BottomTrigger.transform || child == TopTrigger.transform || 
                       (BottomCoupler != null && child == BottomCoupler.transform))
                    {
                        continue;
                    }

                    // Instantiated clones take the prefab name plus a suffix, so a prefix match
                    // catches every booster child.
                    if (child.name.StartsWith(boosterName))
                    {
                        // Destroy only takes effect at the end of the frame, so deactivating first
                        // removes the booster from view and from physics right away.
                        child.gameObject.SetActive(false);
                        GameObject.Destroy(child.gameObject);
                    }
                }
            }
        }

        // Rebuilt after every change to the child colliders, so the list stays in step with the
        // remaining colliders.
        m_colliders = GetComponentsInChildren<Collider>(true);

        // Reset rigidbody velocity
        if (RootRigidbody != null)
        {
            RootRigidbody.velocity = Vector3.zero;
            RootRigidbody.angularVelocity = Vector3.zero;
        }

        // Reset local positions
        if (BottomTrigger != null)
        {
            BottomTrigger.transform.localPosition = m_initialBottomTriggerLocalPos;
        }

        if (BottomCoupler != null)
        {
            BottomCoupler.transform.localPosition = m_initialBottomCouplerLocalPos;
            BottomCoupler.gameObject.SetActive(false);
        }

        UpdateStackParameters();

        if (EnableDebugLogging)
        {
            Debug.Log("[NammoScalableGrenade] ForceCleanSingleStack executed. Cleaned to 1 module.");
        }
    }

    // ==========================================
    // LOGIC METHODS
    // ==========================================

    /// <summary>
    /// Triggered when an incoming grenade's top collar enters this grenade's bottom trigger collar.
    /// </summary>
    public void OnBottomTriggerEntered(Collider other)
    {
        // Refused once the payload has gone off or the stack is full.
        if (other == null || m_hasCustomExploded || m_stackCount >= MaxStack)
        {
            return;
        }

        // Block immediate re-attachment during detach lockout window
        if (Time.time - s_lastDetachTime < DetachLockoutDuration)
        {
            return;
        }

        NammoScalableGrenade incomingGrenade = other.GetComponentInParent<NammoScalableGrenade>();
        if (incomingGrenade == null || incomingGrenade == this)
        {
            return;
        }

        // Verify the collider is the incoming grenade's top trigger
        if (other != incomingGrenade.TopTrigger)
        {
            return;
        }

        // Block if the incoming grenade is already fused or pin-split
        if (incomingGrenade.IsFused() || incomingGrenade.IsLeverReleased())
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[NammoScalableGrenade] Refused docking: incoming grenade is already armed.");
            }
            return;
        }

        // If the incoming grenade is held by a hand, force release it first
        FVRViveHand heldHand = null;
        // The hand lets go before the object is destroyed. The hand is kept so the new boosters
        // ignore its colliders.
        if (incomingGrenade.IsHeld && incomingGrenade.m_hand != null)
        {
            heldHand = incomingGrenade.m_hand;
            heldHand.ForceSetInteractable(null);
            incomingGrenade.EndInteraction(heldHand);
        }

        // Remove the incoming grenade, keeping its stack count
        int extraBoosters = incomingGrenade.StackCount;
        incomingGrenade.gameObject.SetActive(false);
        GameObject.Destroy(incomingGrenade.gameObject);

        // Add the booster modules matching the old stack count
        for (int i = 0; i < extraBoosters; i++)
        {
            // Modules over MaxStack are dropped: at 29 of 30, an incoming 3 adds only one, and the
            // other two are lost with the destroyed grenade.
            if (m_stackCount < MaxStack)
            {
                AddBoosterModule(heldHand);
            }
        }

        // Play docking sound
        if (AudEvent_Attach != null)
        {
            Vector3 audPos = BottomTrigger != null ? BottomTrigger.transform.position : transform.position;
            SM.PlayGenericSound(AudEvent_Attach, audPos);
        }

        if (EnableDebugLogging)
        {
            Debug.Log($"[NammoScalableGrenade] Docked incoming grenade. Total stack count: {m_stackCount}");
        }
    }

    /// <summary>
    /// Instantiates a booster cylinder below the grenade, increments stack count, and updates metrics.
    /// </summary>
    private void AddBoosterModule(FVRViveHand insertingHand)
    {
        // Incremented first so the offset below uses the new count: the first booster (count 2)
        // sits at -1 × 0.07 = -0.07 m.
        m_stackCount++;

        // Instantiate booster
        if (BoosterPrefab != null)
        {
            GameObject booster = Instantiate(BoosterPrefab, transform.position, transform.rotation);
            
            Rigidbody boosterRb = booster.GetComponent<Rigidbody>();
            if (boosterRb != null)
            {
                // Removed at once so the booster moves as a plain child of this grenade's body and
                // is not simulated on its own.
                DestroyImmediate(boosterRb);
            }

            booster.transform.SetParent(transform);

            // Align local offset depending on stack gravity direction (standard gravity pulls down -Y)
            float offsetY = (m_stackCount - 1) * ModuleHeight;
            booster.transform.localPosition = new Vector3(0, -offsetY, 0);
            booster.transform.localRotation = Quaternion.identity;

            // Disable native collisions with hands
            Collider[] boosterCols = booster.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < boosterCols.Length; i++)
            {
                if (boosterCols[i] != null)
                {
                    // Collisions are switched off against both the hand holding this grenade and
                    // the hand that pushed the new module in, so the new collider does not shove
                    // either hand away.
                    if (IsHeld && m_hand != null)
                    {
                        if (m_hand.Collider_Fingers != null)
                            Physics.IgnoreCollision(boosterCols[i], m_hand.Collider_Fingers, true);
                        if (m_hand.Collider_Palm != null)
                            Physics.IgnoreCollision(boosterCols[i], m_hand.Collider_Palm, true);
                    }
                    if (insertingHand != null)
                    {
                        if (insertingHand.Collider_Fingers != null)
                            Physics.IgnoreCollision(boosterCols[i], insertingHand.Collider_Fingers, true);
                        if (insertingHand.Collider_Palm != null)
                            Physics.IgnoreCollision(boosterCols[i], insertingHand.Collider_Palm, true);
                    }
                }
            }

            m_boosterInstances.Add(booster);
        }

        // Update physical collider references
        m_colliders = GetComponentsInChildren<Collider>(true);

        // Reset rigidbody velocity to prevent explosive yeets from newly added mass
        if (RootRigidbody != null)
        {
            // Zeroed so that the sudden change in colliders does not turn into a launch.
            RootRigidbody.velocity = Vector3.zero;
            RootRigidbody.angularVelocity = Vector3.zero;
        }

        UpdatePositionsAndCoupler();
        UpdateStackParameters();
    }

    /// <summary>
    /// Detaches the lowest booster module in the 3D world and spawns a standalone grenade matching that module size.
    /// </summary>
    public void DetachLowestModule(FVRViveHand hand)
    {
        // A single grenade has no module to remove.
        if (m_stackCount <= 1)
        {
            return;
        }

        // Record detach time to block immediate docking
        s_lastDetachTime = Time.time;

        m_stackCount--;

        // Remove physical booster
        int boosterIndex = m_boosterInstances.Count - 1;
        if (boosterIndex >= 0)
        {
            if (m_boosterInstances[boosterIndex] != null)
            {
                m_boosterInstances[boosterIndex].SetActive(false);
                GameObject.Destroy(m_boosterInstances[boosterIndex]);
            }
            m_boosterInstances.RemoveAt(boosterIndex);
        }

        m_colliders = GetComponentsInChildren<Collider>(true);

        if (RootRigidbody != null)
        {
            RootRigidbody.velocity = Vector3.zero;
            RootRigidbody.angularVelocity = Vector3.zero;
        }

        UpdatePositionsAndCoupler();
        UpdateStackParameters();

        // Play detach sound
        if (AudEvent_Detach != null)
        {
            Vector3 audPos = BottomCoupler != null ? BottomCoupler.transform.position : transform.position;
            SM.PlayGenericSound(AudEvent_Detach, audPos);
        }

        // Spawn standalone grenade
        GameObject targetGrenadePrefab = null;
        // The spawned grenade comes from this object's wrapper when it has one, with GrenadePrefab
        // as the fallback.
        if (ObjectWrapper != null)
        {
            targetGrenadePrefab = ObjectWrapper.GetGameObject();
        }
        if (targetGrenadePrefab == null)
        {
            targetGrenadePrefab = GrenadePrefab;
        }

        if (targetGrenadePrefab != null && hand != null)
        {
            Vector3 spawnPos = hand.Input.Pos;
            // Placed 0.15 m beyond the hand, on the line from the grenade's center to the hand.
            // When the hand is at the center the direction comes out near zero, so straight down
            // along -up is used instead.
            Vector3 spawnDir = (spawnPos - transform.position).normalized;
            if (spawnDir.sqrMagnitude < 0.01f)
            {
                spawnDir = -transform.up;
            }
            
            Vector3 finalSpawnPos = spawnPos + (spawnDir * 0.15f);
            Quaternion spawnRot = hand.Input.Rot;

            GameObject newGrenadeObj = Instantiate(targetGrenadePrefab, finalSpawnPos, spawnRot);
            
            NammoScalableGrenade newScript = newGrenadeObj.GetComponent<NammoScalableGrenade>();
            if (newScript != null)
            {
                // The new grenade is reset to one module, so one module leaves and one grenade
                // appears, and the total is kept.
                newScript.ForceCleanSingleStack();
            }

            FVRPhysicalObject newObj = newGrenadeObj.GetComponent<FVRPhysicalObject>();
            if (newObj != null)
            {
                // Put straight into the detaching hand so the player is left holding the removed
                // grenade.
                hand.ForceSetInteractable(newObj);
                newObj.BeginInteraction(hand);
            }
        }

        if (EnableDebugLogging)
        {
            Debug.Log($"[NammoScalableGrenade] Detached module. Remaining stack on main: {m_stackCount}");
        }
    }

    /// <summary>
    /// Updates the dock trigger collider's local Y coordinates to match the bottom.
    /// </summary>
    private void UpdatePositionsAndCoupler()
    {
        // Stack 3 moves the dock trigger and coupler 2 × 0.07 = 0.14 m below their starting
        // positions, matching the lowest booster.
        float offsetY = (m_stackCount - 1) * ModuleHeight;

        // Update dock trigger local Y
        if (BottomTrigger != null)
        {
            BottomTrigger.transform.localPosition = m_initialBottomTriggerLocalPos + new Vector3(0, -offsetY, 0);
        }

        // Bottom coupler is active only when stacked (more than 1 grenade)
        if (BottomCoupler != null)
        {
            BottomCoupler.transform.localPosition = m_initialBottomCouplerLocalPos + new Vector3(0, -offsetY, 0);
            BottomCoupler.gameObject.SetActive(m_stackCount > 1);
        }
    }

    /// <summary>
    /// Updates physical weight classification and dynamic throw velocity scaling.
    /// </summary>
    private void UpdateStackParameters()
    {
        // Weight scaling: Single = Small, 2 to 3 = Medium, 4 or more = Large
        if (m_stackCount >= 4)
        {
            Size = FVRPhysicalObjectSize.Large;
        }
        else if (m_stackCount >= 2)
        {
            Size = FVRPhysicalObjectSize.Medium;
        }
        else
        {
            Size = FVRPhysicalObjectSize.Small;
        }

        // Throw inertia scaling: extra grenades increase mass, so dampen initial throw velocity
        ThrowVelMultiplier = BaseThrowMultiplier / (1f + (ThrowDampenPerModule * (m_stackCount - 1)));
    }

    private void DetonateScaledPayload()
    {
        if (ExplosionPrefabs == null || ExplosionPrefabs.Count == 0)
        {
            Debug.LogError("[NammoScalableGrenade] No explosion prefabs assigned in ExplosionPrefabs or SpawnOnSplode!");
            return;
        }

        // Damage and force grow with the count, while reach grows with its square root: stack 4
        // gives ×4 damage, ×2 radius, and particles at 1 + 0.2 × 3 = 1.6.
        float linearScaleDistance = Mathf.Sqrt(m_stackCount);
        float visualParticleScale = 1.0f + (ParticleScalePerModule * (m_stackCount - 1));

        for (int i = 0; i < ExplosionPrefabs.Count; i++)
        {
            if (ExplosionPrefabs[i] != null)
            {
                GameObject explosionInstance = Instantiate(ExplosionPrefabs[i], transform.position, Quaternion.identity);

                // Apply visual particle scaling so fire, firework, or smoke geometry grows bigger per stack size
                if (m_stackCount > 1)
                {
                    explosionInstance.transform.localScale *= visualParticleScale;
                }

                GrenadeExplosion expComp = explosionInstance.GetComponent<GrenadeExplosion>();
                if (expComp != null)
                {
                    // Each spawned explosion part takes the grenade's IFF.
                    expComp.IFF = IFF;
                    expComp.MaxDam *= m_stackCount;
                    expComp.ExplosiveForce *= m_stackCount;
                    expComp.ExplosionRadius *= linearScaleDistance;
                    expComp.ForceRadius *= linearScaleDistance;
                    expComp.MaxStun *= linearScaleDistance;
                    expComp.MaxBlind *= linearScaleDistance;
                }

                Explosion basicExpComp = explosionInstance.GetComponent<Explosion>();
                if (basicExpComp != null)
                {
                    basicExpComp.IFF = IFF;
                }

                ExplosionSound snd = explosionInstance.GetComponent<ExplosionSound>();
                if (snd != null)
                {
                    snd.IFF = IFF;
                }
            }
        }

        if (EnableDebugLogging)
        {
            Debug.Log($"[NammoScalableGrenade] Detonated scaled payload! Stack count: {m_stackCount}, Visual scale: {visualParticleScale:F2}");
        }
    }

    public override List<int> GetGenericInts()
    {
        List<int> ints = base.GetGenericInts();
        if (ints == null) ints = new List<int>();

        // Appended last so that SetGenericInts can read it from the end, after whatever the base
        // class stored.
        ints.Add(m_stackCount);
        return ints;
    }

    public override void SetGenericInts(List<int> ints)
    {
        base.SetGenericInts(ints);
        if (ints != null && ints.Count > 0)
        {
            int targetStack = ints[ints.Count - 1];
            if (targetStack > 1)
            {
                // Only the missing boosters are added: saved 4 on a fresh grenade adds 3. A saved
                // count at or below the current one adds nothing.
                int extraBoosters = targetStack - m_stackCount;
                for (int i = 0; i < extraBoosters; i++)
                {
                    AddBoosterModule(null);
                }
            }
        }
    }
}
