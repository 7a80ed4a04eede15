/*
 * Extension helpers for comparers and dictionaries. ToReverse wraps a comparer in the nested
 * ReverseComparer, which swaps the two arguments it receives. TryGetValueOrDefault returns the
 * stored value, or a fallback when the key is missing, instead of throwing.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace EvnoTec.Windows
{
    public static class CollectionsExtensions
    {
        [PublicAPI, NotNull]
        public static Comparer<T> ToReverse<T>([NotNull] this IComparer<T> comparer)
        {
            return new ReverseComparer<T>(comparer);
        }

        [PublicAPI]
        [CanBeNull]
        public static TValue TryGetValueOrDefault<TKey, TValue>([NotNull] this IDictionary<TKey, TValue> dictionary,
                                                                TKey key)
        {
            // The fallback is default(TValue), for example 0 for int, so a stored 0 and a missing
            // key give the same result.
            return dictionary.TryGetValueOrDefault(key, default(TValue));
        }

        [PublicAPI]
        [CanBeNull]
        public static TValue TryGetValueOrDefault<TKey, TValue>([NotNull] this IDictionary<TKey, TValue> dictionary,
                                                                TKey key,
                                                                [CanBeNull]
                                                                TValue defaultValue)
        {
            TValue result;
            return dictionary.TryGetValue(key, out result)
                       ? result
                       : defaultValue;
        }

        /// <summary>
        /// Inverts any order by calling the wrapped comparer with its arguments swapped.
        /// </summary>
        internal sealed class ReverseComparer<T> : Comparer<T>
        {
            [NotNull]
            public IComparer<T> Comparer { get; }

            public ReverseComparer([CanBeNull] IComparer<T> comparer)
            {
                // A null comparer falls back to Comparer<T>.Default, so reversing the natural
                // order needs no explicit comparer.
                Comparer = comparer ?? Comparer<T>.Default;
            }

            public override int Compare(T x, T y)
            {
                // Example: if the inner comparer returns -1 for (1, 2), Compare(1, 2) returns
                // inner(2, 1), which is 1, so 2 sorts before 1.
                return Comparer.Compare(y, x);
            }
        }
    }
}
