// Stand-in for UnityEngine's effects and animation: ParticleSystem (Play/Stop/isPlaying over game time; the
// main and colorOverLifetime modules write through to the system, as Unity's do), MinMaxGradient, Gradient,
// GradientColorKey, GradientAlphaKey, and Animator (holds the state last played). Nothing
// is shown.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_colorKeys.Clone(); set => m_colorKeys = (GradientColorKey[])value.Clone(); }

        internal Gradient Copy() => new Gradient { m_colorKeys = m_colorKeys, m_alphaKeys = m_alphaKeys };
    }

    public class ParticleSystem : Component
    {
        private float m_duration = 5f;
        private bool m_loop = true;
        private MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        private MinMaxGradient m_colorOverLifetime = new MinMaxGradient(new Gradient());
        private bool m_playing, m_paused;
        private float m_startedAt;

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        /// <summary>Playing from Play until Stop, or until the duration has passed when not looping.</summary>
        public bool isPlaying => m_playing && !m_paused && (m_loop || Time.time - m_startedAt < m_duration);

        public void Play(bool withChildren = true)
        {
            if (!m_paused || !m_playing) m_startedAt = Time.time;
            m_playing = true;
            m_paused = false;
            if (withChildren) foreach (var ps in Children()) ps.Play(false);
        }

        public void Stop(bool withChildren = true)
        {
            m_playing = m_paused = false;
            if (withChildren) foreach (var ps in Children()) ps.Stop(false);
        }

        private IEnumerable<ParticleSystem> Children()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) yield return ps;
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }

            /// <summary>
            /// This stub stores a new duration at any time; Unity does not allow setting duration
            /// while the system is playing.
            /// </summary>
            public float duration { get => m_system.m_duration; set => m_system.m_duration = value; }
            public MinMaxGradient startColor { get => m_system.m_startColor.Copy(); set => m_system.m_startColor = value.Copy(); }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_system;
            internal ColorOverLifetimeModule(ParticleSystem system) { m_system = system; }

            /// <summary>Reading gives a copy (its gradient too) and writing stores a copy, as Unity's native modules do.</summary>
            public MinMaxGradient color { get => m_system.m_colorOverLifetime.Copy(); set => m_system.m_colorOverLifetime = value.Copy(); }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }

            public Color color { get; set; }
            public Gradient gradient { get; set; }

            internal MinMaxGradient Copy() => new MinMaxGradient { color = color, gradient = gradient?.Copy() };

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>Stand-in (not a Unity API): the state last passed to Play, or null.</summary>
        public string playedState { get; private set; }

        /// <summary>
        /// The layer and normalizedTime are ignored, and the name is not checked against any state;
        /// Unity starts that state on the given layer at the given time.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => playedState = stateName;
    }
}
