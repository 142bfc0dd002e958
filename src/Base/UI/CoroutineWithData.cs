using System.Collections;
using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// Runs a coroutine on an owner and keeps the last value of type T it yielded, so a caller can
    /// wait for Coroutine and then read result.
    /// </summary>
    public class CoroutineWithData<T>
    {
        public Coroutine Coroutine { get; private set; }

        /// <summary>
        /// The last value of type T the coroutine yielded; default until it yields one.
        /// </summary>
        public T result;

        private readonly IEnumerator m_target;

        public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
        {
            m_target = target;
            Coroutine = owner.StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            while (m_target.MoveNext())
            {
                // Other yields, such as nested coroutines and waits, are passed on to run as
                // usual.
                if (m_target.Current is T value)
                {
                    result = value;
                }
                yield return m_target.Current;
            }
        }
    }
}
