// Stand-in for the game engine's base object (UnityEngine.Object): a name, deferred and immediate
// destruction, cloning, and the engine's rule that a destroyed object compares equal to null.
namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        /// <summary>Takes effect at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.m_destroyed) World.MarkForDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!(obj is null) && !obj.m_destroyed) World.DestroyNow(obj);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(original, position, rotation);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (a is null && b is null) return true;
            if (a is null) return b.m_destroyed;
            if (b is null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
