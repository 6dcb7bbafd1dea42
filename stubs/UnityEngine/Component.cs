// Stand-in for the game engine's Component and MonoBehaviour: the owning object, look-ups on it and
// coroutines (yield return null, WaitForSeconds), resumed by the stand-in's frame loop.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(this, routine);
            co.Resume();
            if (!co.m_done) World.AddCoroutine(co);
            return co;
        }

        public void StopCoroutine(Coroutine co)
        {
            if (co != null) co.m_done = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour m_owner;
        private readonly IEnumerator m_routine;
        internal bool m_done;
        private float m_resumeAt;
        private int m_yieldFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        /// <summary>Runs to the next yield, unless it waits on this frame or on time.</summary>
        internal void Resume()
        {
            if (m_owner == null || !m_owner.gameObject.activeInHierarchy) m_done = true;
            if (m_done || m_yieldFrame == World.Frame || Time.time < m_resumeAt) return;
            if (!m_routine.MoveNext())
            {
                m_done = true;
                return;
            }
            m_yieldFrame = World.Frame;
            // Only WaitForSeconds delays the routine. Any other yielded value, including a nested
            // Coroutine, resumes on the next frame here, whereas Unity waits for a yielded
            // Coroutine to finish.
            m_resumeAt = m_routine.Current is WaitForSeconds wait ? Time.time + wait.m_seconds : 0f;
        }
    }
}
