// Stand-in for the game engine's Transform: parent and children, local and world position, rotation
// and scale, Euler angles read back in 0..360, and the point and direction conversions.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => m_parent;
        public int childCount => m_children.Count;

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        /// <summary>Keeps the world position and rotation.</summary>
        public void SetParent(Transform newParent)
        {
            // Only world position and rotation are restored; localScale stays as it was, whereas
            // Unity's SetParent also changes localScale to keep the world scale.
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            m_parent?.m_children.Add(this);
            position = worldPos;
            rotation = worldRot;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == other) return true;
            }
            return false;
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }
    }
}
