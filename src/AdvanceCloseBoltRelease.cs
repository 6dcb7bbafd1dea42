/*
 * Releases the locked bolt of a closed-bolt weapon in two ways. The first is a poke from any hand
 * other than the one holding the weapon, optionally gated by hand speed and by how closely the
 * hand moves along a chosen axis of a reference transform. The second is grabbing this object and
 * pressing a release input. Both paths end in ReleaseBoltAction, which checks the lock again,
 * releases the bolt and buzzes the hand. A cooldown, set after each accepted poke and counted down
 * in FVRUpdate, blocks repeat pokes, and Awake fills in a missing weapon from the parents and a
 * missing reference transform with this object.
 */
using UnityEngine;
using FistVR;

public class AdvanceCloseBoltRelease : FVRInteractiveObject
{
	/// <summary>
	/// Selects which signed local axis of SlapNormalTransform GetInwardNormal returns as the
	/// direction a slap must travel.
	/// </summary>
	public enum SlapDirectionAxis
	{
		Forward,
		NegativeForward,
		Right,
		NegativeRight,
		Up,
		NegativeUp
	}

	[Header("Firearm References")]
	[Tooltip("Parent closed bolt weapon component.")]
	public ClosedBoltWeapon Weapon;
	[Tooltip("Transform used as reference for directional slap normal calculation.")]
	public Transform SlapNormalTransform;
	[Tooltip("Require hand movement to align with a specific surface normal vector.")]
	public bool CheckSlapDirection;

	/// <summary>
	/// Seconds left before another poke can release the bolt; zero means ready.
	/// </summary>
	private float m_slapCooldownTimer = 0f;

	[Header("Slap Detection Config")]
	[Tooltip("Enable velocity and optional angle thresholds for physical controller slaps.")]
	public bool EnableSlapDetection = true;
	[Tooltip("Minimum hand velocity required to register as a slap.")]
	public float MinSlapSpeed = 0.5f;
	[Tooltip("Axis direction representing the inward slap normal.")]
	public SlapDirectionAxis SlapAxis = SlapDirectionAxis.NegativeForward;
	[Tooltip("Minimum dot product alignment required if directional check is enabled.")]
	public float SlapAngleThreshold = 0.2f;
	[Tooltip("Cooldown period after a slap to prevent double-triggering.")]
	public float SlapCooldownDuration = 0.2f;

	[Header("Grab And Click Config")]
	[Tooltip("Allow grabbing the button directly and pressing a button to release the bolt.")]
	public bool EnableGrabAndClick = true;

	public override void Awake()
	{
		base.Awake();

		if (Weapon == null)
		{
			Weapon = GetComponentInParent<ClosedBoltWeapon>();
		}

		if (SlapNormalTransform == null)
		{
			SlapNormalTransform = transform;
		}
	}

	/// <summary>
	/// Clearing the timer means the first poke after re-enabling is not blocked by leftover
	/// cooldown.
	/// </summary>
	private void OnDisable()
	{
		m_slapCooldownTimer = 0f;
	}

	public override void Poke(FVRViveHand hand)
	{
		if (hand == null) return;

		// Only process while the bolt is locked
		if (Weapon != null && Weapon.Bolt != null && Weapon.Bolt.IsBoltLocked())
		{
			// Do not process if the weapon is in this hand
			if (Weapon.m_hand != null && hand == Weapon.m_hand) return;

			// Cooldown check
			if (m_slapCooldownTimer > 0f) return;

			// With slap detection off, any poke from another hand outside the cooldown releases a
			// locked bolt, however slow or misaligned.
			if (EnableSlapDetection)
			{
				Vector3 handLinearVel = hand.Input.VelLinearWorld;

				// Velocity threshold check
				if (handLinearVel.magnitude < MinSlapSpeed) return;

				// Directional alignment check
				if (CheckSlapDirection && SlapNormalTransform != null)
				{
					Vector3 inwardNormal = GetInwardNormal();
					// Normalizing removes speed from this test; a hand moving straight along the
					// inward axis scores 1, while one moving sideways scores 0 and fails the
					// default 0.2 threshold.
					float directionAlignment = Vector3.Dot(handLinearVel.normalized, inwardNormal);

					if (directionAlignment < SlapAngleThreshold) return;
				}
			}

			ReleaseBoltAction(hand);
			// The cooldown starts only after an accepted poke, so rejected slow or misaligned
			// pokes do not delay the next attempt.
			m_slapCooldownTimer = SlapCooldownDuration;
		}
	}

	public override void UpdateInteraction(FVRViveHand hand)
	{
		base.UpdateInteraction(hand);

		// While the bolt is not locked, holding this object does nothing beyond the base
		// interaction.
		if (!EnableGrabAndClick || Weapon == null || Weapon.Bolt == null || !Weapon.Bolt.IsBoltLocked()) return;

		if (hand == null) return;

		// Input check while held
		if (IsReleaseInputPressed(hand))
		{
			ReleaseBoltAction(hand);
			// Ending the interaction after the release makes one press act once; the hand must
			// grab again to act again.
			EndInteraction(hand);
		}
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		if (m_slapCooldownTimer > 0f)
		{
			m_slapCooldownTimer -= Time.deltaTime;
			// Clamping at zero keeps Poke's greater-than-zero test reading exactly ready once time
			// runs out.
			if (m_slapCooldownTimer < 0f)
			{
				m_slapCooldownTimer = 0f;
			}
		}
	}

	private bool IsReleaseInputPressed(FVRViveHand hand)
	{
		if (hand == null) return false;

		// Streamlined hands accept A/X, B/Y or trigger; classic hands accept a touchpad press
		// anywhere or the trigger.
		if (hand.IsInStreamlinedMode)
		{
			return hand.Input.AXButtonDown || hand.Input.BYButtonDown || hand.Input.TriggerDown;
		}
		else
		{
			return hand.Input.TouchpadDown || hand.Input.TriggerDown;
		}
	}

	private void ReleaseBoltAction(FVRViveHand hand)
	{
		// The lock is checked again here so a bolt that is already released is neither released
		// again nor buzzed.
		if (Weapon != null && Weapon.Bolt != null && Weapon.Bolt.IsBoltLocked())
		{
			Weapon.Bolt.ReleaseBolt();

			if (hand != null && hand.Buzzer != null)
			{
				hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
			}
		}
	}

	private Vector3 GetInwardNormal()
	{
		if (SlapNormalTransform == null) return Vector3.forward;

		switch (SlapAxis)
		{
			case SlapDirectionAxis.Forward: return SlapNormalTransform.forward;
			case SlapDirectionAxis.NegativeForward: return -SlapNormalTransform.forward;
			case SlapDirectionAxis.Right: return SlapNormalTransform.right;
			case SlapDirectionAxis.NegativeRight: return -SlapNormalTransform.right;
			case SlapDirectionAxis.Up: return SlapNormalTransform.up;
			case SlapDirectionAxis.NegativeUp: return -SlapNormalTransform.up;
			// The default matches NegativeForward, the field's own default.
			default: return -SlapNormalTransform.forward;
		}
	}
}
