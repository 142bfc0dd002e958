// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T0>, lists of runtime
// listeners. On Instantiate the event is copied for the clone, its listeners on objects of the original
// hierarchy re-pointed at the clone's counterparts.
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase : StandIn.ICloneForInstantiate
    {
        private List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null) m_Calls.Add(call);
        }

        public void RemoveAllListeners() => m_Calls.Clear();

        /// <summary>The listeners to call now: a snapshot, without those whose target object was destroyed.</summary>
        protected IEnumerable<T> Calls<T>() where T : Delegate
            => m_Calls.ToArray().Where(c => !(c.Target is Object o) || o).Cast<T>();

        public object CloneFor(Func<object, object> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.m_Calls = m_Calls.Select(c => Delegate.Combine(c.GetInvocationList().Select(d => Repoint(d, remap)).ToArray())).ToList();
            return copy;
        }

        private static Delegate Repoint(Delegate d, Func<object, object> remap)
        {
            if (!(d.Target is Object target)) return d;
            object mapped = remap(target);
            return mapped == null || ReferenceEquals(mapped, target) ? d : Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void Invoke()
        {
            foreach (var call in Calls<UnityAction>()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls<UnityAction<T0>>()) call(arg0);
        }
    }
}
