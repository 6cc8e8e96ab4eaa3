/*
 * Extension methods over sequences. They tag elements with first/last flags or indexes, pair them
 * with computed values, batch, split and filter them, check whether all elements agree, and
 * generate permutations. The permutation methods share one path: ToFactorialNumberSystem turns an
 * integer Lehmer code into per-position indexes, and Permute uses these to pick elements one at a
 * time from a shrinking list. Factorial bounds the codes, which caps permuted collections at 12
 * elements. The tagging and Select-based methods are lazy, while Batch, SplitBy and Remove read
 * the whole source before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace QUAVABEX.Collections
{
    [PublicAPI]
    public static class EnumerableTools {
        /// <summary>
        /// The flag is true only for the element at index 0.
        /// </summary>
        public static IEnumerable<Tuple<TSource, bool>> WithIsFirst<TSource>(this IEnumerable<TSource> enumerable) =>
            enumerable.Select((e, idx) => new Tuple<TSource, bool>(e, idx == 0));

        public static IEnumerable<Tuple<TSource, bool>> WithIsLast<TSource>(this IEnumerable<TSource> enumerable) {
            // Reads one element ahead: each element is marked last when the MoveNext after it
            // fails.
            using (var enumerator = enumerable.GetEnumerator()) {
                // An empty source yields nothing.
                if (!enumerator.MoveNext()) yield break;

                // Tuple constructor arguments are evaluated left to right, so Current is captured
                // before MoveNext advances; for [a, b] this yields (a, false) then (b, true).
                Tuple<TSource, bool> Next() => new Tuple<TSource, bool>(enumerator.Current, !enumerator.MoveNext());

                Tuple<TSource, bool> current;
                // The loop stops right after yielding the element whose lookahead found no
                // successor, so MoveNext is not called again after it returns false.
                do {
                    current = Next();
                    yield return current;
                } while (!current.Item2);
            }
        }

        public static IEnumerable<Tuple<TSource, bool, bool>> WithIsFirstAndIsLast<TSource>(
            this IEnumerable<TSource> enumerable) {
            using (var enumerator = enumerable.GetEnumerator()) {
                if (!enumerator.MoveNext()) yield break;

                var first = true;

                Tuple<TSource, bool, bool> Next() =>
                    new Tuple<TSource, bool, bool>(enumerator.Current, first, !enumerator.MoveNext());

                Tuple<TSource, bool, bool> current;
                do {
                    current = Next();

                    // first is cleared only after Next has read it, so only the first tuple
                    // carries true; a single element yields (x, true, true).
                    first = false;
                    yield return current;
                } while (!current.Item3);
            }
        }

        public static IEnumerable<Tuple<TSource, int>> WithIndex<TSource>(this IEnumerable<TSource> enumerable) =>
            enumerable.Select((e, idx) => new Tuple<TSource, int>(e, idx));

        /// <summary>
        /// Numbering starts at startIndex; for example, startIndex 1 tags [a, b] as (a, 1), (b, 2).
        /// </summary>
        public static IEnumerable<Tuple<TSource, int>> WithIndex<TSource>(this IEnumerable<TSource> enumerable,
            int startIndex) =>
            enumerable.Select((e, idx) => new Tuple<TSource, int>(e, idx + startIndex));

        /// <summary>
        /// The selector runs once per element each time the result is enumerated.
        /// </summary>
        public static IEnumerable<Tuple<TSource, TAdditional>> SelectTuple<TSource, TAdditional>(
            this IEnumerable<TSource> enumerable, Func<TSource, TAdditional> selector) =>
            enumerable.Select(x => new Tuple<TSource, TAdditional>(x, selector(x)));

        /// <summary>
        /// Both selectors run for each element, selector1 before selector2.
        /// </summary>
        public static IEnumerable<Tuple<TSource, TAdditional1, TAdditional2>> SelectTuple<TSource, TAdditional1,
            TAdditional2>(
            this IEnumerable<TSource> enumerable, Func<TSource, TAdditional1> selector1,
            Func<TSource, TAdditional2> selector2) =>
            enumerable.Select(x => new Tuple<TSource, TAdditional1, TAdditional2>(x, selector1(x), selector2(x)));

        /// <summary>
        /// Turn an enumerable into a collection of collections (batches) of the size (or less) you specify.
        /// </summary>
        public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> thiz, int batchSize) {
            if (batchSize <= 0)
                throw new ArgumentException("Must be greater than 0.", nameof(batchSize));

            // Batches are collected eagerly into a linked list, so the whole source is read before
            // anything is returned; each batch is a List.
            var result = new LinkedList<IEnumerable<TSource>>();

            var batch = new List<TSource>(batchSize);

            foreach (var e in thiz) {
                // A full batch is stored only when the next element arrives, so no empty trailing
                // batch is produced: 5 elements with size 2 give batches of 2, 2 and 1, and an
                // empty source gives none.
                if (batch.Count == batchSize) {
                    result.AddLast(batch);
                    batch = new List<TSource>(batchSize);
                }

                batch.Add(e);
            }

            if (batch.Count > 0) {
                result.AddLast(batch);
            }

            return result;
        }

        /// <summary>
        /// Split a collection into two based on the predicate given. One of the returned collections is guaranteed
        /// to contain all elements matching the predicate and the other all that does not match.
        /// The order of elements is preserved.
        ///
        /// This is a buffering execution - i.e. no values are returned until all values in the sequence have been evaluated.
        /// </summary>
        public static Tuple<ICollection<T>, ICollection<T>> SplitBy<T>(this IEnumerable<T> thiz, Predicate<T> predicate) {
            if (thiz == null) throw new ArgumentNullException(nameof(thiz));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            // Copying to an array makes the source enumerate once, so the count and the split loop
            // see the same elements.
            thiz = thiz.ToArray();

            var count = thiz.Count();
            ICollection<T> matched;
            ICollection<T> unmatched;
            // Below 10,000 elements the results are Lists, otherwise LinkedLists; either way Item1
            // holds the matches and Item2 the rest.
            if (count < 10_000) {
                matched = new List<T>();
                unmatched = new List<T>();
            }
            else {
                matched = new LinkedList<T>();
                unmatched = new LinkedList<T>();
            }

            foreach (var e in thiz) {
                (predicate(e)?matched:unmatched).Add(e);
            }
            return Tuple.Create(matched, unmatched);
        }

        /// <summary>
        /// Return a collection not containing elements the predicate matches.
        ///
        /// This is a buffering execution - i.e. no values are returned until all values in the sequence have been evaluated.
        /// </summary>
        public static ICollection<T> Remove<T>(this IEnumerable<T> thiz, Predicate<T> predicate, out int removedCount) {
            if (thiz == null) throw new ArgumentNullException(nameof(thiz));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            thiz = thiz.ToArray();

            ICollection<T> result;
            // Same List-or-LinkedList threshold as SplitBy.
            if (thiz.Count() < 10_000) result = new List<T>();
            else result = new LinkedList<T>();

            removedCount = 0;

            foreach (var e in thiz) {
                // removedCount counts the elements the predicate matched and left out of result.
                if (predicate(e)) removedCount++;
                else result.Add(e);
            }
            return result;
        }

        /// <summary>
        /// Return a collection not containing elements the predicate matches.
        ///
        /// This is a buffering execution - i.e. no values are returned until all values in the sequence have been evaluated.
        /// </summary>
        public static ICollection<T> Remove<T>(this IEnumerable<T> thiz, Predicate<T> predicate, out bool removed) {
            var result = Remove(thiz, predicate, out int removedCount);
            // removed is true when at least one element matched.
            removed = removedCount > 0;
            return result;
        }

        public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> thiz, T element)
        {
          // The element is wrapped in a one-item array so it is appended lazily after thiz.
          return thiz.Concat(new[] { element });
        }

        /// <summary>
        /// A null argument is treated as an empty sequence; when one side is null the other is
        /// returned as it is.
        /// </summary>
        public static IEnumerable<T> ConcatNullAsEmpty<T>(this IEnumerable<T> first, IEnumerable<T> second) {
          if (first == null) {
            if (second == null) {
              return Enumerable.Empty<T>();
            }
            else {
              return second;
            }
          }
          else {
            if (second == null) {
              return first;
            }
            else {
              return first.Concat(second);
            }
          }
        }

        public static bool AllEqual<SourceT>(this IEnumerable<SourceT> thiz) =>
            thiz.AllEqual(EqualityComparer<SourceT>.Default);

        public static bool AllEqual<SourceT>(this IEnumerable<SourceT> thiz, IEqualityComparer<SourceT> equalityComparer) {
            if (equalityComparer == null) throw new ArgumentNullException(nameof(equalityComparer));
            return thiz.AllEqual((x, y) => equalityComparer.Equals(x, y));
        }

        public static bool AllEqual<SourceT>(this IEnumerable<SourceT> thiz, Func<SourceT, SourceT, bool> areSame) {
            if (thiz == null) throw new ArgumentNullException(nameof(thiz));
            if (areSame == null) throw new ArgumentNullException(nameof(areSame));

            // Each later element is compared with the first, because prev is set only once. An
            // empty or one-element sequence counts as all equal, and the loop stops at the first
            // mismatch.
            var first = true;
            SourceT prev = default;
            foreach (var element in thiz) {
                if (first) {
                    prev = element;
                    first = false;
                    continue;
                }

                if (!areSame(prev, element)) return false;
            }

            return true;
        }

        public static bool AllEqual<SourceT, ProjectionT>(this IEnumerable<SourceT> thiz, Func<SourceT, ProjectionT> projection) =>
            thiz.AllEqual(projection, EqualityComparer<ProjectionT>.Default);

        public static bool AllEqual<SourceT, ProjectionT>(this IEnumerable<SourceT> thiz, Func<SourceT, ProjectionT> projection,
            IEqualityComparer<ProjectionT> equalityComparer) {
            if (thiz == null) throw new ArgumentNullException(nameof(thiz));
            if (projection == null) throw new ArgumentNullException(nameof(projection));
            if (equalityComparer == null) throw new ArgumentNullException(nameof(equalityComparer));

            var first = true;
            ProjectionT prev = default;
            foreach (var element in thiz) {
                if (first) {
                    // The first element's projection is computed once and reused; each later
                    // element is projected once.
                    prev = projection(element);
                    first = false;
                    continue;
                }
                
                if (!equalityComparer.Equals(prev, projection(element))) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns n! from a table for 0 to 12. 13! would exceed int.MaxValue, so larger inputs
        /// throw instead of overflowing.
        /// </summary>
        private static int Factorial(int value)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(nameof(value), "Factorial of negative numbers are not defined.");
            if (value >= 13)
                throw new ArgumentOutOfRangeException(nameof(value), "Factorial of 13 or above exceeds the maximum integer value.");

            switch (value)
            {
                case 0:  return 1;
                case 1:  return 1;
                case 2:  return 2;
                case 3:  return 6;
                case 4:  return 24;
                case 5:  return 120;
                case 6:  return 720;
                case 7:  return 5040;
                case 8:  return 40320;
                case 9:  return 362880;
                case 10: return 3628800;
                case 11: return 39916800;
                case 12: return 479001600;

                // Unreachable, since the range checks above admit only 0 to 12.
                default:
                    throw new Exception("It is impossible to reach this code!");
            }
        }

        /// <summary>
        /// Yields all n! orderings, one per Lehmer code from 0 to n!-1; code 0 keeps the original
        /// order, and an empty collection gives one empty array. Factorial runs when the method is
        /// called, so more than 12 elements throws at once.
        /// </summary>
        public static IEnumerable<T[]> AllPermutations<T>(this IReadOnlyCollection<T> list) =>
          Enumerable.Range(0, Factorial(list.Count))
          .Select(i => Permute(list, i))
          ;

        /// <summary>
        /// Same as AllPermutations, but pairs each array with the Lehmer code that Permute used to
        /// build it.
        /// </summary>
        public static IEnumerable<Tuple<T[], int>> AllPermutationsWithCode<T>(this IReadOnlyCollection<T> list) =>
          Enumerable.Range(0, Factorial(list.Count))
          .Select(i => Tuple.Create(Permute(list, i), i))
          ;

        public static int[] ToFactorialNumberSystem(this int number, int digits)
        {
          if (number < 0)
            throw new ArgumentOutOfRangeException(nameof(number), "It is not supported to convert negative numbers to the factorial number system.");

          // Valid numbers run from 0 to digits!-1; for example, 3 digits accept 0 to 5.
          if (Factorial(digits) <= number)
            throw new ArgumentOutOfRangeException(nameof(number), $"The number is larger than the factorial number system of {digits} digits can represent.");

          var result = new int[digits];
          int depth = 2; // First element will have a mod by 2

          // Positions are filled from second-to-last back to first with bases 2, 3, 4 and so on.
          // result[i] therefore stays below digits - i, the size of the list Permute picks from at
          // that step, and the last position stays 0. Example: number 3 with 3 digits gives 3 % 2
          // = 1 at i=1, then 1 % 3 = 1 at i=0, so [1, 1, 0].
          for (var i = digits - 2; 0 <= i; --i) {
            result[i] = number % depth;
            number /= depth;
            depth++;
          }

          return result;
        }

        //
        // Summary:
        //     The ToFactorialNumberSystem above returns the representation in the order that allows
        //     implementing this method. Simply use that representation for count and you are
        //     basically done.
        public static int[] PermuteIdx(int count, int lehmerCode) {
          // Gives the permutation of the indexes 0 to count-1 for that code; count 3 and code 3
          // give [1, 2, 0].
          var idx = Enumerable.Range(0, count).ToArray();
          return Permute(idx, lehmerCode);
        }

        public static T[] Permute<T>(this IEnumerable<T> sequence, int lehmerCode) {
          // Copying into a List means RemoveAt below leaves the caller's sequence untouched.
          var list = sequence.ToList();

          var fne = ToFactorialNumberSystem(lehmerCode, list.Count);
          var result = new T[list.Count];

          int resultIdx = 0;
          // Each digit picks an element from the remaining list, which is then removed, so every
          // element is used exactly once. Example: [a, b, c] with code 3 takes b, then c from [a,
          // c], then a, giving [b, c, a].
          foreach (var i in fne) {
            result[resultIdx++] = list[i];
            list.RemoveAt(i);
          }

          return result;
        }
    }
}
