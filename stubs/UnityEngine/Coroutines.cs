// Stand-in for UnityEngine's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, WaitUntil ...,
// AsyncOperation): StandIn.Runtime resumes a coroutine when what it yielded is ready.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly object NextFrame = new object();
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_waiting;
        internal int m_yieldFrame;
        internal float m_yieldTime, m_yieldRealtime;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_root = routine;
            m_methodName = methodName;
            m_stack.Push(routine);
        }

        internal void Finish() => m_done = true;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        private float m_until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // Since realtimeSinceStartup here is stepped unscaled time, this wait ends after
                // that many seconds of runtime steps, not of wall-clock time as in Unity.
                if (m_until < 0) m_until = Time.realtimeSinceStartup + waitTime;
                return Time.realtimeSinceStartup < m_until;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_done;
        public bool isDone => m_done;
    }
}
