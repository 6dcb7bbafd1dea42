// Stand-in for the host game's interaction layer: objects a hand can hold (FVRInteractiveObject) and
// the hand itself (FVRViveHand), whose input the host sets each frame.
using System;
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        /// <summary>The holding hand; runtime state.</summary>
        [NonSerialized] public FVRViveHand m_hand;

        public bool IsHeld => m_hand != null;

        public virtual void Awake()
        {
        }

        public virtual bool IsInteractable()
        {
            return true;
        }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            m_hand = hand;
        }

        public virtual void UpdateInteraction(FVRViveHand hand)
        {
        }

        /// <summary>Lets go: the hand no longer holds this.</summary>
        public virtual void EndInteraction(FVRViveHand hand)
        {
            if (hand != null && hand.CurrentInteractable == this) hand.ForceSetInteractable(null);
            m_hand = null;
        }

        public virtual void SimpleInteraction(FVRViveHand hand)
        {
        }

        public virtual void Poke(FVRViveHand hand)
        {
        }

        public virtual void FVRUpdate()
        {
        }

        public virtual void FVRFixedUpdate()
        {
        }

        public void ForceBreakInteraction()
        {
            if (m_hand != null) EndInteraction(m_hand);
        }

        /// <summary>The point on segment a-b closest to p.</summary>
        public Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return a + ab * t;
        }

        protected void Update()
        {
            FVRUpdate();
        }

        protected void FixedUpdate()
        {
            FVRFixedUpdate();
        }
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public bool IsInStreamlinedMode;
        public HandBuzzer Buzzer = new HandBuzzer();
        public Collider Collider_Fingers;
        public Collider Collider_Palm;

        /// <summary>What this hand holds; each frame it gets UpdateInteraction.</summary>
        [NonSerialized] public FVRInteractiveObject CurrentInteractable;

        public void ForceSetInteractable(FVRInteractiveObject o)
        {
            CurrentInteractable = o;
        }

        public void Buzz(FVRHapticBuzzProfile profile)
        {
            // Only logs the profile name and sends no controller haptics, unlike the game's hand.
            Debug.Log(name + ": haptic buzz " + profile.Name);
        }

        private void Update()
        {
            if (CurrentInteractable != null) CurrentInteractable.UpdateInteraction(this);
        }
    }

    /// <summary>Set by the host each frame: values, edges (…Down, …Up) and held states.</summary>
    public class HandInput
    {
        public float TriggerFloat;
        public bool TriggerDown;
        public bool TouchpadDown;
        public bool TouchpadUp;
        public bool TouchpadPressed;
        public Vector2 TouchpadAxes;
        public bool AXButtonDown;
        public bool BYButtonDown;
        public Vector3 VelLinearWorld;
        public Vector3 Pos;
        public Quaternion Rot = Quaternion.identity;
    }

    public class HandBuzzer
    {
        public FVRHapticBuzzProfile Buzz_OnHoverInteractive = new FVRHapticBuzzProfile("OnHoverInteractive");
        public FVRHapticBuzzProfile Buzz_BeginInteraction = new FVRHapticBuzzProfile("BeginInteraction");
    }

    public class FVRHapticBuzzProfile
    {
        public readonly string Name;

        public FVRHapticBuzzProfile(string name)
        {
            Name = name;
        }
    }
}
