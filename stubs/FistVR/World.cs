// Stand-in for the host game's world: the game manager (GM) with the player body and scene settings,
// sounds (SM, AudioEvent), damage, the player's hitbox, Sosigs and AI entities, explosions, the scope
// controller and stock attachments. Every effect writes one log line naming what it was given.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRSceneSettings CurrentSceneSettings = new FVRSceneSettings();
    }

    public class FVRSceneSettings
    {
        public bool IsAmmoInfinite;
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
        public bool IsInfiniteAmmo;
        public int PlayerIFF;

        public int GetPlayerIFF()
        {
            return PlayerIFF;
        }

        public FVRSoundEnvironment GetCurrentSoundEnvironment()
        {
            return FVRSoundEnvironment.None;
        }
    }

    public interface IFVRDamageable
    {
        void Damage(Damage d);
    }

    public class Damage
    {
        public enum DamageClass
        {
            Abstract,
            Projectile,
            Explosive,
            Melee,
            Environment
        }

        public DamageClass Class;
        public float Dam_Piercing;
        public float Dam_TotalKinetic;
        public float Dam_TotalEnergetic;
        public Vector3 point;
        public Vector3 hitNormal;
        public Vector3 strikeDir;
        public float damageSize;
    }

    public class FVRPlayerHitbox : MonoBehaviour, IFVRDamageable
    {
        public void Damage(Damage d)
        {
            Debug.Log("player hit: " + d.Dam_TotalKinetic + " kinetic (" + d.Class + ") at " + d.point);
        }
    }

    public class AIEntity : MonoBehaviour
    {
        public int IFFCode;
    }

    public class Sosig : MonoBehaviour
    {
        public enum SosigBodyState
        {
            InControl,
            Ballistic,
            Dead
        }

        public List<SosigLink> Links = new List<SosigLink>();
        public AIEntity E;
        [NonSerialized] public SosigBodyState BodyState;

        public int GetIFF()
        {
            return E != null ? E.IFFCode : 0;
        }

        public void ProcessDamage(Damage d, SosigLink link)
        {
            Debug.Log(name + ": damage " + d.Dam_TotalKinetic + " kinetic, " + d.Dam_Piercing + " piercing on " + link.name);
        }

        public void Hobble(bool isDamage)
        {
            Debug.Log(name + ": hobbled");
        }

        public void AccurueBleedingHit(SosigLink link, Vector3 point, Vector3 dir, float amount)
        {
            Debug.Log(name + ": bleeding " + amount + " on " + link.name);
        }
    }

    public class SosigLink : MonoBehaviour
    {
        public Sosig S;
    }

    public class Explosion : MonoBehaviour
    {
        public int IFF;

        private void Start()
        {
            Debug.Log(name + ": explosion at " + transform.position + ", IFF " + IFF);
        }
    }

    public class ExplosionSound : MonoBehaviour
    {
        public int IFF;

        private void Start()
        {
            Debug.Log(name + ": explosion sound at " + transform.position + ", IFF " + IFF);
        }
    }

    public class GrenadeExplosion : MonoBehaviour
    {
        public int IFF;
        public float MaxDam;
        public float ExplosiveForce;
        public float ExplosionRadius;
        public float ForceRadius;
        public float MaxStun;
        public float MaxBlind;

        private void Start()
        {
            Debug.Log(name + ": grenade explosion at " + transform.position + ", IFF " + IFF + ", damage " + MaxDam + ", force " + ExplosiveForce
                + ", radius " + ExplosionRadius + ", force radius " + ForceRadius + ", stun " + MaxStun + ", blind " + MaxBlind + ", scale " + transform.localScale);
        }
    }

    public enum FVRPooledAudioType
    {
        Generic
    }

    [Serializable]
    public class AudioEvent
    {
        public string Name;

        public override string ToString()
        {
            return Name;
        }
    }

    public static class SM
    {
        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent audioEvent, Vector3 pos)
        {
            PlayGenericSound(audioEvent, pos);
        }

        public static void PlayGenericSound(AudioEvent audioEvent, Vector3 pos)
        {
            Debug.Log("sound " + (audioEvent != null ? audioEvent.Name : "(none)") + " at " + pos);
        }
    }

    /// <summary>The scope's picture-in-picture camera is not rendered here; the zero index is kept.</summary>
    public class PIPScopeController : MonoBehaviour
    {
        public int ZeroDistanceIndex;

        public virtual void Start()
        {
        }
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        /// <summary>The mount it sits on; runtime state.</summary>
        [NonSerialized] public FVRFireArmAttachmentMount curMount;
    }

    public class AttachableStock : FVRInteractiveObject
    {
        public FVRFireArmAttachment Attachment;
    }
}
