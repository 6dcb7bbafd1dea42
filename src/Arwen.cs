/*
 * Drives a revolving-cylinder firearm built on FVRFireArm. Each frame of interaction, the trigger
 * value animates the trigger, hammer, bolt and the current round's proxy. One pull past a
 * threshold fires or dry-fires, and releasing the trigger ejects a spent shell and indexes the
 * cylinder one slot on. Every FVRUpdate compares each chamber with cached flags to catch shells
 * loaded or removed by hand, then moves the active index and rotates the cylinder to match. All
 * indexing goes through m_curChamber and a coroutine that slerps the cylinder to the pose the
 * cylinder component reports for a slot.
 */
using UnityEngine;
using System.Collections.Generic;
using FistVR;

/// <summary>
/// A standalone, self-contained .cs Custom Firearm script.
///
/// Features:
/// - Trigger-driven rotating cylinder sync
/// - Freehand loaded-round detection
/// - Shell ejection & native firearm audio hooks
/// - Safety-switch fire/safe logic (left touchpad & streamlined)
/// - Procedural sliding bolt & striker articulation
/// - Front shell-feed articulation animation
/// - Full native FVR chamber array integration
/// </summary>
public class Arwen : FVRFireArm
{
    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;
    [Header("Arwen 37mm Config")]
    [Tooltip("Reference to the rotating cylinder script.")]
    public ArwenCylinder Cylinder;
    /// <summary>
    /// Index i here is the slot number used by m_curChamber and the cylinder pose, and null entries
    /// still take up an index in the rotation.
    /// </summary>
    [Tooltip("Array of the 5 chamber components on the cylinder.")]
    public FVRFireArmChamber[] Chambers;

    /// <summary>
    /// With the defaults, a pull to 0.95 fires, letting go below 0.35 ejects and advances, and
    /// dropping below 0.1 rearms the trigger and clicks.
    /// </summary>
    [Tooltip("Trigger float value at which the weapon fires (DAO pull depth).")]
    public float TriggerFiringThreshold = 0.95f;
    [Tooltip("Trigger float value below which a spent shell ejects on release.")]
    public float TriggerEjectThreshold = 0.35f;
    [Tooltip("Trigger float value below which the trigger is considered fully reset.")]
    public float TriggerResetThreshold = 0.1f;
    [Header("Trigger")]
    [Tooltip("Transform of the trigger mesh.")]
    public Transform Trigger;
    [Tooltip("Whether the trigger rotates when pulled.")]
    public bool TriggerUsesRotation = true;
    [Tooltip("Local axis around which the trigger rotates.")]
    public Vector3 TriggerRotationAxis = Vector3.right;
    [Tooltip("Trigger rotation angle at rest.")]
    public float TriggerMinAngle = 0f;
    [Tooltip("Trigger rotation angle at full pull.")]
    public float TriggerMaxAngle = 30f;
    [Tooltip("Whether the trigger translates linearly when pulled.")]
    public bool TriggerUsesTranslation = false;
    [Tooltip("Local axis along which the trigger translates.")]
    public Vector3 TriggerTranslationAxis = Vector3.back;
    [Tooltip("Trigger translation offset at rest.")]
    public float TriggerMinPosition = 0f;
    [Tooltip("Trigger translation offset at full pull.")]
    public float TriggerMaxPosition = 0.02f;

    [Header("Hammer")]
    [Tooltip("Transform of the hammer or striker mesh.")]
    public Transform Hammer;
    [Tooltip("Whether the hammer rotates as the trigger is pulled.")]
    public bool HammerUsesRotation = true;
    [Tooltip("Local axis around which the hammer rotates.")]
    public Vector3 HammerRotationAxis = Vector3.right;
    [Tooltip("Hammer rotation angle at rest.")]
    public float HammerMinAngle = 0f;
    [Tooltip("Hammer rotation angle at full cock before release.")]
    public float HammerMaxAngle = 45f;
    [Tooltip("Whether the hammer translates linearly as the trigger is pulled.")]
    public bool HammerUsesTranslation = false;
    [Tooltip("Local axis along which the hammer translates.")]
    public Vector3 HammerTranslationAxis = Vector3.back;
    [Tooltip("Hammer translation offset at rest.")]
    public float HammerMinPosition = 0f;
    [Tooltip("Hammer translation offset at full cock.")]
    public float HammerMaxPosition = 0.01f;

    [Header("Bolt")]
    [Tooltip("Transform of the bolt assembly that slides rearward as the trigger pulls.")]
    public Transform BoltTransform;
    [Tooltip("Forward resting position transform for the bolt.")]
    public Transform Point_Bolt_Forward;
    [Tooltip("Rearward position transform for the bolt at full trigger pull.")]
    public Transform Point_Bolt_Rear;

    [Header("Chamber Feed")]
    [Tooltip("Distance in meters the active round nudges forward into the barrel as the trigger pulls.")]
    public float ChamberFeedDistance = 0.005f;

    [Header("Ejection")]
    [Tooltip("Transform marking the shell ejection port position and orientation.")]
    public Transform EjectionPos;
    [Tooltip("Local-space ejection velocity relative to EjectionPos.")]
    public Vector3 EjectionVelocity = new Vector3(0.2f, 0.5f, 0f);
    [Tooltip("Local-space angular spin velocity relative to EjectionPos.")]
    public Vector3 EjectionSpin = new Vector3(0f, 200f, 0f);

    [Header("Cylinder")]
    [Tooltip("Duration in seconds for automated cylinder indexing rotation.")]
    public float CylinderRotateDuration = 0.2f;
    [Tooltip("Optional custom audio event played on shell ejection.")]
    public AudioEvent CustomEjectionAudio;

    [Header("Safety")]
    [Tooltip("Left-side safety selector switch transform.")]
    public Transform SafetySwitchLeft;
    [Tooltip("Right-side safety selector switch transform.")]
    public Transform SafetySwitchRight;
    [Tooltip("Local axis for safety switch animation.")]
    public Axis SafetyAxis;
    [Tooltip("Interpolation style for animating the safety switches.")]
    public InterpStyle SafetyInterpStyle = InterpStyle.Rotation;
    [Tooltip("Safety switch angle or position value in Fire mode.")]
    public float SafetyPosition_Fire = 0f;
    [Tooltip("Safety switch angle or position value in Safe mode.")]
    public float SafetyPosition_Safe = 45f;

    [Header("Audio")]
    [Tooltip("Native firearm audio event played when ejecting a shell if CustomEjectionAudio is empty.")]
    public FirearmAudioEventType EjectionAudioType = FirearmAudioEventType.MagazineEjectRound;
    [Tooltip("Native firearm audio event played when loading a round into a chamber.")]
    public FirearmAudioEventType LoadAudioType = FirearmAudioEventType.MagazineInsertRound;
    [Tooltip("Native firearm audio event played when toggling the safety.")]
    public FirearmAudioEventType SafetyAudioType = FirearmAudioEventType.Safety;

    // Runtime State
    private int m_curChamber = 0;
    private bool m_isSafetyOn = false;
    /// <summary>
    /// Per-slot snapshot from the last detection pass of whether the chamber held an unspent round;
    /// a false-to-true change counts as a new load.
    /// </summary>
    private bool[] m_prevChamberFull;
    /// <summary>
    /// Per-slot snapshot of whether any shell, spent or not, was present; a true-to-false change
    /// counts as a removal.
    /// </summary>
    private bool[] m_prevChamberPresent;
    /// <summary>
    /// Latch so one pull past the firing threshold fires only once; cleared only after the trigger
    /// drops below the reset threshold or the gun is released.
    /// </summary>
    private bool m_hasTriggerCycled = false;
    /// <summary>
    /// Pending work set at the shot and carried out on a later frame when the trigger comes back:
    /// eject and advance for a shot, advance only for a dry fire.
    /// </summary>
    private bool m_hasFired = false;
    private bool m_hasDryFired = false;
    /// <summary>
    /// Suppresses freehand detection while SetLoadedChambers rewrites chamber contents.
    /// </summary>
    private bool m_isRestoringState = false;
    /// <summary>
    /// True while the current chamber's proxy round has been pushed forward, so resets only touch
    /// the proxy when needed.
    /// </summary>
    private bool m_hasProxyFeedOffset = false;
    private Coroutine m_cylinderCoroutine;
    /// <summary>
    /// Latch for the streamlined BY button so a held button toggles the safety once.
    /// </summary>
    private bool m_hasSafetyToggled = false;

    public override void Awake()
    {
        base.Awake();

        // Registering native chambers
        if (Chambers != null)
        {
            for (int i = 0; i < Chambers.Length; i++)
            {
                if (Chambers[i] != null)
                {
                    // Registers the chambers in the base class's FChambers list; null entries are
                    // left out there but keep their index in Chambers.
                    this.FChambers.Add(Chambers[i]);
                }
            }
        }

        // Init chamber state caches for load detection
        int count = Chambers != null ? Chambers.Length : 0;
        // Caches match Chambers in length so indices line up, and they are seeded from current
        // contents so rounds present at spawn are not reported as new loads on the first update.
        m_prevChamberFull = new bool[count];
        m_prevChamberPresent = new bool[count];
        for (int i = 0; i < count; i++)
        {
            if (Chambers[i] == null)
            {
                continue;
            }

            m_prevChamberFull[i] = Chambers[i].IsFull && !Chambers[i].IsSpent;
            m_prevChamberPresent[i] = Chambers[i].IsFull;
        }

        // Every chamber is marked accessible; nothing in this class ever sets it back to false.
        SetAllChambersAccessible(true);
        // m_isSafetyOn starts false, so this puts both switches at the Fire pose.
        UpdateSafetyVisual();
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Freehand load detection: bidirectional Cylinder <-> Chamber shell sync
        if (!m_isRestoringState)
        {
            // Skipped during a restore so rounds written by SetLoadedChambers do not trigger load
            // sounds or cylinder rotation.
            DetectShellLoaded();
        }
    }

    private void DetectShellLoaded()
    {
        if (Chambers == null)
        {
            return;
        }

        for (int i = 0; i < Chambers.Length; i++)
        {
            FVRFireArmChamber chamber = Chambers[i];
            if (chamber == null)
            {
                continue;
            }

            // Loaded means an unspent round; present also includes a spent case. A spent shell
            // pulled out therefore counts as a removal but never as a load.
            bool nowLoaded = chamber.IsFull && !chamber.IsSpent;
            bool nowPresent = chamber.IsFull;

            // Only transitions act. For example, inserting a round gives a false-to-true change
            // once, and on later frames both values stay true, so nothing fires again.
            if (nowLoaded && !m_prevChamberFull[i])
            {
                OnShellLoaded(i);
            }

            if (!nowPresent && m_prevChamberPresent[i])
            {
                OnShellRemoved(i);
            }

            // The snapshot is updated after the callbacks, so each transition is handled exactly
            // once.
            m_prevChamberFull[i] = nowLoaded;
            m_prevChamberPresent[i] = nowPresent;
        }
    }

    private void OnShellLoaded(int chamberIndex)
    {
        if (Chambers == null || Chambers.Length == 0)
        {
            return;
        }

        // Loads into other slots only play the sound. A load into the active slot moves the index
        // back one slot, but only if the cylinder is not being held; with 5 chambers, 0 becomes 4,
        // the reverse of AdvanceChamberClockwise.
        if (chamberIndex == m_curChamber)
        {
            if (Cylinder == null || !Cylinder.IsHeld)
            {
                ResetCurrentChamberProxyOffset();
                // Adding Chambers.Length keeps the dividend non-negative, because C# % keeps the
                // sign: -1 % 5 is -1, while 4 % 5 is 4.
                int next = (m_curChamber - 1 + Chambers.Length) % Chambers.Length;
                m_curChamber = next;
                RotateToChamber(next);
            }
        }

        PlayAudioEvent(LoadAudioType, 1f);
        if (EnableDebugLogging) Debug.Log("[Arwen] Shell loaded into chamber " + chamberIndex);
    }

    private void OnShellRemoved(int chamberIndex)
    {
        if (Chambers == null || Chambers.Length == 0)
        {
            return;
        }

        // Only an emptied active slot matters. The index jumps to the next slot with an unspent
        // round, or stays put if there is none.
        if (chamberIndex == m_curChamber)
        {
            ResetCurrentChamberProxyOffset();
            int altChamber = FindNextLoadedChamberClockwise();
            if (altChamber != m_curChamber)
            {
                RotateToChamber(altChamber);
                m_curChamber = altChamber;
            }

            if (EnableDebugLogging) Debug.Log("[Arwen] Shell manually removed from chamber " + chamberIndex);
        }
    }

    private int FindNextLoadedChamberClockwise()
    {
        // Offsets start at 1 so the current slot is skipped. With 5 chambers and current slot 3,
        // this checks 4, 0, 1, 2 in that order.
        for (int offset = 1; offset < Chambers.Length; offset++)
        {
            int idx = (m_curChamber + offset) % Chambers.Length;
            if (Chambers[idx] != null && Chambers[idx].IsFull && !Chambers[idx].IsSpent)
            {
                return idx;
            }
        }
        // No other unspent round was found, so the caller sees the unchanged index and does not
        // rotate.
        return m_curChamber;
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (hand == null)
        {
            return;
        }

        // The trigger value is expected in 0..1; every visual uses it directly as a lerp factor.
        float trigVal = hand.Input.TriggerFloat;

        // Update mechanical physical animations
        UpdateTriggerVisual(trigVal);
        UpdateHammerVisual(trigVal);
        // Hammer, bolt and feed visuals read m_isSafetyOn and stay at rest when the safety is on;
        // the trigger mesh always follows the finger.
        UpdateBoltVisual(trigVal);
        UpdateChamberFeedVisual(trigVal);

        // Handle Lateral Safety focal toggle
        HandleSafetyInput(hand);

        // Handle trigger-release mechanical extraction & advancement
        if (m_hasFired && trigVal < TriggerEjectThreshold)
        {
            EjectCurrentChamber();
            AdvanceChamberClockwise();
            m_hasFired = false;
        }

        // A dry fire waits for the lower reset threshold before indexing, not the eject threshold.
        if (m_hasDryFired && trigVal < TriggerResetThreshold)
        {
            AdvanceChamberClockwise();
            m_hasDryFired = false;
        }

        // Trigger Firing threshold crossing
        if (!m_isSafetyOn)
        {
            if (trigVal >= TriggerFiringThreshold && !m_hasTriggerCycled)
            {
                FireOrDryFire();
                m_hasTriggerCycled = true;
            }
        }

        // Reset mechanical cycle states
        if (trigVal < TriggerResetThreshold && m_hasTriggerCycled)
        {
            PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1f); // Click sound on full release
            m_hasTriggerCycled = false;
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
        // Letting go of the gun counts as a full trigger release.
        ResetTriggerMechanicsOnRelease();
    }

    private void ResetTriggerMechanicsOnRelease()
    {
        // Snap components back instantly when the weapon is released.
        UpdateTriggerVisual(0f);
        UpdateHammerVisual(0f);
        UpdateBoltVisual(0f);
        ResetCurrentChamberProxyOffset();

        // If player releases hand before full TriggerEjectThreshold, eject spent round and advance instantly!
        if (m_hasFired)
        {
            EjectCurrentChamber();
            AdvanceChamberClockwise();
            m_hasFired = false;
        }

        if (m_hasDryFired)
        {
            AdvanceChamberClockwise();
            m_hasDryFired = false;
        }

        if (m_hasTriggerCycled)
        {
            PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1f); // Click sound on release
            m_hasTriggerCycled = false;
        }

        // Clears the BY latch so the next grab can toggle the safety on its first press.
        m_hasSafetyToggled = false;
    }

    private void FireOrDryFire()
    {
        if (Chambers == null || m_curChamber < 0 || m_curChamber >= Chambers.Length)
        {
            return;
        }

        FVRFireArmChamber chamber = Chambers[m_curChamber];
        if (chamber == null)
        {
            return;
        }

        // Only an unspent round fires. An empty or spent chamber falls through to the dry-fire
        // click.
        if (chamber.IsFull && !chamber.IsSpent)
        {
            // Fire!
            chamber.Fire();
            // Falls back to the gun's own transform when no muzzle point is set.
            Transform fireOrigin = MuzzlePos != null ? MuzzlePos : transform;
            Fire(chamber, fireOrigin, true, 1f, -1f);
            FireMuzzleSmoke();
            Recoil(IsTwoHandStabilized(), AltGrip != null, IsShoulderStabilized(), null, 1f);

            // Native gun shot sounds
            PlayAudioGunShot(chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

            // Support Unlimited Ammo mode
            if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
            {
                chamber.IsSpent = false;
                chamber.UpdateProxyDisplay();
            }

            m_hasFired = true;
            if (EnableDebugLogging) Debug.Log("[Arwen] Fired chamber " + m_curChamber);
        }
        else
        {
            // Dry fire / empty chamber click
            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
            // Only marks the cycle. The cylinder indexes once the trigger drops below the reset
            // threshold or the gun is released.
            m_hasDryFired = true;
            if (EnableDebugLogging) Debug.Log("[Arwen] Dry fired chamber " + m_curChamber);
        }
    }

    private void EjectCurrentChamber()
    {
        if (Chambers == null || m_curChamber < 0 || m_curChamber >= Chambers.Length)
        {
            return;
        }

        FVRFireArmChamber chamber = Chambers[m_curChamber];
        // Only a spent case is ejected; a live round or an empty slot is left alone.
        if (chamber == null || !chamber.IsFull || !chamber.IsSpent)
        {
            return;
        }

        // Returns the proxy to its seat before the round is thrown out from the chamber.
        ResetCurrentChamberProxyOffset();

        // Physical Ejection
        if (EjectionPos != null)
        {
            // Converts the port-local vectors to world space. With the default (0.2, 0.5, 0), the
            // shell leaves 0.2 along the port's right and 0.5 along its up axis.
            Vector3 worldVel = EjectionPos.TransformDirection(EjectionVelocity);
            Vector3 worldSpin = EjectionPos.TransformDirection(EjectionSpin);

            chamber.EjectRound(EjectionPos.position, worldVel, worldSpin, EjectionPos.position, EjectionPos.rotation, false);

            if (CustomEjectionAudio != null)
            {
                PlayAudioAsHandling(CustomEjectionAudio, EjectionPos.position);
            }
            else
            {
                PlayAudioEvent(EjectionAudioType, 1f);
            }
        }
        else
        {
            // Fallback eject
            Vector3 worldVel = transform.forward * 3f + Vector3.up * 1.5f;
            Vector3 worldSpin = Vector3.up * 200f;
            chamber.EjectRound(chamber.transform.position + chamber.transform.forward * 0.1f, worldVel, worldSpin, true);

            if (CustomEjectionAudio != null)
            {
                PlayAudioAsHandling(CustomEjectionAudio, chamber.transform.position);
            }
            else
            {
                PlayAudioEvent(EjectionAudioType, 1f);
            }
        }

        // Clear cached chamber state so we don't re-detect it as a loaded shell
        m_prevChamberFull[m_curChamber] = false;
        m_prevChamberPresent[m_curChamber] = false;

        if (EnableDebugLogging) Debug.Log("[Arwen] Ejected round from chamber " + m_curChamber);
    }

    private void AdvanceChamberClockwise()
    {
        if (Chambers == null || Chambers.Length == 0)
        {
            return;
        }

        // Must run while m_curChamber still names the old slot, since it resets that slot's proxy.
        ResetCurrentChamberProxyOffset();

        // Wraps to the first slot; with 5 chambers, 4 becomes 0.
        int next = (m_curChamber + 1) % Chambers.Length;
        RotateToChamber(next);
        m_curChamber = next;
    }

    private void RotateToChamber(int index)
    {
        // Stops any rotation in progress so two slerps never write the cylinder rotation at the
        // same time.
        if (m_cylinderCoroutine != null)
        {
            StopCoroutine(m_cylinderCoroutine);
        }
        m_cylinderCoroutine = StartCoroutine(RotateCylinderTo(index));
    }

    private System.Collections.IEnumerator RotateCylinderTo(int toIndex)
    {
        if (Cylinder != null)
        {
            // Starts from the cylinder's current rotation, so an interrupted turn continues
            // smoothly from wherever it stopped.
            Quaternion startRot = Cylinder.transform.localRotation;
            Quaternion targetRot = Cylinder.GetLocalRotationFromCylinder(toIndex);

            float elapsed = 0f;
            // The floor of 0.01 s prevents a division by zero when CylinderRotateDuration is zero
            // or negative.
            float duration = Mathf.Max(0.01f, CylinderRotateDuration);

            // elapsed is normalised progress, not seconds. At 0.2 s and a frame time of about
            // 0.011 s, it rises about 0.056 per frame and finishes in about 18 frames.
            while (elapsed < 1f)
            {
                elapsed += Time.deltaTime / duration;
                Cylinder.transform.localRotation = Quaternion.Slerp(startRot, targetRot, elapsed);
                yield return null;
            }

            // Writes the exact target pose once progress reaches 1.
            Cylinder.transform.localRotation = targetRot;
            m_cylinderCoroutine = null;
        }
    }

    /// <summary>
    /// Public hook that halts an automatic turn, for example before something else moves the
    /// cylinder directly.
    /// </summary>
    public void StopCylinderRotation()
    {
        if (m_cylinderCoroutine != null)
        {
            StopCoroutine(m_cylinderCoroutine);
            m_cylinderCoroutine = null;
        }
    }

    /// <summary>
    /// Sets the active slot to whichever chamber the cylinder reports as closest, after clearing
    /// the old slot's feed offset.
    /// </summary>
    public void SyncChamberFromCylinder()
    {
        if (Cylinder != null)
        {
            ResetCurrentChamberProxyOffset();
            m_curChamber = Cylinder.GetClosestChamberIndex();
            if (EnableDebugLogging) Debug.Log("[Arwen] Synced active chamber to " + m_curChamber);
        }
    }

    private void UpdateTriggerVisual(float t)
    {
        if (Trigger == null)
        {
            return;
        }

        if (TriggerUsesRotation)
        {
            // Angle is linear in the pull; with defaults, a trigger value of 0.5 gives 15 degrees
            // about TriggerRotationAxis.
            Trigger.localRotation = Quaternion.AngleAxis(Mathf.Lerp(TriggerMinAngle, TriggerMaxAngle, t), TriggerRotationAxis);
        }

        if (TriggerUsesTranslation)
        {
            // The axis is normalised, so the offset length equals the lerped value: with defaults,
            // 0.5 gives 0.01 along the back axis. This overwrites localPosition entirely.
            Trigger.localPosition = TriggerTranslationAxis.normalized * Mathf.Lerp(TriggerMinPosition, TriggerMaxPosition, t);
        }
    }

    private void UpdateHammerVisual(float t)
    {
        if (Hammer == null)
        {
            return;
        }

        // Hammer does not swing forward if the safety is engaged.
        float effT = m_isSafetyOn ? 0f : t;

        if (HammerUsesRotation)
        {
            Hammer.localRotation = Quaternion.AngleAxis(Mathf.Lerp(HammerMinAngle, HammerMaxAngle, effT), HammerRotationAxis);
        }

        if (HammerUsesTranslation)
        {
            Hammer.localPosition = HammerTranslationAxis.normalized * Mathf.Lerp(HammerMinPosition, HammerMaxPosition, effT);
        }
    }

    private void UpdateBoltVisual(float t)
    {
        if (BoltTransform == null || Point_Bolt_Forward == null || Point_Bolt_Rear == null)
        {
            return;
        }

        // Bolt does not retract rearward if the safety is engaged.
        float effT = m_isSafetyOn ? 0f : t;

        // The two points' local positions are used as they are, so they only line up when the
        // points share the bolt's parent.
        BoltTransform.localPosition = Vector3.Lerp(Point_Bolt_Forward.localPosition, Point_Bolt_Rear.localPosition, effT);
    }

    private void UpdateChamberFeedVisual(float t)
    {
        if (Chambers == null || m_curChamber < 0 || m_curChamber >= Chambers.Length)
        {
            return;
        }

        FVRFireArmChamber chamber = Chambers[m_curChamber];
        if (chamber == null || !chamber.IsFull || chamber.ProxyRound == null)
        {
            return;
        }

        // Shell does not feed forward if the safety is engaged.
        float effT = m_isSafetyOn ? 0f : t;

        // Values at or below 0.001 count as rest. With the default 0.005 feed distance, a pull of
        // 0.5 pushes the proxy 0.0025 forward.
        if (effT > 0.001f)
        {
            chamber.ProxyRound.localPosition = Vector3.Lerp(Vector3.zero, Vector3.forward * ChamberFeedDistance, effT);
            m_hasProxyFeedOffset = true;
        }
        else if (m_hasProxyFeedOffset)
        {
            // The flag makes the reset to zero happen once, instead of writing the proxy position
            // every frame at rest.
            chamber.ProxyRound.localPosition = Vector3.zero;
            m_hasProxyFeedOffset = false;
        }
    }

    private void ResetCurrentChamberProxyOffset()
    {
        // Nothing was moved, so nothing needs resetting.
        if (!m_hasProxyFeedOffset)
        {
            return;
        }

        if (Chambers != null && m_curChamber >= 0 && m_curChamber < Chambers.Length)
        {
            FVRFireArmChamber chamber = Chambers[m_curChamber];
            if (chamber != null && chamber.ProxyRound != null)
            {
                chamber.ProxyRound.localPosition = Vector3.zero;
            }
        }

        m_hasProxyFeedOffset = false;
    }

    private void HandleSafetyInput(FVRViveHand hand)
    {
        if (hand.IsInStreamlinedMode)
        {
            // Streamline mode: BY button toggles safety.
            if (hand.Input.BYButtonDown)
            {
                // Toggles once per press. The latch clears only on a frame where BYButtonDown is
                // false.
                if (!m_hasSafetyToggled)
                {
                    ToggleSafety();
                    m_hasSafetyToggled = true;
                }
            }
            else
            {
                m_hasSafetyToggled = false;
            }
        }
        else
        {
            if (hand.Input.TouchpadDown)
            {
                Vector2 padAxes = hand.Input.TouchpadAxes;
                // Taps near the pad centre, within 0.2, are ignored.
                if (padAxes.magnitude > 0.2f)
                {
                    // Checking if the tap is on the left of the touchpad (180 degrees = Left)
                    float angle = Vector2.Angle(padAxes, Vector2.left);
                    if (angle < 45f)
                    {
                        ToggleSafety();
                    }
                }
            }
        }
    }

    private void ToggleSafety()
    {
        // Flipping the flag also immediately freezes the hammer, bolt and feed visuals at rest on
        // the next interaction frame.
        m_isSafetyOn = !m_isSafetyOn;
        UpdateSafetyVisual();
        PlayAudioEvent(SafetyAudioType, 1f);
        if (EnableDebugLogging) Debug.Log("[Arwen] Safety toggled: " + (m_isSafetyOn ? "SAFE" : "FIRE"));
    }

    private void UpdateSafetyVisual()
    {
        // The Safe and Fire values are angles or offsets, depending on SafetyInterpStyle, applied
        // along SafetyAxis to both switches.
        float targetVal = m_isSafetyOn ? SafetyPosition_Safe : SafetyPosition_Fire;

        if (SafetySwitchLeft != null)
        {
            SetAnimatedComponent(SafetySwitchLeft, targetVal, SafetyInterpStyle, SafetyAxis);
        }
        if (SafetySwitchRight != null)
        {
            SetAnimatedComponent(SafetySwitchRight, targetVal, SafetyInterpStyle, SafetyAxis);
        }
    }

    private void SetAllChambersAccessible(bool accessible)
    {
        if (Chambers == null)
        {
            return;
        }

        for (int i = 0; i < Chambers.Length; i++)
        {
            if (Chambers[i] != null)
            {
                Chambers[i].IsAccessible = accessible;
            }
        }
    }

    // Save/restore loaded chambers
    public override List<FireArmRoundClass> GetChamberRoundList()
    {
        if (Chambers == null)
        {
            return null;
        }

        bool hasLoaded = false;
        List<FireArmRoundClass> rounds = new List<FireArmRoundClass>();
        for (int i = 0; i < Chambers.Length; i++)
        {
            if (Chambers[i] != null && Chambers[i].IsFull && !Chambers[i].IsSpent)
            {
                rounds.Add(Chambers[i].GetRound().RoundClass);
                hasLoaded = true;
            }
            else
            {
                // Empty, spent or null slots are stored as -1 cast to the enum, so the list keeps
                // one entry per chamber.
                rounds.Add((FireArmRoundClass)(-1));
            }
        }
        // Returns null when no chamber holds an unspent round, even though placeholders were
        // collected.
        return hasLoaded ? rounds : null;
    }

    public override void SetLoadedChambers(List<FireArmRoundClass> rounds)
    {
        if (rounds == null || Chambers == null)
        {
            return;
        }

        // Raised while chambers are filled so detection is suppressed for the restore.
        m_isRestoringState = true;
        for (int i = 0; i < rounds.Count && i < Chambers.Length; i++)
        {
            // Stops at the shorter of the list and the chamber array, and skips the -1
            // placeholders written by GetChamberRoundList.
            if (Chambers[i] != null && (int)rounds[i] >= 0)
            {
                Chambers[i].Autochamber(rounds[i]);
            }
        }

        // Re-seeds both caches from the restored contents, so the next detection pass sees no
        // change and does not rotate or play load sounds.
        for (int i = 0; i < Chambers.Length; i++)
        {
            if (Chambers[i] == null)
            {
                continue;
            }

            m_prevChamberFull[i] = Chambers[i].IsFull && !Chambers[i].IsSpent;
            m_prevChamberPresent[i] = Chambers[i].IsFull;
        }
        m_isRestoringState = false;
    }
}
