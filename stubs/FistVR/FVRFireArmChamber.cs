// Stand-in for the host game's chambers and rounds: a chamber holds one round, fires it (spent),
// ejects it as a round object with the given velocity, and shows its proxy round while full.
using System;
using UnityEngine;

namespace FistVR
{
    public enum FireArmRoundClass
    {
        FMJ,
        HE,
        Smoke,
        Buckshot
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public FireArmRoundClass RoundClass;
    }

    public class FVRFireArmChamber : FVRInteractiveObject
    {
        public Transform ProxyRound;
        public bool IsAccessible;

        [NonSerialized] public bool IsSpent;
        private FVRFireArmRound m_round;

        public bool IsFull => m_round != null;

        public FVRFireArmRound GetRound()
        {
            return m_round;
        }

        /// <summary>Spends a live round; false when there is none.</summary>
        public bool Fire()
        {
            if (!IsFull || IsSpent) return false;
            IsSpent = true;
            return true;
        }

        public void SetRound(FVRFireArmRound round, bool animate = false)
        {
            m_round = round;
            IsSpent = false;
            UpdateProxyDisplay();
        }

        /// <summary>Puts a new live round of that class in.</summary>
        public void Autochamber(FireArmRoundClass roundClass)
        {
            GameObject go = new GameObject(roundClass + " round");
            go.SetActive(false);
            FVRFireArmRound round = go.AddComponent<FVRFireArmRound>();
            round.RoundClass = roundClass;
            SetRound(round);
        }

        public FVRFireArmRound EjectRound(Vector3 EjectionPosition, Vector3 EjectionVelocity, Vector3 EjectionAngularVelocity, bool ForceCaseLessEject)
        {
            return EjectRound(EjectionPosition, EjectionVelocity, EjectionAngularVelocity, EjectionPosition, transform.rotation, ForceCaseLessEject);
        }

        /// <summary>Leaves the round as a loose object at the spawn pose with that velocity.</summary>
        public FVRFireArmRound EjectRound(Vector3 EjectionPosition, Vector3 EjectionVelocity, Vector3 EjectionAngularVelocity, Vector3 SpawnPos, Quaternion SpawnRot, bool ForceCaseLessEject)
        {
            FVRFireArmRound round = m_round;
            if (round == null) return null;
            SetRound(null);
            round.transform.SetParent(null);
            round.transform.position = SpawnPos;
            round.transform.rotation = SpawnRot;
            Rigidbody rb = round.GetComponent<Rigidbody>();
            if (rb == null) rb = round.gameObject.AddComponent<Rigidbody>();
            round.gameObject.SetActive(true);
            rb.velocity = EjectionVelocity;
            rb.angularVelocity = EjectionAngularVelocity;
            Debug.Log(name + ": ejected " + round.name + " at " + SpawnPos + " with velocity " + EjectionVelocity);
            return round;
        }

        public void UpdateProxyDisplay()
        {
            if (ProxyRound != null) ProxyRound.gameObject.SetActive(IsFull);
        }
    }
}
