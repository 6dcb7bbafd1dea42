/*
 * Adds manual bolt-catch inputs and chamber-access control to a closed-bolt weapon. Awake resolves
 * the weapon, handle and bolt; if any is missing it logs an error and stays uninitialized, and
 * Update then does nothing. Each frame, Update runs the handle-hand catch, the firing-hand catch,
 * the chamber-access update and a lock-change logger, in that order. Both catches lock the bolt
 * only when it is at or past the lock position and not yet locked, play a custom or sear-catch
 * sound, and buzz the hand; only the handle-hand path forces the handle to let go.
 */
using UnityEngine;
using FistVR;

public class ClosedBoltHandleCatch : MonoBehaviour
{
	[Header("Component Connections")]
	[Tooltip("Reference to the ClosedBoltWeapon. Automatically found on self or parents if null.")]
	public ClosedBoltWeapon Weapon;
	[Tooltip("Reference to the ClosedBoltHandle. Automatically found on self or Weapon if null.")]
	public ClosedBoltHandle Handle;

	[Header("Audio")]
	[Tooltip("Optional custom sound played when engaging the bolt catch from the handle. Falls back to CatchOnSear if unassigned.")]
	public AudioEvent AudEvent_BoltCatch;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	[Header("Bolt Catch Inputs")]
	[Tooltip("Allows locking the bolt by pressing A/X (Streamlined) or Touchpad Down (Classic) on the hand holding the charging handle.")]
	public bool EnableHandleHandCatch = true;
	[Tooltip("Allows locking the bolt by holding Thumbstick Click (Streamlined) or Touchpad Right (Classic) on the firing hand while racking.")]
	public bool EnableFiringHandCatch = true;

	[Header("Manual Loading")]
	[Tooltip("Automatically toggles Chamber.IsAccessible when the bolt is open/locked back so single rounds can be loaded manually.")]
	public bool ManageChamberAccessibility = true;
	[Tooltip("If true, the chamber only becomes accessible when the bolt is at or behind the lock point. If false, opens whenever the bolt is not forward.")]
	public bool RequireBoltAtOrBehindLock = true;

	/// <summary>
	/// Set only when Awake finds the weapon, the handle and the bolt; Update stays idle while it is
	/// false.
	/// </summary>
	private bool m_hasInitialized = false;
	/// <summary>
	/// Last seen lock and access states, used only to log changes.
	/// </summary>
	private bool m_wasBoltLocked = false;
	private bool m_wasChamberAccessible = false;

	private void Awake()
	{
		if (Weapon == null)
		{
			Weapon = GetComponent<ClosedBoltWeapon>();
		}
		if (Weapon == null)
		{
			Weapon = GetComponentInParent<ClosedBoltWeapon>();
		}
		if (Handle == null)
		{
			Handle = GetComponent<ClosedBoltHandle>();
		}
		if (Handle == null && Weapon != null)
		{
			Handle = Weapon.Handle;
		}
		// The handle's own weapon reference is the last resort when neither this object nor its
		// parents have one.
		if (Weapon == null && Handle != null)
		{
			Weapon = Handle.Weapon;
		}

		if (Weapon == null || Handle == null || Weapon.Bolt == null)
		{
			Debug.LogError("[ClosedBoltHandleCatch] Missing required references (Weapon, Handle, or Bolt)!");
			return;
		}

		// Seeding these values keeps the first Update from logging a change that did not happen.
		m_wasBoltLocked = Weapon.Bolt.IsBoltLocked();
		if (Weapon.Chamber != null)
		{
			m_wasChamberAccessible = Weapon.Chamber.IsAccessible;
		}

		m_hasInitialized = true;
	}

	private void Update()
	{
		if (!m_hasInitialized || Weapon == null || Handle == null || Weapon.Bolt == null) return;

		ProcessHandleHandCatch();
		ProcessFiringHandCatch();
		UpdateChamberAccessibility();
		MonitorLockStateDebug();
	}

	private void ProcessHandleHandCatch()
	{
		if (!EnableHandleHandCatch || !Handle.IsHeld || Handle.m_hand == null) return;

		FVRViveHand hand = Handle.m_hand;
		bool isCatchInputPressed = false;

		if (hand.IsInStreamlinedMode)
		{
			if (hand.Input.AXButtonDown)
			{
				isCatchInputPressed = true;
			}
		}
		else
		{
			Vector2 tpAxes = hand.Input.TouchpadAxes;
			// A classic touchpad press counts only if it is more than 0.2 off center and within 45
			// degrees of straight down; for example, (0.1, -0.8) is about 7 degrees from down and
			// counts.
			if (hand.Input.TouchpadDown && tpAxes.magnitude > 0.2f && Vector2.Angle(tpAxes, Vector2.down) < 45f)
			{
				isCatchInputPressed = true;
			}
		}

		if (isCatchInputPressed)
		{
			// Register catch only if bolt is at or behind the lock point
			if (Weapon.Bolt.CurPos >= ClosedBolt.BoltPos.Locked)
			{
				if (!Weapon.Bolt.IsBoltLocked())
				{
					bool isAtLockPoint = Weapon.Bolt.CurPos == ClosedBolt.BoltPos.Locked;
					Weapon.Bolt.LockBolt();

					if (AudEvent_BoltCatch != null)
					{
						Weapon.PlayAudioAsHandling(AudEvent_BoltCatch, Handle.transform.position);
					}
					else if (isAtLockPoint)
					{
						Weapon.PlayAudioEvent(FirearmAudioEventType.CatchOnSear, 1f);
					}
					hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);

					// Break handle interaction so the bolt stays caught
					Handle.ForceBreakInteraction();

					if (EnableDebugLogging)
					{
						Debug.Log("[ClosedBoltHandleCatch] Bolt locked via handle hand button.");
					}
				}
			}
			else
			{
				if (EnableDebugLogging)
				{
					Debug.Log("[ClosedBoltHandleCatch] Catch ignored: bolt is not pulled back to lock point.");
				}
			}
		}
	}

	private void ProcessFiringHandCatch()
	{
		// This runs only while the weapon is in its primary grip, not while it is held by an
		// alternate grip.
		if (!EnableFiringHandCatch || !Weapon.IsHeld || Weapon.IsAltHeld || Weapon.m_hand == null) return;

		FVRViveHand hand = Weapon.m_hand;
		bool isCatchInputPressed = false;

		if (hand.IsInStreamlinedMode)
		{
			// Streamlined mode checks the held touchpad state rather than a fresh press, so
			// holding the input while racking locks the bolt as soon as it reaches the catch.
			if (hand.Input.TouchpadPressed)
			{
				isCatchInputPressed = true;
			}
		}
		else
		{
			Vector2 tpAxes = hand.Input.TouchpadAxes;
			// The classic check uses an inclusive 45-degree cone around right, unlike the handle
			// hand's exclusive cone around down.
			if (hand.Input.TouchpadPressed && tpAxes.magnitude > 0.2f && Vector2.Angle(tpAxes, Vector2.right) <= 45f)
			{
				isCatchInputPressed = true;
			}
		}

		// Unlike the handle-hand path, this path does not release the handle.
		if (isCatchInputPressed && Weapon.Bolt.CurPos >= ClosedBolt.BoltPos.Locked)
		{
			if (!Weapon.Bolt.IsBoltLocked())
			{
				bool isAtLockPoint = Weapon.Bolt.CurPos == ClosedBolt.BoltPos.Locked;
				Weapon.Bolt.LockBolt();

				if (AudEvent_BoltCatch != null)
				{
					Weapon.PlayAudioAsHandling(AudEvent_BoltCatch, Weapon.Bolt.transform.position);
				}
				else if (isAtLockPoint)
				{
					Weapon.PlayAudioEvent(FirearmAudioEventType.CatchOnSear, 1f);
				}
				hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);

				if (EnableDebugLogging)
				{
					Debug.Log("[ClosedBoltHandleCatch] Bolt locked via firing hand catch hold.");
				}
			}
		}
	}

	private void UpdateChamberAccessibility()
	{
		if (!ManageChamberAccessibility || Weapon.Chamber == null) return;

		bool shouldBeAccessible;
		if (RequireBoltAtOrBehindLock)
		{
			// Counting a locked bolt as accessible keeps the chamber open even if the locked
			// position compares below Locked.
			shouldBeAccessible = (Weapon.Bolt.CurPos >= ClosedBolt.BoltPos.Locked) || Weapon.Bolt.IsBoltLocked();
		}
		else
		{
			shouldBeAccessible = Weapon.Bolt.CurPos != ClosedBolt.BoltPos.Forward;
		}

		// Prevent loading if there's already an extracted round blocking the chamber space
		bool isChamberOccupied = Weapon.HasExtractedRound();
		// For example, a bolt locked back with an extracted round present gives false, so the
		// chamber stays closed until that round is gone.
		bool finalState = shouldBeAccessible && !isChamberOccupied;

		// Written every frame, so any other change to IsAccessible is replaced on the next Update
		// while management is on.
		Weapon.Chamber.IsAccessible = finalState;
		if (finalState != m_wasChamberAccessible)
		{
			m_wasChamberAccessible = finalState;
			if (EnableDebugLogging)
			{
				Debug.Log("[ClosedBoltHandleCatch] Chamber IsAccessible: " + finalState);
			}
		}
	}

	private void MonitorLockStateDebug()
	{
		bool isLocked = Weapon.Bolt.IsBoltLocked();
		// Logs only on a change, so a steady state produces no output.
		if (isLocked != m_wasBoltLocked)
		{
			m_wasBoltLocked = isLocked;
			if (EnableDebugLogging)
			{
				Debug.Log("[ClosedBoltHandleCatch] Bolt Lock State Changed: " + isLocked);
			}
		}
	}
}
