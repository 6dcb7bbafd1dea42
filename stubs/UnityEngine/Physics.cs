// Stand-in for the game engine's physics queries and bodies. Queries are computed on the live
// colliders (spheres and boxes); bodies keep their state but are not moved, and contacts are not
// found: the host delivers OnCollisionEnter/OnTriggerEnter with SendMessage, building the Collision
// through the constructor that only this stand-in has.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    /// <summary>Layer masks over the stand-in's fixed layer table (Default is 0).</summary>
    public struct LayerMask
    {
        private static readonly string[] s_layers = new string[32];

        static LayerMask()
        {
            s_layers[0] = "Default";
            s_layers[1] = "TransparentFX";
            s_layers[2] = "Ignore Raycast";
            s_layers[4] = "Water";
            s_layers[5] = "UI";
            s_layers[8] = "Environment";
            s_layers[9] = "AgentBody";
            s_layers[10] = "AIEntity";
            s_layers[11] = "NoCol";
            s_layers[12] = "Interactable";
        }

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(s_layers, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? s_layers[layer] ?? "" : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider otherCollider;
    }

    public class Collision
    {
        /// <summary>Stand-in only: the host builds the collision it delivers.</summary>
        public Collision(Collider other, Vector3 point, Vector3 normal)
        {
            collider = other;
            contacts = new[] { new ContactPoint { point = point, normal = normal, otherCollider = other } };
        }

        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public Vector3 center;

        /// <summary>The nearest Rigidbody on this object or its parents.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Vector3 ClosestPoint(Vector3 point) => transform.TransformPoint(center);

        internal virtual bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.TransformPoint(Vector3.one) - transform.TransformPoint(Vector3.zero);
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 offset = point - c;
            return offset.magnitude <= WorldRadius ? point : c + offset.normalized * WorldRadius;
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 m = origin - c;
            float b = Vector3.Dot(m, direction);
            float disc = b * b - (m.sqrMagnitude - WorldRadius * WorldRadius);
            distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
            normal = (origin + direction * distance - c).normalized;
            return disc >= 0f && distance >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point) - center;
            for (int i = 0; i < 3; i++) local[i] = Mathf.Clamp(local[i], -size[i] / 2f, size[i] / 2f);
            return transform.TransformPoint(local + center);
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            // Slab test in the box's local space, where the ray keeps its parameter.
            Vector3 o = transform.InverseTransformPoint(origin) - center;
            Vector3 d = transform.InverseTransformPoint(origin + direction) - center - o;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 localNormal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2f;
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -half || o[i] > half) near = float.PositiveInfinity;
                    continue;
                }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    localNormal = Vector3.zero;
                    localNormal[i] = d[i] > 0f ? -1f : 1f;
                }
                if (t2 < far) far = t2;
            }
            distance = near;
            normal = transform.TransformDirection(localNormal).normalized;
            return near <= far && near >= 0f;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        [System.NonSerialized] public Vector3 velocity;
        [System.NonSerialized] public Vector3 angularVelocity;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            // The velocity changes at once, with Force and Acceleration scaled by Time.deltaTime;
            // Unity applies the force during its next physics step, scaled by Time.fixedDeltaTime,
            // so there a velocity read right after the call is still the old one.
            if (mode == ForceMode.Force) velocity += force / mass * Time.deltaTime;
            else if (mode == ForceMode.Acceleration) velocity += force * Time.deltaTime;
            else if (mode == ForceMode.Impulse) velocity += force / mass;
            else velocity += force;
        }
    }

    public class Joint : Component
    {
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();

        private static List<Collider> Query(int layerMask, QueryTriggerInteraction triggers)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in World.LiveComponents<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // UseGlobal is let through like Collide, which matches Unity only while its global
                // Physics.queriesHitTriggers setting keeps its default of true; that setting does
                // not exist here.
                if (c.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                found.Add(c);
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Query(layerMask, queryTriggerInteraction).FindAll(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Collider[] all = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int count = System.Math.Min(all.Length, results.Length);
            System.Array.Copy(all, results, count);
            return count;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            bool hit = false;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
            {
                if (c.Raycast(origin, dir, out float distance, out Vector3 normal) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
                {
                    hit = true;
                    hitInfo = new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, collider = c };
                }
            }
            return hit;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            s_ignored.Remove((collider2, collider1));
            if (ignore) s_ignored.Add((collider1, collider2));
            else s_ignored.Remove((collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return s_ignored.Contains((collider1, collider2)) || s_ignored.Contains((collider2, collider1));
        }
    }
}
