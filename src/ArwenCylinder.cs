/*
 * Lets the player spin a revolver-style cylinder by hand. While held, the hand's vertical
 * velocity, measured in the parent Arwen's local space, becomes a clamped angular speed that turns
 * this transform about its local Z. On release, the last speed keeps the cylinder coasting with
 * damping in FVRUpdate until it drops under a threshold. It then slerps to the nearest chamber
 * detent and asks the Arwen to sync its chamber. Whenever the nearest chamber index changes during
 * a spin, a click sound plays, and while held the hand buzzes.
 */
using UnityEngine;
using FistVR;

public class ArwenCylinder : FVRInteractiveObject
{
	[Header("Arwen Cylinder Config")]
	[Tooltip("Reference to the parent Arwen weapon controller.")]
	public Arwen Arwen;
	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;
	[Tooltip("Total number of chambers in the cylinder.")]
	public int NumChambers = 5;

	[Header("Spin Physics")]
	[Tooltip("Degrees per second multiplier applied from vertical hand movement.")]
	public float SpinSensitivity = 720f;
	[Tooltip("Maximum cylinder spin rate in degrees per second.")]
	public float MaxSpinSpeed = 1440f;
	[Tooltip("Damping factor slowing the cylinder down when released.")]
	public float SpinDamping = 2.5f;
	[Tooltip("Spin speed threshold in degrees per second below which the cylinder snaps to the nearest chamber.")]
	public float SnapStopThreshold = 25f;
	[Tooltip("Interpolation speed when snapping to the closest chamber detent.")]
	public float SnapSpeed = 20f;

	[Tooltip("Audio event type played when a chamber clicks past the index during manual spin.")]
	public FirearmAudioEventType SpinClickAudioType = (FirearmAudioEventType)42;

	/// <summary>
	/// Current spin rate in degrees per second, written while held and at release, then decayed
	/// while coasting.
	/// </summary>
	private float m_fakeAngularVel = 0f;
	/// <summary>
	/// True from release until the cylinder lands on a detent; FVRUpdate moves the cylinder only
	/// while this is set.
	/// </summary>
	private bool m_needsSnap = false;
	/// <summary>
	/// Chamber index that last produced a click, compared by CheckChamberClickFeedback to detect a
	/// crossing.
	/// </summary>
	private int m_lastClickChamber = -1;

	public override void Awake()
	{
		base.Awake();
		// Seeding with the current chamber keeps the first spin frame from clicking spuriously.
		m_lastClickChamber = GetClosestChamberIndex();
	}

	public override bool IsInteractable()
	{
		return true;
	}

	public override void BeginInteraction(FVRViveHand hand)
	{
		base.BeginInteraction(hand);
		// Grabbing cancels any coasting or pending snap.
		m_needsSnap = false;
		m_fakeAngularVel = 0f;
		// Resyncing the click chamber here keeps a click from firing on the first held frame.
		m_lastClickChamber = GetClosestChamberIndex();

		if (this.Arwen != null)
		{
			this.Arwen.StopCylinderRotation();
		}
	}

	public override void UpdateInteraction(FVRViveHand hand)
	{
		base.UpdateInteraction(hand);

		if (this.Arwen == null || hand == null) return;

		// Calculate vertical speed by transforming hand linear velocity into parent local space
		float localVerticalVelocity = -this.Arwen.transform.InverseTransformDirection(hand.Input.VelLinearWorld).y;

		// Apply sensitivity and clamp angular velocity
		float targetAngularVel = Mathf.Clamp(localVerticalVelocity * SpinSensitivity, -MaxSpinSpeed, MaxSpinSpeed);

		// Directly update transform Z euler angle
		float deltaDegrees = targetAngularVel * Time.deltaTime;
		// X and Y are overwritten with zero, so the cylinder only ever turns about local Z; for
		// example, a hand moving down at 0.5 m/s gives 0.5 × 720 = 360 deg/s, which is 4 degrees
		// per frame at 90 fps.
		this.transform.localEulerAngles = new Vector3(0f, 0f, this.transform.localEulerAngles.z + deltaDegrees);
		m_fakeAngularVel = targetAngularVel;

		CheckChamberClickFeedback();
	}

	public override void EndInteraction(FVRViveHand hand)
	{
		if (this.Arwen != null && hand != null)
		{
			float localVerticalVelocity = -this.Arwen.transform.InverseTransformDirection(hand.Input.VelLinearWorld).y;
			// Sampling the hand at release turns a flick into a throw speed, clamped the same way
			// as while held.
			m_fakeAngularVel = Mathf.Clamp(localVerticalVelocity * SpinSensitivity, -MaxSpinSpeed, MaxSpinSpeed);
		}
		else
		{
			m_fakeAngularVel = 0f;
		}

		m_needsSnap = true;
		base.EndInteraction(hand);
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		if (!IsHeld && m_needsSnap)
		{
			if (Mathf.Abs(m_fakeAngularVel) > SnapStopThreshold)
			{
				// Continue spinning with damping
				float deltaDegrees = m_fakeAngularVel * Time.deltaTime;
				this.transform.localEulerAngles = new Vector3(0f, 0f, this.transform.localEulerAngles.z + deltaDegrees);
				// Each frame removes a fraction dt × damping of the speed; at 90 fps with damping
				// 2.5, 1440 deg/s becomes about 1400.
				m_fakeAngularVel = Mathf.Lerp(m_fakeAngularVel, 0f, Time.deltaTime * SpinDamping);

				CheckChamberClickFeedback();
			}
			else
			{
				// Spin slowed below threshold: lerp to closest chamber detent
				m_fakeAngularVel = 0f;
				int closestChamber = GetClosestChamberIndex();
				Quaternion targetRot = GetLocalRotationFromCylinder(closestChamber);

				this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, targetRot, Time.deltaTime * SnapSpeed);

				// Within a quarter degree the rotation is set exactly, so the slerp does not creep
				// toward the target forever.
				if (Quaternion.Angle(this.transform.localRotation, targetRot) < 0.25f)
				{
					this.transform.localRotation = targetRot;
					m_needsSnap = false;

					if (this.Arwen != null)
					{
						// The chamber sync happens only once the exact detent rotation is in
						// place.
						this.Arwen.SyncChamberFromCylinder();
					}

					if (EnableDebugLogging)
					{
						Debug.Log("[ArwenCylinder] Snapped to chamber " + closestChamber);
					}
				}
			}
		}
	}

	private void CheckChamberClickFeedback()
	{
		int currentClosest = GetClosestChamberIndex();
		if (currentClosest != m_lastClickChamber)
		{
			m_lastClickChamber = currentClosest;

			if (this.Arwen != null)
			{
				this.Arwen.PlayAudioEvent(SpinClickAudioType, 1f);
			}

			if (IsHeld && m_hand != null && m_hand.Buzzer != null)
			{
				m_hand.Buzz(m_hand.Buzzer.Buzz_OnHoverInteractive);
			}
		}
	}

	public int GetClosestChamberIndex()
	{
		if (NumChambers <= 0) return 0;

		// The angle is negated so rising chamber indices follow negative Z, matching
		// GetLocalRotationFromCylinder.
		float rotZ = -this.transform.localEulerAngles.z;
		
		// Offset by half a chamber step so each detent sits in the middle of its range.
		rotZ += (360f / NumChambers) * 0.5f;

		rotZ = Mathf.Repeat(rotZ, 360f);
		float stepSize = 360f / NumChambers;
		// With 5 chambers the step is 72; at z = 288 this gives -288 + 36 = -252, which wraps to
		// 108, and ceil(1.5) - 1 = 1. When the wrapped value is exactly 0, the -1 result is
		// clamped to 0.
		int nearestIndex = Mathf.CeilToInt(rotZ / stepSize) - 1;
		return Mathf.Clamp(nearestIndex, 0, NumChambers - 1);
	}

	public Quaternion GetLocalRotationFromCylinder(int chamberIndex)
	{
		if (NumChambers <= 0) return Quaternion.identity;
		// Chamber i sits at -i × step wrapped into 0 to 360; for example, index 2 of 5 gives 216
		// degrees.
		float angle = Mathf.Repeat(-chamberIndex * (360f / NumChambers), 360f);
		return Quaternion.Euler(0f, 0f, angle);
	}
}
