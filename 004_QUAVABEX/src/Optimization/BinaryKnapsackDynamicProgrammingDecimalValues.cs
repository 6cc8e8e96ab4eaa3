/*
 * Solves the 0/1 knapsack with integer weights and decimal values by dynamic programming.
 * SolveInternal builds one row per element. Row i at index w holds the best value of a subset of
 * elements 0..i whose weights sum to exactly w, or 0 if no subset does. SolveForSingle takes the
 * best cell of the last row, and SolveForAllWeights takes every reachable weight. Both pass the
 * table to GetElements, which walks the rows backwards to recover the chosen elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;

namespace QUAVABEX.Optimization
{
   
   /// <summary>
   /// Binary knapsack implementation used for getting solution for utilization max, decimal values</summary>
   /// <typeparam name="T">Datatype</typeparam>
   public class BinaryKnapsackDynamicProgrammingDecimalValues<T>
   {
      private readonly Func<T, int> _getWeight;
      private readonly Func<T, decimal> _getValue;

      /// <summary>
      ///    Constructor. </summary>
      /// <param name="getWeight"> weight function. </param>
      /// <param name="getValue">  value function - higher values are considered as better.</param>
      public BinaryKnapsackDynamicProgrammingDecimalValues(
         Func<T, int> getWeight, Func<T, decimal> getValue)
      {
         _getWeight = getWeight ?? throw new ArgumentNullException(nameof(getWeight));
         _getValue = getValue ?? throw new ArgumentNullException(nameof(getValue));
      }

      /// <summary>
      /// Getting the solution for as single weight</summary>
      /// <param name="elements">The elements</param>
      /// <param name="maxWeight">The maximum weight</param>
      public Result SolveForSingle(
         IReadOnlyList<T> elements,
         int maxWeight)
      {
         var mem = SolveInternal(elements, maxWeight);
         // With no elements there are no rows, so an empty result with weight and value 0 is
         // returned instead of indexing an empty list.
         if (mem.Count == 0)
         {
            return new Result(new HashSet<T>(), 0, 0);
         }
         // Picks the highest value in the last row, and its index is the solution's exact weight.
         // Example: the row [0, 0, 5, 7] gives value 7 at weight 3. If every cell is 0,
         // GetElements returns an empty set.
         var (value, weight) = mem[mem.Count - 1].WithIndex().ArgMax(valWeight => valWeight.Item1);
         return new Result(GetElements(elements, mem, weight), weight, value);
      }
      
      /// <summary>
      /// Getting the solution for all weights</summary>
      /// <param name="elements">The elements</param>
      /// <param name="maxWeight">The maximum weight</param>
      public List<Result> SolveForAllWeights(
         IReadOnlyList<T> elements,
         int maxWeight)
      {
         var mem = SolveInternal(elements, maxWeight);
         if (mem.Count == 0)
         {
            return new List<Result>();
         }
         // Cells holding 0 are unreachable weights or weight 0, so each remaining index yields one
         // result whose weight is exactly that index.
         return mem[mem.Count - 1].WithIndex()
            .Where(valWeight => valWeight.Item1 > 0)
            .Select(valWeight => new Result(GetElements(elements, mem, valWeight.Item2), valWeight.Item2, valWeight.Item1))
            .ToList();
      }

      public readonly struct Result
      {
         public readonly ISet<T> Elements;
         public readonly int Weight;
         public readonly decimal Value;

         internal Result(ISet<T> elements, int weight, decimal value)
         {
            Elements = elements ?? throw new ArgumentNullException(nameof(elements));
            Weight = weight;
            Value = value;
         }
      }

      private List<decimal[]> SolveInternal(IReadOnlyCollection<T> elements, int maxWeight)
      {
         if (elements == null)
         {
            throw new ArgumentNullException(nameof(elements));
         }
         
         if (maxWeight < 0)
         {
            throw new ArgumentException("Max weight must be greater or equal than 0.", nameof(maxWeight));
         }

         // Values must be positive because 0 in the table marks an unreachable weight, and a
         // zero-value element could not be told apart from that.
         if (elements.Any(x => _getValue(x) <= 0))
         {
            throw new ArgumentException("All elements need to have a value of greater than 0.", nameof(elements));
         }

         // Positive weights keep remWeight below w, so each cell reads only lower indices of the
         // previous row.
         if (elements.Any(x => _getWeight(x) <= 0))
         {
            throw new ArgumentException("All elements need to have a weight of greater than 0.", nameof(elements));
         }

         var mem = new List<decimal[]>(elements.Count);
         foreach (var c in elements)
         {
            var prev = (mem.Count == 0 ? null : mem[mem.Count - 1]);
            // Index 0 stays 0 because the loop starts at 1. When maxWeight is 0, every row has
            // length 1 and holds only zeros.
            var cur = new decimal[maxWeight + 1];
            mem.Add(cur);
            foreach (var w in Enumerable.Range(1, maxWeight))
            {
               // valWoC is the best value at exactly w without c. For the first element there is
               // no previous row, so it is 0.
               var valWoC = prev != null ? prev[w] : 0;
               if(_getWeight(c) > w)
               {
                  cur[w] = valWoC;
                  continue;
               }

               var remWeight = w - _getWeight(c);

               // A remaining weight of 0 means c alone fills w exactly.
               var valRemWeight = remWeight == 0
                  ? 0
                  : (prev != null ? prev[remWeight] : 0);

               var val = valRemWeight + _getValue(c);

               // A nonzero remainder whose previous value is 0 cannot be reached, so c cannot
               // complete w. Example: with weights {2,3} and values {4,5}, row 1 at w=4 has a
               // remainder of 1 with value 0, so it keeps row 0's value of 0.
               if (remWeight != 0 && valRemWeight == 0)
               {
                  cur[w] = valWoC;
                  continue;
               }

               // On a tie the value without c is kept. GetElements relies on this.
               if (val > valWoC)
               {
                  cur[w] = val;
                  continue;
               }

               cur[w] = valWoC;
            }
         }

         return mem;
      }
      
      private ISet<T> GetElements(IReadOnlyList<T> elements, IReadOnlyList<decimal[]> mem, int weight)
      {
         // The table must have been built from these same elements, one row per element.
         if (elements.Count != mem.Count)
         {
            throw new ArgumentException("Number of elements in elements and mem does not match.");   
         }
         
         var retVal = new HashSet<T>();
         // A 0 cell means the weight is unreachable, so no elements are chosen.
         if (mem.Count > 0 && mem[mem.Count - 1][weight] == 0)
         {
            return retVal;
         }
         
         // The walk starts at the last row, and the current weight always equals the weight still
         // to be covered. Example: weights {2,3}, values {4,5}, weight 5. Row 1 holds 9 against 0
         // above, so element 1 is taken and 2 remains. Row 0 must then weigh exactly 2.
         for (var i = elements.Count - 1; i >= 0; i--)
         {
            if (weight < 0)
            {
               throw new Exception("Weights do not match, this should never happen --> implementation is buggy.");
            }

            if (weight == 0)
            {
               break;
            }

            // Row 0 has no row above to compare with, so the first element must cover all the
            // remaining weight.
            if (i == 0)
            {
               var elem = elements[i];
               if (_getWeight(elem) != weight)
               {
                  throw new Exception("Weights do not match, this should never happen --> implementation is buggy.");
               }
               
               retVal.Add(elem);
            }
            else
            {
               // The strict comparison matches the tie rule in SolveInternal. If the cell equals
               // the one above, element i was not needed.
               if (mem[i][weight] > mem[i - 1][weight])
               {
                  var elem = elements[i];
                  weight -= _getWeight(elem);
                  retVal.Add(elem);   
               }
            }
         }
         
         return retVal;
      }
   }
}
