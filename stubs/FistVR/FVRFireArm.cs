// Stand-in for the host game's firearms: the base FVRFireArm (sounds, shots, smoke and recoil are
// logged), SimpleLauncher, the closed-bolt weapon with its bolt and handle, and AttachableFirearm.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FirearmAudioEventType
    {
        HandleUp,
        MagazineEjectRound,
        MagazineInsertRound,
        Safety,
        TriggerReset,
        HammerHit,
        CatchOnSear,
        Prefire,
        StockOpen,
        StockClosed
    }

    public enum FVRSoundEnvironment
    {
        None
    }

    public class FVRFireArmRecoilProfile
    {
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public Transform MuzzlePos;
        public Transform StockPos;
        public bool HasActiveShoulderStock;

        [NonSerialized] public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();

        public void PlayAudioEvent(FirearmAudioEventType eType, float pitchmod)
        {
            // Sounds are only logged in this stub, whereas the game's firearm plays the audio.
            Debug.Log(name + ": sound " + eType);
        }

        public void PlayAudioAsHandling(AudioEvent ev, Vector3 pos)
        {
            Debug.Log(name + ": sound " + ev + " at " + pos);
        }

        public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment env, float pitchmod)
        {
            Debug.Log(name + ": gunshot of " + (round != null ? round.RoundClass.ToString() : "no round"));
        }

        public void FireMuzzleSmoke()
        {
            Debug.Log(name + ": muzzle smoke");
        }

        /// <summary>Launches the chamber's round from the muzzle.</summary>
        public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, float velMult = 1f, float rangeOverride = -1f)
        {
            // Only reads and logs the chambered round: no projectile is spawned, and doBuzz,
            // velMult and rangeOverride are ignored, unlike the game's Fire, which launches the
            // round from the muzzle.
            FVRFireArmRound round = chamber.GetRound();
            Debug.Log(name + ": shot " + (round != null ? round.RoundClass.ToString() : "no round") + " from " + muzzle.position + " along " + muzzle.forward);
        }

        public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized, FVRFireArmRecoilProfile overrideprofile, float verticalMult)
        {
            // Recoil is only logged, so the stabilization flags, the profile and verticalMult
            // change nothing here, while the game's method moves the weapon.
            Debug.Log(name + ": recoil (two hands " + twoHandStabilized + ", foregrip " + foregripStabilized + ", shoulder " + shoulderStabilized + ")");
        }

        public bool IsTwoHandStabilized()
        {
            return AltGrip != null && AltGrip.IsHeld;
        }

        public bool IsShoulderStabilized()
        {
            return HasActiveShoulderStock && StockPos != null;
        }

        /// <summary>Saved chamber contents, one entry per chamber; null when none is loaded.</summary>
        public virtual List<FireArmRoundClass> GetChamberRoundList()
        {
            List<FireArmRoundClass> rounds = FChambers.FindAll(c => c.IsFull && !c.IsSpent).ConvertAll(c => c.GetRound().RoundClass);
            return rounds.Count > 0 ? rounds : null;
        }

        public virtual void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
            for (int i = 0; i < rounds.Count && i < FChambers.Count; i++) FChambers[i].Autochamber(rounds[i]);
        }
    }

    public class SimpleLauncher : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public ClosedBolt Bolt;
        public ClosedBoltHandle Handle;
        public FVRFireArmChamber Chamber;

        /// <summary>A round the bolt has pulled out and holds at the port; set by the host.</summary>
        [NonSerialized] public FVRFireArmRound ExtractedRound;

        public bool HasExtractedRound()
        {
            return ExtractedRound != null;
        }
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        /// <summary>Ordered forward to rear.</summary>
        public enum BoltPos
        {
            Forward,
            ForwardToMid,
            Locked,
            LockedToRear,
            Rear
        }

        /// <summary>Where the bolt is; the host moves it.</summary>
        [NonSerialized] public BoltPos CurPos;
        private bool m_isLocked;

        public bool IsBoltLocked()
        {
            return m_isLocked;
        }

        public void LockBolt()
        {
            m_isLocked = true;
            Debug.Log(name + ": bolt locked at " + CurPos);
        }

        /// <summary>Unlocks the bolt, which runs forward.</summary>
        public void ReleaseBolt()
        {
            if (!m_isLocked) return;
            m_isLocked = false;
            CurPos = BoltPos.Forward;
            Debug.Log(name + ": bolt released");
        }
    }

    public class ClosedBoltHandle : FVRInteractiveObject
    {
        public ClosedBoltWeapon Weapon;
    }

    /// <summary>An under-barrel gun: its held input goes to ProcessInput.</summary>
    public class AttachableFirearm : FVRFireArm
    {
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            ProcessInput(hand, false, this);
        }

        public virtual void ProcessInput(FVRViveHand hand, bool fromInterface, FVRInteractiveObject o)
        {
        }

        public Transform GetMuzzle()
        {
            return MuzzlePos;
        }

        public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, FVRFireArm fireArm, float velMult = 1f)
        {
            Fire(chamber, muzzle, doBuzz, velMult);
        }
    }
}
