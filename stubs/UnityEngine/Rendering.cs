// Stand-in for the game engine's rendering side: Renderer, Material keywords, property blocks,
// shader property ids, ParticleSystem with the two modules that are set, and Gizmos. Nothing is drawn;
// the state is kept so it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Shader
    {
        private static readonly List<string> s_properties = new List<string>();

        /// <summary>
        /// Ids here count 0, 1, 2 in the order names are first asked for; Unity's ids can differ
        /// between runs.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!s_properties.Contains(name)) s_properties.Add(name);
            return s_properties.IndexOf(name);
        }
    }

    public class Material
    {
        private readonly HashSet<string> m_keywords = new HashSet<string>();

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => m_colors[nameID] = value;
        public Color GetColor(int nameID) => m_colors.TryGetValue(nameID, out Color c) ? c : default(Color);
    }

    public class Renderer : Component
    {
        private Material m_material;
        private readonly MaterialPropertyBlock m_block = new MaterialPropertyBlock();

        public Material material => m_material ?? (m_material = new Material());

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.m_colors.Clear();
            foreach (KeyValuePair<int, Color> pair in m_block.m_colors) properties.m_colors[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            GetPropertyBlock(m_block);
            foreach (KeyValuePair<int, Color> pair in properties.m_colors) m_block.m_colors[pair.Key] = pair.Value;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        private float m_rate;
        private Color m_startColor;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        /// <summary>
        /// Both arguments are ignored and isPlaying turns false at once; Unity also stops child
        /// systems when withChildren is true, and with StopEmittingAndClear it removes the live
        /// particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) => this.constant = constant;
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) => this.color = color;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) => m_system = system;

            public MinMaxCurve rateOverTime
            {
                get => new MinMaxCurve(m_system.m_rate);
                set => m_system.m_rate = value.constant;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) => m_system = system;

            public MinMaxGradient startColor
            {
                get => new MinMaxGradient(m_system.m_startColor);
                set => m_system.m_startColor = value.color;
            }
        }
    }

    /// <summary>Editor drawing: nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
