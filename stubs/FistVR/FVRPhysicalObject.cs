// Stand-in for the host game's physical items (FVRPhysicalObject): body, colliders, size, throw,
// animated parts, parentage, inventory slot, spawn-lock copies and the generic ints a save keeps.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FVRPhysicalObjectSize
    {
        Small,
        Medium,
        Large
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum Axis
        {
            X,
            Y,
            Z
        }

        public enum InterpStyle
        {
            Translate,
            Rotation
        }

        public FVRPhysicalObjectSize Size;
        public float ThrowVelMultiplier = 1f;
        public FVRObject ObjectWrapper;
        public FVRAlternateGrip AltGrip;
        public MeleeParams MP = new MeleeParams();

        [NonSerialized] public Rigidbody RootRigidbody;
        [NonSerialized] public FVRQuickBeltSlot QuickbeltSlot;
        [NonSerialized] public bool IsAltHeld;

        protected Collider[] m_colliders;
        private float m_storedMass = 1f;
        private bool m_storedUseGravity = true;

        public override void Awake()
        {
            base.Awake();
            RootRigidbody = GetComponent<Rigidbody>();
            m_colliders = GetComponentsInChildren<Collider>(true);
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            QuickbeltSlot = null;
        }

        /// <summary>On release the body takes the hand's velocity times ThrowVelMultiplier.</summary>
        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            if (RootRigidbody != null && hand != null) RootRigidbody.velocity = hand.Input.VelLinearWorld * ThrowVelMultiplier;
        }

        public virtual void EndInteractionIntoInventorySlot(FVRViveHand hand, FVRQuickBeltSlot slot)
        {
            base.EndInteraction(hand);
            QuickbeltSlot = slot;
        }

        public virtual bool IsDistantGrabbable()
        {
            return !IsHeld;
        }

        public virtual void OnCollisionEnter(Collision col)
        {
        }

        /// <summary>Writes val into one local Euler angle or position component.</summary>
        public void SetAnimatedComponent(Transform t, float val, InterpStyle interp, Axis axis)
        {
            if (interp == InterpStyle.Rotation)
            {
                Vector3 euler = t.localEulerAngles;
                euler[(int)axis] = val;
                t.localEulerAngles = euler;
            }
            else
            {
                Vector3 pos = t.localPosition;
                pos[(int)axis] = val;
                t.localPosition = pos;
            }
        }

        public void SetIsKinematicLocked(bool isLocked)
        {
            if (RootRigidbody != null) RootRigidbody.isKinematic = isLocked;
        }

        public void StoreAndDestroyRigidbody()
        {
            if (RootRigidbody == null) return;
            m_storedMass = RootRigidbody.mass;
            m_storedUseGravity = RootRigidbody.useGravity;
            DestroyImmediate(RootRigidbody);
            RootRigidbody = null;
        }

        public void RecoverRigidbody()
        {
            if (RootRigidbody != null) return;
            RootRigidbody = gameObject.AddComponent<Rigidbody>();
            RootRigidbody.mass = m_storedMass;
            RootRigidbody.useGravity = m_storedUseGravity;
        }

        public void SetParentage(Transform t)
        {
            transform.SetParent(t);
        }

        public void SetAllCollidersToLayer(bool triggersToo, string layerName)
        {
            foreach (Collider c in m_colliders)
            {
                if (c != null && (triggersToo || !c.isTrigger)) c.gameObject.layer = LayerMask.NameToLayer(layerName);
            }
        }

        /// <summary>A fresh copy of the item's prefab where this one stands.</summary>
        public virtual GameObject DuplicateFromSpawnLock(FVRViveHand hand)
        {
            return Instantiate(ObjectWrapper.GetGameObject(), transform.position, transform.rotation);
        }

        /// <summary>What the game's save keeps beyond the item itself; none here.</summary>
        public virtual List<int> GetGenericInts()
        {
            return null;
        }

        public virtual void SetGenericInts(List<int> ints)
        {
        }
    }

    /// <summary>The item's catalogue entry: GetGameObject gives its prefab.</summary>
    public class FVRObject
    {
        private readonly GameObject m_prefab;

        public FVRObject(GameObject prefab)
        {
            m_prefab = prefab;
        }

        public GameObject GetGameObject()
        {
            return m_prefab;
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
    }

    public class FVRAlternateGrip : FVRInteractiveObject
    {
    }

    /// <summary>Melee and stabbing parameters of an item.</summary>
    [Serializable]
    public class MeleeParams
    {
        public bool IsMeleeWeapon;
        public Vector3 StabDamageBCP;
        public Vector3 HighDamageBCP;
        public List<Collider> StabColliders = new List<Collider>();
        public List<Collider> HighDamageColliders = new List<Collider>();
        public bool CanNewStab;
        public float BladeLength;
        public Transform HandPoint;
        public Transform EndPoint;
        public Transform StabDirection;
        public float StabVelocityRequirement;
        public float StabAngularThreshold;
        [NonSerialized] public bool IsJointedToObject;

        public void InitMeleeParams(FVRPhysicalObject o)
        {
            Debug.Log(o.name + ": melee params: blade " + BladeLength + ", end point " + (EndPoint != null ? EndPoint.name : "none") + ", stabbing " + (CanNewStab ? "on" : "off"));
        }
    }
}
