/*
 * Models a placeable mine that, unless RequiresFuse is off, needs a matching fuse before it can
 * plant, arm and explode. A held fuse entering the mine's trigger is parented into FuseSocket and
 * marks the mine fused. Letting go of the mine by hand plants it with a short downward raycast,
 * while a loose mine can plant on a suitable impact. Letting go of a fused mine, or planting it,
 * starts an arming timer in FVRUpdate. Once the mine is armed and planted, periodic sphere checks
 * for nearby rigidbodies call Detonate, which enough damage can also trigger, and picking a
 * planted mine up again disarms it.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

public class Landmine : FVRPhysicalObject, IFVRDamageable
{
	[Header("Fuse Socket")]
	public Transform FuseSocket;
	public Collider FuseSocketTrigger;

	[Header("Placement")]
	public Transform PlacementRayPoint;
	public LayerMask LM_Placement;
	public LayerMask LM_Trigger;

	[Header("Fuse Settings")]
	public bool RequiresFuse = true;
	/// <summary>
	/// Must equal the fuse's FuseID for insertion; a null or empty value accepts any fuse.
	/// </summary>
	public string FuseID = "TM62";

	[Header("Arming")]
	[Tooltip("Seconds after being placed/dropped before the mine arms.")]
	public float ArmingDelay = 1.5f;
	[Tooltip("Minimum damage required to cook off the mine when armed.")]
	public float CookOffDamageThreshold = 1f;
	public float SinkDepth = 0.02f;
	public float PlacementCheckDist = 0.15f;

	[Header("Proximity Detection")]
	public float ProximityRange = 1.5f;
	/// <summary>
	/// The accumulator is reset to zero rather than reduced, so with 0.1 and 16 ms frames a check
	/// lands every seventh frame.
	/// </summary>
	public float ProxCheckInterval = 0.1f;

	[Header("Explosion")]
	public List<GameObject> SpawnOnDetonate;

	[Header("Audio")]
	public AudioEvent AudEvent_FuseInserted;
	public AudioEvent AudEvent_FuseRemoved;
	public AudioEvent AudEvent_Armed;
	public AudioEvent AudEvent_Planted;
	public AudioEvent AudEvent_Triggered;

	[Header("Behavior")]
	public bool AutoPlantOnImpact = true;

	[Header("Visuals")]
	public GameObject FuseVisual;

	private bool m_isFuseInserted;
	private bool m_isArmed;
	private bool m_isPlanted;
	private bool m_isDetonated;
	private bool m_isArmingPending;
	private float m_armingTimer;
	private float m_proxTimer;
	/// <summary>
	/// ReleaseFuse sets this to 0.5 and FVRUpdate counts it down; until then OnTriggerEnter refuses
	/// the fuse just placed above the socket.
	/// </summary>
	private float m_insertCooldown;
	private LandmineFuse m_insertedFuse;
	private RaycastHit m_hit;

	/// <summary>
	/// A mine that needs no fuse is always ready; otherwise planting waits for an inserted fuse.
	/// </summary>
	private bool IsReadyToPlant => !RequiresFuse || m_isFuseInserted;

	public override void Awake()
	{
		base.Awake();

		if (FuseVisual != null)
		{
			FuseVisual.SetActive(false);
		}

		if (!RequiresFuse)
		{
			m_isFuseInserted = true;
			if (FuseVisual != null)
			{
				FuseVisual.SetActive(true);
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!RequiresFuse || m_isFuseInserted || m_isDetonated || FuseSocket == null)
		{
			return;
		}

		if (m_insertedFuse != null || m_insertCooldown > 0f)
		{
			return;
		}

		LandmineFuse fuse = other.GetComponentInParent<LandmineFuse>();
		if (fuse == null || !fuse.IsHeld || fuse.IsInserted)
		{
			return;
		}

		if (!string.IsNullOrEmpty(FuseID) && fuse.FuseID != FuseID)
		{
			return;
		}

		InsertFuse(fuse);
	}

	private void InsertFuse(LandmineFuse fuse)
	{
		// Inserting resets arming rather than starting it; the countdown begins only when the mine
		// is let go of or planted.
		m_insertedFuse = fuse;
		m_isFuseInserted = true;
		m_armingTimer = 0f;
		m_isArmingPending = false;

		// The fuse leaves the hand and loses its rigidbody before being parented and zeroed onto
		// the socket, so it rides the mine instead of simulating.
		fuse.ForceBreakInteraction();
		fuse.StoreAndDestroyRigidbody();
		fuse.SetParentage(FuseSocket);
		fuse.transform.localPosition = Vector3.zero;
		fuse.transform.localRotation = Quaternion.identity;
		fuse.SetAllCollidersToLayer(false, "NoCol");

		SM.PlayGenericSound(AudEvent_FuseInserted, FuseSocket.position);

		if (FuseVisual != null)
		{
			FuseVisual.SetActive(true);
		}

		fuse.OnInserted(this);
	}

	public void ReleaseFuse()
	{
		if (m_insertedFuse == null)
		{
			return;
		}

		LandmineFuse fuse = m_insertedFuse;
		m_insertedFuse = null;

		m_isFuseInserted = false;
		// Pulling the fuse fully disarms even a planted mine; it stays planted but cannot arm
		// again without a new fuse.
		m_isArmed = false;
		m_isArmingPending = false;
		m_armingTimer = 0f;
		m_insertCooldown = 0.5f;

		fuse.SetParentage(null);
		fuse.RecoverRigidbody();
		fuse.SetAllCollidersToLayer(false, "Default");

		if (FuseSocket != null)
		{
			fuse.transform.position = FuseSocket.position + FuseSocket.up * 0.1f;
			fuse.transform.rotation = FuseSocket.rotation;
		}

		if (FuseVisual != null)
		{
			FuseVisual.SetActive(false);
		}

		SM.PlayGenericSound(AudEvent_FuseRemoved, FuseSocket.position);

		fuse.OnRemoved();
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		if (m_isDetonated)
		{
			return;
		}

		if (m_insertCooldown > 0f)
		{
			m_insertCooldown -= Time.deltaTime;
		}

		// Arming timer
		if (m_isFuseInserted && m_isArmingPending && !m_isArmed)
		{
			// Arming does not need a plant: a fused mine let go of in the air still arms after
			// ArmingDelay, 1.5 s by default, and can then be cooked off by damage, though
			// proximity checks wait for a plant.
			m_armingTimer += Time.deltaTime;
			if (m_armingTimer >= ArmingDelay)
			{
				m_isArmed = true;
				SM.PlayGenericSound(AudEvent_Armed, transform.position);
			}
		}

		// Proximity detection
		if (m_isArmed && m_isPlanted)
		{
			m_proxTimer += Time.deltaTime;
			if (m_proxTimer >= ProxCheckInterval)
			{
				m_proxTimer = 0f;
				CheckProximity();
			}
		}
	}

	void IFVRDamageable.Damage(Damage d)
	{
		if (m_isDetonated)
		{
			return;
		}

		// With threshold 1, a hit totalling 3 sets off an armed mine but not a fused unarmed one,
		// which needs at least 5.
		if (m_isArmed && (d.Dam_TotalKinetic + d.Dam_TotalEnergetic) >= CookOffDamageThreshold)
		{
			Detonate();
		}
		else if (m_isFuseInserted && (d.Dam_TotalKinetic + d.Dam_TotalEnergetic) >= (CookOffDamageThreshold * 5f))
		{
			Detonate();
		}
	}

	public override void BeginInteraction(FVRViveHand hand)
	{
		base.BeginInteraction(hand);

		// Only a planted mine is reset here: it turns dynamic and unarmed, and letting go restarts
		// the arming delay.
		if (m_isPlanted)
		{
			m_isPlanted = false;
			m_isArmed = false;
			m_isArmingPending = false;
			m_armingTimer = 0f;
			RootRigidbody.isKinematic = false;
		}
	}

	public override void EndInteraction(FVRViveHand hand)
	{
		base.EndInteraction(hand);

		if (!IsReadyToPlant || m_isDetonated)
		{
			return;
		}

		if (m_isFuseInserted && !m_isArmed)
		{
			m_isArmingPending = true;
			m_armingTimer = 0f;
		}

		TryPlant();
	}

	public override void EndInteractionIntoInventorySlot(FVRViveHand hand, FVRQuickBeltSlot slot)
	{
		m_isPlanted = false;
		m_isArmed = false;
		m_isArmingPending = false;
		m_armingTimer = 0f;
		base.EndInteractionIntoInventorySlot(hand, slot);
	}

	public override bool IsDistantGrabbable()
	{
		// A planted mine can only be taken by direct hand contact.
		return !m_isPlanted && base.IsDistantGrabbable();
	}

	private void OnCollisionEnter(Collision col)
	{
		if (!AutoPlantOnImpact || IsHeld || !IsReadyToPlant || m_isPlanted || m_isDetonated)
		{
			return;
		}

		// Only the first contact is used; an empty contact array yields a default contact with no
		// collider, which the next check rejects.
		ContactPoint contact = col.contacts.Length > 0 ? col.contacts[0] : default(ContactPoint);
		if (contact.otherCollider == null)
		{
			return;
		}

		int contactLayer = contact.otherCollider.gameObject.layer;
		// Layer bit test: a contact on layer 8 passes only if bit value 256 is set in
		// LM_Placement.
		if ((LM_Placement.value & (1 << contactLayer)) == 0)
		{
			return;
		}

		// Only stick to static surfaces, not movable objects
		if (contact.otherCollider.attachedRigidbody != null)
		{
			return;
		}

		// Only accept upward/outward surfaces (no steep walls)
		if (Vector3.Angle(Vector3.up, contact.normal) > 60f)
		{
			return;
		}

		// Sink into the surface slightly so base sits flush
		transform.position = contact.point - transform.up * SinkDepth;

		// Orient to surface normal
		Vector3 projectedForward = Vector3.ProjectOnPlane(transform.forward, contact.normal);
		// When forward nearly lines up with the normal its projection is near zero (squared length
		// under 0.001, about 0.03 long), so the right axis is projected instead to give
		// LookRotation a usable forward.
		if (projectedForward.sqrMagnitude < 0.001f)
		{
			projectedForward = Vector3.ProjectOnPlane(transform.right, contact.normal);
		}
		transform.rotation = Quaternion.LookRotation(projectedForward, contact.normal);

		m_isPlanted = true;
		RootRigidbody.isKinematic = true;

		SM.PlayGenericSound(AudEvent_Planted, transform.position);

		if (m_isFuseInserted && !m_isArmed)
		{
			m_isArmingPending = true;
			m_armingTimer = 0f;
		}
	}

	private void TryPlant()
	{
		if (PlacementRayPoint == null)
		{
			return;
		}

		// Casts along the mine's own down axis, not world down, ignoring triggers; no hit within
		// PlacementCheckDist leaves the mine unplanted.
		if (!Physics.Raycast(PlacementRayPoint.position, -transform.up, out m_hit, PlacementCheckDist, LM_Placement, QueryTriggerInteraction.Ignore))
		{
			return;
		}

		// Only stick to static surfaces, not movable objects
		if (m_hit.collider.attachedRigidbody != null)
		{
			return;
		}

		// Only accept upward/outward surfaces (no steep walls)
		if (Vector3.Angle(Vector3.up, m_hit.normal) > 60f)
		{
			return;
		}

		// Sink into the surface slightly so base sits flush
		transform.position = m_hit.point - transform.up * SinkDepth;

		// Orient to surface normal while preserving forward
		Vector3 projectedForward = Vector3.ProjectOnPlane(transform.forward, m_hit.normal);
		if (projectedForward.sqrMagnitude < 0.001f)
		{
			projectedForward = Vector3.ProjectOnPlane(transform.right, m_hit.normal);
		}
		transform.rotation = Quaternion.LookRotation(projectedForward, m_hit.normal);

		m_isPlanted = true;
		RootRigidbody.isKinematic = true;

		SM.PlayGenericSound(AudEvent_Planted, transform.position);

		if (m_isFuseInserted && !m_isArmed)
		{
			m_isArmingPending = true;
			m_armingTimer = 0f;
		}
	}

	private void CheckProximity()
	{
		Collider[] hits = Physics.OverlapSphere(transform.position, ProximityRange, LM_Trigger, QueryTriggerInteraction.Collide);
		for (int i = 0; i < hits.Length; i++)
		{
			// The mine's own colliders and anything without a rigidbody are skipped, so static
			// scenery never sets it off; the first other hit detonates.
			if (hits[i].gameObject == gameObject || hits[i].transform.IsChildOf(transform))
			{
				continue;
			}

			if (hits[i].attachedRigidbody == null)
			{
				continue;
			}

			Detonate();
			break;
		}
	}

	private void Detonate()
	{
		if (m_isDetonated)
		{
			return;
		}

		m_isDetonated = true;

		SM.PlayGenericSound(AudEvent_Triggered, transform.position);

		if (SpawnOnDetonate != null)
		{
			for (int i = 0; i < SpawnOnDetonate.Count; i++)
			{
				Instantiate(SpawnOnDetonate[i], transform.position, transform.rotation);
			}
		}

		Destroy(gameObject);
	}

	// Debug gizmos
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		if (FuseSocket != null)
		{
			Gizmos.DrawWireSphere(FuseSocket.position, 0.04f);
		}

		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, ProximityRange);
	}
}
