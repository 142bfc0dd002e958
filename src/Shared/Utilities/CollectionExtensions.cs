using System;
using System.Collections.Generic;

namespace Shared.Utilities
{
    /// <summary>
    /// List searches that the collection interfaces lack.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Index of the first element that matches, or -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The element with the largest key; the first of them on a tie. Throws on an empty
        /// sequence.
        /// </summary>
        public static T MaxElement<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key) where TKey : IComparable<TKey>
        {
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException("The sequence is empty");
                }

                T best = enumerator.Current;
                TKey bestKey = key(best);
                while (enumerator.MoveNext())
                {
                    TKey currentKey = key(enumerator.Current);
                    if (currentKey.CompareTo(bestKey) > 0)
                    {
                        best = enumerator.Current;
                        bestKey = currentKey;
                    }
                }
                return best;
            }
        }
    }
}
