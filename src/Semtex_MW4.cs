/*
 * Extends the pinned grenade into a sticky charge whose lever can be popped with one hand. A
 * button press while held flings the physical lever off; the fuse then starts through ReleaseLever
 * once the grenade is out of the hand and quickbelt, unless FuseOnlyAfterSticking holds, and in
 * any case when it first sticks. Shortly after the lever goes, a collision pins the grenade to
 * what it hit, FVRFixedUpdate holds it at the stored local pose, and its colliders ignore the
 * target's until a hand grabs it. While fused, FVRUpdate pulses the LED and particles and plays
 * either quickening beeps or one fixed track.
 */
using FistVR;
using UnityEngine;

public class Semtex_MW4 : PinnedGrenade
{
	[Header("Semtex Configuration")]
	[Tooltip("Enables adhesive sticking functionality.")]
	public bool isSticky = true;
	[Tooltip("Layers that the Semtex can stick to.")]
	public LayerMask stickyMask;
	[Tooltip("If true, the fuse only starts counting down after sticking to a surface. If false, it counts down as soon as the lever is popped.")]
	public bool FuseOnlyAfterSticking = false;

	[Header("Lever Launch Configuration")]
	[Tooltip("Upward velocity applied to the lever when it pops.")]
	public float LeverJumpForce = 3.5f;
	[Tooltip("Rotational spin speed applied to the popped lever.")]
	public float LeverSpinForce = 12f;

	[Header("Visual Feedback")]
	[Tooltip("Dedicated renderer for the warning LED mesh that pulses as the fuse burns.")]
	public Renderer LightRenderer;
	[Tooltip("Particle system that activates and pulses when the Semtex is armed.")]
	public ParticleSystem WarningParticles;
	[Tooltip("Color of the pulsing LED emission and particles.")]
	public Color EmissionColor = Color.red;
	[Tooltip("Maximum emission intensity multiplier at peak pulse.")]
	public float MaxEmissionIntensity = 3f;

	[Header("Audio Configuration")]
	[Tooltip("If true, plays a single pre-recorded full fuse track once upon arming instead of repeating procedural beeps.")]
	public bool UseFixedFuseAudio = false;
	[Tooltip("Single audio track played once upon arming that covers the entire fuse countdown.")]
	public AudioEvent AudEvent_FuseTrack;
	[Tooltip("Sound played on each individual warning beep when procedural audio is used.")]
	public AudioEvent AudEvent_Beep;
	[Tooltip("Beep interval in seconds at the start of the fuse when using procedural beeps.")]
	public float MaxBeepInterval = 0.8f;
	[Tooltip("Beep interval in seconds right before detonation when using procedural beeps.")]
	public float MinBeepInterval = 0.08f;
	[Tooltip("Sound played when the grenade successfully sticks to a surface or entity.")]
	public AudioEvent AudEvent_Stick;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	private bool m_canStick = false;
	private bool m_isStuck = false;
	private bool m_leverPopped = false;
	/// <summary>
	/// Counted down in FVRUpdate once the lever goes; until it reaches zero, m_canStick stays false
	/// and collisions are not stuck to.
	/// </summary>
	private float m_timeBeforeEnableStick = 0.05f;
	/// <summary>
	/// Unity reports this as null once the object is destroyed, which FVRFixedUpdate uses to
	/// detach.
	/// </summary>
	private Transform m_stuckTarget;
	private Vector3 m_stuckLocalPos;
	private Quaternion m_stuckLocalRot;
	private float m_beepTimer = 0f;
	private bool m_hasPlayedFuseTrack = false;
	private MaterialPropertyBlock m_mpb;
	private int m_emissionColorId;

	private Collider[] m_myColliders;
	/// <summary>
	/// Target colliders currently ignored, kept without duplicates so BeginInteraction can restore
	/// each one.
	/// </summary>
	private System.Collections.Generic.List<Collider> m_ignoredColliders = new System.Collections.Generic.List<Collider>();

	public override void Awake()
	{
		base.Awake();
		m_mpb = new MaterialPropertyBlock();
		m_emissionColorId = Shader.PropertyToID("_EmissionColor");
		m_myColliders = GetComponentsInChildren<Collider>(true);

		if (LightRenderer != null && LightRenderer.material != null)
		{
			// Reading material gives this renderer its own instance; the keyword enables emission
			// so the property block colour shows.
			LightRenderer.material.EnableKeyword("_EMISSION");
		}

		if (WarningParticles != null)
		{
			WarningParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		}

		// Initialize default stickyMask if empty
		if (stickyMask.value == 0)
		{
			// NameToLayer returns -1 for layers that do not exist; those are skipped, and if none
			// exist the mask stays 0.
			int defaultLayer = LayerMask.NameToLayer("Default");
			int envLayer = LayerMask.NameToLayer("Environment");
			int agentLayer = LayerMask.NameToLayer("AgentBody");
			int mask = 0;
			if (defaultLayer != -1) mask |= (1 << defaultLayer);
			if (envLayer != -1) mask |= (1 << envLayer);
			if (agentLayer != -1) mask |= (1 << agentLayer);
			if (mask != 0)
			{
				stickyMask.value = mask;
			}
		}
	}

	public override void UpdateInteraction(FVRViveHand hand)
	{
		base.UpdateInteraction(hand);
		bool buttonPressed = false;
		if (hand.IsInStreamlinedMode)
		{
			if (hand.Input.BYButtonDown)
			{
				buttonPressed = true;
			}
		}
		else
		{
			if (hand.Input.TouchpadDown)
			{
				buttonPressed = true;
			}
		}

		// Pops only once, and not if the base grenade already reports its lever released.
		if (buttonPressed && !m_leverPopped && !IsLeverReleased())
		{
			PopLeverOneHanded();
		}
	}

	private void PopLeverOneHanded()
	{
		m_leverPopped = true;
		if (EnableDebugLogging)
		{
			Debug.Log("[Semtex_MW4] Lever popped via button press.");
		}

		if (FakeHandle != null)
		{
			FakeHandle.SetActive(false);
		}

		if (RealHandle != null)
		{
			RealHandle.SetActive(true);
			// Unparenting lets the lever fly free before its joint is removed and it is given
			// velocity.
			RealHandle.transform.SetParent(null);

			if (LeverJoint != null)
			{
				UnityEngine.Object.Destroy(LeverJoint);
			}

			Rigidbody rb = RealHandle.GetComponent<Rigidbody>();
			if (rb != null)
			{
				rb.isKinematic = false;
				rb.useGravity = true;

				Vector3 jumpVelocity = transform.up * LeverJumpForce + transform.forward * (LeverJumpForce * 0.2f);
				rb.velocity = jumpVelocity;
				// Each spin axis gets its own random rate within plus or minus LeverSpinForce, 12
				// by default.
				rb.angularVelocity = new Vector3(
					UnityEngine.Random.Range(-LeverSpinForce, LeverSpinForce),
					UnityEngine.Random.Range(-LeverSpinForce, LeverSpinForce),
					UnityEngine.Random.Range(-LeverSpinForce, LeverSpinForce)
				);
			}
		}
		else
		{
			// Even if RealHandle is null, destroy the spring-loaded joint
			if (LeverJoint != null)
			{
				LeverJoint.transform.SetParent(null);
				UnityEngine.Object.Destroy(LeverJoint);
			}
		}

		if (AudEvent_SafetyLeverRelease != null)
		{
			SM.PlayGenericSound(AudEvent_SafetyLeverRelease, transform.position);
		}

		// While still held, or with FuseOnlyAfterSticking, the fuse waits: FVRUpdate starts it on
		// drop, or OnCollisionEnter on stick.
		if (!FuseOnlyAfterSticking && !IsHeld)
		{
			ReleaseLever();
		}
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		// Start fuse on drop if not held, not quick-belted, lever popped, and not fused
		if (!IsHeld && QuickbeltSlot == null && m_leverPopped && !FuseOnlyAfterSticking)
		{
			// The QuickbeltSlot test keeps a holstered grenade from starting; the IsFused check
			// keeps ReleaseLever from being called every frame.
			if (!IsFused())
			{
				ReleaseLever();
			}
		}

		// Enable sticking when lever is released
		if (m_leverPopped || IsLeverReleased())
		{
			// Sticking is enabled about 0.05 s after the lever pops or is released, and is never
			// turned off again.
			if (!m_canStick)
			{
				m_timeBeforeEnableStick -= Time.deltaTime;
				if (m_timeBeforeEnableStick <= 0f)
				{
					m_canStick = true;
				}
			}
		}

		if (IsFused())
		{
			if (WarningParticles != null && !WarningParticles.isPlaying)
			{
				WarningParticles.Play();
			}

			float startFuseTime = StartFuseTime();
			float fuseTime = FuseTime();
			// Progress is 1 minus FuseTime over StartFuseTime, clamped; e.g. 1 of 4 gives 0.75,
			// which squaring eases to 0.5625.
			float progress = Mathf.Clamp01(1f - (fuseTime / startFuseTime));

			float easeIn = progress * progress;
			float emissionMultiplier = 0f;

			if (UseFixedFuseAudio)
			{
				if (!m_hasPlayedFuseTrack)
				{
					m_hasPlayedFuseTrack = true;
					if (AudEvent_FuseTrack != null)
					{
						SM.PlayGenericSound(AudEvent_FuseTrack, transform.position);
					}
				}

				// Pulse frequency rises from 1.5 to 16 cycles per second with eased progress; the
				// sine is remapped to 0..1 and scaled by MaxEmissionIntensity.
				float pulseSpeed = Mathf.Lerp(1.5f, 16.0f, easeIn);
				float rawPulse = (Mathf.Sin(Time.time * pulseSpeed * Mathf.PI * 2f) + 1f) * 0.5f;
				emissionMultiplier = rawPulse * MaxEmissionIntensity;
			}
			else
			{
				// At eased progress 0.5 with defaults the interval is 0.8 + (0.08 - 0.8) * 0.5 =
				// 0.44 s.
				float beepInterval = Mathf.Lerp(MaxBeepInterval, MinBeepInterval, easeIn);
				m_beepTimer -= Time.deltaTime;
				if (m_beepTimer <= 0f)
				{
					m_beepTimer = beepInterval;
					if (AudEvent_Beep != null)
					{
						SM.PlayGenericSound(AudEvent_Beep, transform.position);
					}
				}

				// Just after a beep the fraction is 1 and the LED is dark; it brightens to full as
				// the next beep nears, and the clamp covers a timer left longer than a shrunken
				// interval.
				float timerFraction = Mathf.Clamp01(m_beepTimer / beepInterval);
				emissionMultiplier = (1f - timerFraction) * MaxEmissionIntensity;
			}

			Color finalEmission = EmissionColor * emissionMultiplier;

			if (LightRenderer != null)
			{
				LightRenderer.GetPropertyBlock(m_mpb);
				m_mpb.SetColor(m_emissionColorId, finalEmission);
				LightRenderer.SetPropertyBlock(m_mpb);
			}

			if (WarningParticles != null)
			{
				var emission = WarningParticles.emission;
				// Particle rate follows the LED, from 5 per second when dark to 40 at peak.
				emission.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(5f, 40f, emissionMultiplier / MaxEmissionIntensity));

				var main = WarningParticles.main;
				main.startColor = new ParticleSystem.MinMaxGradient(finalEmission);
			}
		}
	}

	public override void FVRFixedUpdate()
	{
		base.FVRFixedUpdate();

		if (m_isStuck)
		{
			// Re-applying the stored local pose every physics step keeps the grenade on a moving
			// target.
			if (m_stuckTarget != null)
			{
				// Re-anchor grenade to follow target
				transform.position = m_stuckTarget.TransformPoint(m_stuckLocalPos);
				transform.rotation = m_stuckTarget.rotation * m_stuckLocalRot;
			}
			else
			{
				// Target destroyed (e.g. Gibbed), detach grenade
				SetIsKinematicLocked(false);
				m_isStuck = false;
			}
		}
	}

	public override void OnCollisionEnter(Collision col)
	{
		base.OnCollisionEnter(col);

		// Sticks only when enabled, out of the hand, past the post-lever delay and not already
		// stuck.
		if (!isSticky || IsHeld || !m_canStick || m_isStuck)
		{
			return;
		}

		Sosig targetSosig = null;
		// The SosigLink is looked up on the collider, then on its rigidbody, then among its
		// parents.
		SosigLink link = col.collider.GetComponent<SosigLink>();
		if (link == null && col.collider.attachedRigidbody != null)
		{
			link = col.collider.attachedRigidbody.GetComponent<SosigLink>();
		}
		if (link == null)
		{
			link = col.collider.GetComponentInParent<SosigLink>();
		}

		if (link != null && link.S != null)
		{
			targetSosig = link.S;
		}

		bool isValidLayer = ((1 << col.gameObject.layer) & stickyMask) != 0;
		// Rejects only a rigidbody collider off the mask that is not part of a Sosig; e.g. a
		// static wall is stuck to even with stickyMask 0.
		if (!isValidLayer && targetSosig == null && col.collider.attachedRigidbody != null)
		{
			return;
		}

		if (col.contacts == null || col.contacts.Length == 0)
		{
			return;
		}

		m_isStuck = true;
		// Snaps to the first contact point and stores the pose relative to the hit object for
		// FVRFixedUpdate.
		m_stuckTarget = col.gameObject.transform;
		transform.position = col.contacts[0].point;
		m_stuckLocalPos = m_stuckTarget.InverseTransformPoint(transform.position);
		m_stuckLocalRot = Quaternion.Inverse(m_stuckTarget.rotation) * transform.rotation;

		if (RootRigidbody != null)
		{
			RootRigidbody.velocity = Vector3.zero;
			RootRigidbody.angularVelocity = Vector3.zero;
		}
		SetIsKinematicLocked(true);

		// Collision Exemptions: ignore collisions between own colliders and target colliders
		System.Collections.Generic.List<Collider> targetColliders = new System.Collections.Generic.List<Collider>();
		// For a Sosig, colliders on all its links are ignored, not just the one hit, so other
		// limbs do not push the grenade off.
		if (targetSosig != null && targetSosig.Links != null)
		{
			for (int i = 0; i < targetSosig.Links.Count; i++)
			{
				if (targetSosig.Links[i] != null)
				{
					Collider[] linkColliders = targetSosig.Links[i].GetComponentsInChildren<Collider>(true);
					for (int j = 0; j < linkColliders.Length; j++)
					{
						if (linkColliders[j] != null)
						{
							targetColliders.Add(linkColliders[j]);
						}
					}
				}
			}
		}
		else
		{
			Collider[] targetCols = col.gameObject.GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < targetCols.Length; i++)
			{
				if (targetCols[i] != null)
				{
					targetColliders.Add(targetCols[i]);
				}
			}
		}

		for (int i = 0; i < targetColliders.Count; i++)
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
				
				if (!m_ignoredColliders.Contains(targetColliders[i]))
				{
					m_ignoredColliders.Add(targetColliders[i]);
				}
			}
		}

		if (AudEvent_Stick != null)
		{
			SM.PlayGenericSound(AudEvent_Stick, transform.position);
		}

		// Sticking starts the fuse if nothing has yet, which is how FuseOnlyAfterSticking grenades
		// arm.
		if (!IsFused())
		{
			ReleaseLever();
		}

		if (EnableDebugLogging)
		{
			Debug.Log("[Semtex_MW4] Stuck to " + col.gameObject.name + " on layer " + LayerMask.LayerToName(col.gameObject.layer));
		}
	}

	public override void BeginInteraction(FVRViveHand hand)
	{
		base.BeginInteraction(hand);

		// If stuck to an enemy or object, detach it immediately on hand pickup
		if (m_isStuck)
		{
			// Clearing the stuck state stops FVRFixedUpdate from re-anchoring before physics is
			// re-enabled.
			m_isStuck = false;
			m_stuckTarget = null;
			SetIsKinematicLocked(false);
			if (RootRigidbody != null)
			{
				RootRigidbody.velocity = Vector3.zero;
				RootRigidbody.angularVelocity = Vector3.zero;
			}

			// Restore collisions with the previously stuck target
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
				Debug.Log("[Semtex_MW4] Unstuck by hand pickup.");
			}
		}
	}
}
