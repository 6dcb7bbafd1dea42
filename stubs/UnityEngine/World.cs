// The stand-in's own frame loop, which the engine would run: Step advances one frame (Start once,
// FixedUpdate, Update, coroutines, then the destroyed objects end), Clear empties the world.
// Messages are found by name, public or private, the most derived declaration first.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class World
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static int Frame { get; private set; }

        /// <summary>Steps one frame of deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            Frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour mb in Live())
            {
                if (!mb.m_started && IsLive(mb))
                {
                    mb.m_started = true;
                    Call(mb, "Start", null);
                }
            }
            // Each step sends FixedUpdate exactly once, then Update, whatever deltaTime is, and
            // never sends LateUpdate; Unity runs FixedUpdate zero or more times per frame at its
            // fixed timestep and sends LateUpdate after Update.
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour mb in Live())
                {
                    if (mb.m_started && IsLive(mb)) Call(mb, message, null);
                }
            }
            foreach (Coroutine co in s_coroutines.ToArray()) co.Resume();
            s_coroutines.RemoveAll(co => co.m_done);
            while (s_pendingDestroy.Count > 0)
            {
                Object obj = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                if (!obj.m_destroyed) DestroyNow(obj);
            }
        }

        /// <summary>Empties the world between runs. Time.time keeps going forward.</summary>
        public static void Clear()
        {
            s_objects.Clear();
            s_pendingDestroy.Clear();
            s_coroutines.Clear();
            Physics.s_ignored.Clear();
            Time.deltaTime = 0f;
        }

        private static List<MonoBehaviour> Live()
        {
            return LiveComponents<MonoBehaviour>().FindAll(mb => mb.m_awoken);
        }

        internal static List<T> LiveComponents<T>()
        {
            List<T> live = new List<T>();
            foreach (GameObject go in s_objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    if (c is T t) live.Add(t);
                }
            }
            return live;
        }

        private static bool IsLive(Component c)
        {
            return !c.m_destroyed && c.gameObject.activeInHierarchy;
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static void AddCoroutine(Coroutine co)
        {
            s_coroutines.Add(co);
        }

        internal static void MarkForDestroy(Object obj)
        {
            s_pendingDestroy.Add(obj);
        }

        /// <summary>
        /// No OnDestroy message is sent to destroyed scripts, unlike Unity, which sends it to each
        /// destroyed script that has received Awake.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActivationChanged(go, false);
                DestroyTree(go.transform);
                go.transform.SetParent(null);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour && IsLive(c)) Call(c, "OnDisable", null);
                c.m_destroyed = true;
                c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        private static void DestroyTree(Transform t)
        {
            t.gameObject.m_destroyed = true;
            s_objects.Remove(t.gameObject);
            foreach (Component c in t.gameObject.m_components) c.m_destroyed = true;
            for (int i = 0; i < t.childCount; i++) DestroyTree(t.GetChild(i));
        }

        /// <summary>Awake (first time) then OnEnable on activation, OnDisable on deactivation, down the
        /// hierarchy.</summary>
        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (active) Wake(c);
                else if (c is MonoBehaviour mb && mb.m_awoken) Call(c, "OnDisable", null);
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf) ActivationChanged(child, active);
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake", null);
            }
            if (IsLive(mb)) Call(mb, "OnEnable", null);
        }

        /// <summary>Calls the most derived method of that name taking the argument, or none.</summary>
        internal static void Call(Component target, string name, object arg)
        {
            MethodInfo method = arg == null ? null : Find(target.GetType(), name, 1);
            object[] args = new[] { arg };
            if (method == null || !method.GetParameters()[0].ParameterType.IsInstanceOfType(arg))
            {
                method = Find(target.GetType(), name, 0);
                args = null;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo Find(Type type, string name, int parameterCount)
        {
            if (s_methods.TryGetValue((type, name, parameterCount), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount) found = m;
                }
            }
            s_methods[(type, name, parameterCount)] = found;
            return found;
        }
    }
}
