// Stand-in for the game engine's GameObject: activation with Awake/OnEnable/OnDisable, components,
// their look-ups, the layer and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        private readonly Transform m_transform;

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            World.Register(this);
        }

        public Transform transform => m_transform;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) World.ActivationChanged(this, !was);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (activeInHierarchy) World.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T t) return t;
            }
            return default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                // Inactive objects on the parent chain are searched too. Unity's
                // GetComponentInParent without includeInactive returns only components on active
                // GameObjects.
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.m_components)
            {
                if (!c.m_destroyed && c is T item) found.Add(item);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), includeInactive, found);
        }

        /// <summary>Calls the named method, with or without the argument, on every script here.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (!c.m_destroyed && c is MonoBehaviour) World.Call(c, methodName, value);
            }
        }
    }
}
