// Stand-in for the update loop of the LeanTween plug-in: every running tween is advanced once a frame, after
// LateUpdate (StandIn.Runtime.FrameDone), by Time.deltaTime. Not a Unity API.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn.Tweening
{
    public enum LoopMode { None, Restart, PingPong }

    /// <summary>One running tween: delay, duration, easing, loops; what it changes is given by the plug-in.</summary>
    public abstract class TweenCore
    {
        internal GameObject m_owner;      // stops when destroyed (null: no owner)
        internal float m_duration, m_delay, m_elapsed;
        internal Func<float, float> m_ease = Easing.Linear;
        internal LoopMode m_loop;
        internal int m_passesLeft;        // further passes after this one; -1 = forever
        internal bool m_forward = true, m_started, m_finished;
        internal Action m_begin;          // reads the start values when the tween starts
        internal Action<float> m_apply;   // applies an eased ratio (0..1, may overshoot)

        internal void Start(GameObject owner, float duration)
        {
            m_owner = owner;
            m_duration = Math.Max(0f, duration);
            TweenRunner.Add(this);
        }

        internal void SetLoop(LoopMode mode, int loops)
        {
            m_loop = mode;
            m_passesLeft = loops < 0 ? -1 : Math.Max(0, (mode == LoopMode.PingPong ? 2 * loops : loops) - 1);
        }

        internal void Tick()
        {
            if (m_finished) return;
            if (!ReferenceEquals(m_owner, null) && !m_owner) { m_finished = true; return; }
            float dt = Time.deltaTime;
            if (m_delay > 0)
            {
                m_delay -= dt;
                if (m_delay > 0) return;
                dt = -m_delay;
                m_delay = 0;
            }
            if (!m_started)
            {
                m_started = true;
                m_begin?.Invoke();
            }
            m_elapsed += dt;
            while (true)
            {
                float ratio = m_duration <= 0 ? 1f : Math.Min(1f, m_elapsed / m_duration);
                m_apply?.Invoke(m_ease(m_forward ? ratio : 1f - ratio));
                if (m_finished || ratio < 1f) return;
                if (m_loop == LoopMode.None || m_passesLeft == 0)
                {
                    m_finished = true;
                    return;
                }
                if (m_passesLeft > 0) m_passesLeft--;
                if (m_loop == LoopMode.PingPong) m_forward = !m_forward;
                m_elapsed = m_duration <= 0 ? 0 : m_elapsed - m_duration;
                if (m_elapsed <= 0) return;
            }
        }
    }

    public static class TweenRunner
    {
        private static readonly List<TweenCore> s_tweens = new List<TweenCore>();

        /// <summary>
        /// LeanTween steps its tweens from the Update of its own object; this stub steps them once
        /// after every LateUpdate instead.
        /// </summary>
        static TweenRunner() => Runtime.FrameDone += TickAll;

        internal static void Add(TweenCore t) => s_tweens.Add(t);

        /// <summary>Stops the tweens that match (no completion callback).</summary>
        internal static int Stop(Func<TweenCore, bool> which)
        {
            int n = 0;
            foreach (var t in s_tweens)
                if (!t.m_finished && which(t)) { t.m_finished = true; n++; }
            return n;
        }

        private static void TickAll()
        {
            foreach (var t in s_tweens.ToArray())
            {
                try { t.Tick(); }
                catch (Exception e)
                {
                    t.m_finished = true;
                    Debug.LogException(e);
                }
            }
            s_tweens.RemoveAll(t => t.m_finished);
        }

        // ---- alpha of a UI Graphic / SpriteRenderer (color) or CanvasGroup (alpha), found by reflection --

        private static MemberInfo AlphaMember(Component c, out bool isColor)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
            var t = c.GetType();
            isColor = true;
            MemberInfo m = (MemberInfo)t.GetProperty("color", flags) ?? t.GetField("color", flags);
            if (m != null && Type(m) == typeof(Color)) return m;
            isColor = false;
            m = (MemberInfo)t.GetProperty("alpha", flags) ?? t.GetField("alpha", flags);
            return m != null && Type(m) == typeof(float) ? m : null;
        }

        private static System.Type Type(MemberInfo m) => m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;

        /// <summary>A getter/setter of the object's alpha, or null when it has nothing that shows one.</summary>
        internal static (Func<float> get, Action<float> set)? AlphaOf(GameObject go)
        {
            (Component c, MemberInfo m, bool isColor) found = default;
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is Transform) continue;
                var m = AlphaMember(c, out bool isColor);
                if (m != null && (found.m == null || isColor && !found.isColor)) found = (c, m, isColor);
            }
            if (found.m == null) return null;
            var (comp, member, color) = found;
            object Get() => member is PropertyInfo p ? p.GetValue(comp) : ((FieldInfo)member).GetValue(comp);
            void Set(object v) { if (member is PropertyInfo p) p.SetValue(comp, v); else ((FieldInfo)member).SetValue(comp, v); }
            if (!color) return (() => (float)Get(), a => Set(a));
            return (() => ((Color)Get()).a, a => { var col = (Color)Get(); col.a = a; Set(col); });
        }
    }

    /// <summary>Easing curves by name (InQuad, OutCubic, ...); unknown names are linear.</summary>
    public static class Easing
    {
        public static float Linear(float t) => t;

        private static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        public static Func<float, float> Get(string name)
        {
            const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f, pi = (float)Math.PI;
            static float Pow(float x, float p) => (float)Math.Pow(x, p);
            switch (name)
            {
                case "InQuad": return t => t * t;
                case "OutQuad": return t => t * (2 - t);
                case "InOutQuad": return t => t < 0.5f ? 2 * t * t : 1 - Pow(-2 * t + 2, 2) / 2;
                case "InCubic": return t => t * t * t;
                case "OutCubic": return t => 1 - Pow(1 - t, 3);
                case "InOutCubic": return t => t < 0.5f ? 4 * t * t * t : 1 - Pow(-2 * t + 2, 3) / 2;
                case "InSine": return t => 1 - (float)Math.Cos(t * pi / 2);
                case "OutSine": return t => (float)Math.Sin(t * pi / 2);
                case "InOutSine": return t => -((float)Math.Cos(pi * t) - 1) / 2;
                case "InBack": return t => c3 * t * t * t - c1 * t * t;
                case "OutBack": return t => 1 + c3 * Pow(t - 1, 3) + c1 * Pow(t - 1, 2);
                case "InOutBack":
                    return t => t < 0.5f ? Pow(2 * t, 2) * ((c2 + 1) * 2 * t - c2) / 2
                                         : (Pow(2 * t - 2, 2) * ((c2 + 1) * (t * 2 - 2) + c2) + 2) / 2;
                case "OutElastic":
                    return t => t <= 0 ? 0 : t >= 1 ? 1 : Pow(2, -10 * t) * (float)Math.Sin((t * 10 - 0.75f) * 2 * pi / 3) + 1;
                case "OutBounce": return Bounce;
                case "InBounce": return t => 1 - Bounce(1 - t);
                default: return Linear;
            }
        }
    }
}
