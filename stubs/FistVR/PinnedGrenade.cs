// Stand-in for the host game's pinned grenade: rings whose pin is out once grabbed and released, the
// lever, and a fuse that ReleaseLever starts, FVRUpdate burns down, and that at zero spawns
// SpawnOnSplode with the grenade's IFF and destroys the grenade.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class PinnedGrenade : FVRPhysicalObject
    {
        public List<GameObject> SpawnOnSplode = new List<GameObject>();
        public int IFF;
        public float FuseLength = 3f;
        public bool FuseOnSpawn;
        public GameObject FakeHandle;
        public GameObject RealHandle;
        public Joint LeverJoint;
        public GrenadeSmokeEmitter SmokeEmitter;
        public AudioEvent AudEvent_SafetyLeverRelease;

        protected List<PinnedGrenadeRing> m_rings = new List<PinnedGrenadeRing>();
        protected bool m_isLeverReleased;
        protected bool m_isFused;
        protected float m_fuseTime;
        protected float m_startFuseTime;
        protected bool m_isImpactFuseActive;
        protected float m_impactFuseBurnDown;

        public override void Awake()
        {
            base.Awake();
            m_rings.AddRange(GetComponentsInChildren<PinnedGrenadeRing>(true));
            m_startFuseTime = FuseLength;
            m_fuseTime = FuseLength;
        }

        public bool IsLeverReleased() => m_isLeverReleased;
        public bool IsFused() => m_isFused;
        public float FuseTime() => m_fuseTime;
        public float StartFuseTime() => m_startFuseTime;

        /// <summary>Lets the lever go and starts the fuse, once.</summary>
        public void ReleaseLever()
        {
            if (m_isFused) return;
            m_isLeverReleased = true;
            m_isFused = true;
            m_fuseTime = m_startFuseTime;
            Debug.Log(name + ": lever released, fuse " + m_fuseTime + " s");
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            if (!m_isFused) return;
            m_fuseTime -= Time.deltaTime;
            if (m_fuseTime > 0f) return;
            Debug.Log(name + ": fuse out at " + transform.position);
            foreach (GameObject prefab in SpawnOnSplode)
            {
                GameObject spawned = Instantiate(prefab, transform.position, Quaternion.identity);
                GrenadeExplosion grenadeExplosion = spawned.GetComponent<GrenadeExplosion>();
                if (grenadeExplosion != null) grenadeExplosion.IFF = IFF;
                Explosion explosion = spawned.GetComponent<Explosion>();
                if (explosion != null) explosion.IFF = IFF;
                ExplosionSound sound = spawned.GetComponent<ExplosionSound>();
                if (sound != null) sound.IFF = IFF;
            }
            Destroy(gameObject);
        }
    }

    public class PinnedGrenadeRing : FVRInteractiveObject
    {
        private bool m_hasPinDetached;

        public bool HasPinDetached()
        {
            return m_hasPinDetached;
        }

        /// <summary>Grabbed and let go, the ring has pulled its pin.</summary>
        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            if (!m_hasPinDetached) Debug.Log(name + ": pin pulled");
            m_hasPinDetached = true;
        }
    }

    public class GrenadeSmokeEmitter : MonoBehaviour
    {
        public bool Engaged;
    }
}
