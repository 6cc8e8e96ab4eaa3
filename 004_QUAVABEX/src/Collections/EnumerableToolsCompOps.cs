using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace QUAVABEX.Collections
{
    /// <summary>
    /// Selection of the element with the largest or smallest key. Ties keep the first such element.
    /// </summary>
    [PublicAPI]
    public static class EnumerableToolsCompOps
    {
        public static TSource ArgMax<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) =>
            ArgBest(source, keySelector, 1, true);

        public static TSource ArgMin<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) =>
            ArgBest(source, keySelector, -1, true);

        public static TSource ArgMaxOrDefault<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) =>
            ArgBest(source, keySelector, 1, false);

        public static TSource ArgMinOrDefault<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) =>
            ArgBest(source, keySelector, -1, false);

        private static TSource ArgBest<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector, int sign, bool throwIfEmpty)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            var comparer = Comparer<TKey>.Default;
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    if (throwIfEmpty) throw new InvalidOperationException("Sequence contains no elements");
                    return default;
                }

                var best = enumerator.Current;
                var bestKey = keySelector(best);
                while (enumerator.MoveNext())
                {
                    var key = keySelector(enumerator.Current);
                    if (sign * comparer.Compare(key, bestKey) > 0)
                    {
                        best = enumerator.Current;
                        bestKey = key;
                    }
                }

                return best;
            }
        }
    }
}
