using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAVABEX.Optimization
{
    /// <summary>
    /// 0/1-Knapsack mit ganzzahligen Gewichten und double-Werten; rechnet mit
    /// <see cref="BinaryKnapsackDynamicProgrammingDecimalValues{T}"/> auf den in decimal
    /// gewandelten Werten.
    /// </summary>
    public class BinaryKnapsackDynamicProgrammingDoubleValues<T>
    {
        private readonly BinaryKnapsackDynamicProgrammingDecimalValues<T> _solver;

        /// <param name="getWeight"> weight function. </param>
        /// <param name="getValue">  value function - higher values are considered as better.</param>
        public BinaryKnapsackDynamicProgrammingDoubleValues(Func<T, int> getWeight, Func<T, double> getValue)
        {
            if (getValue == null) throw new ArgumentNullException(nameof(getValue));
            _solver = new BinaryKnapsackDynamicProgrammingDecimalValues<T>(getWeight, x => (decimal)getValue(x));
        }

        public Result SolveForSingle(IReadOnlyList<T> elements, int maxWeight)
        {
            return new Result(_solver.SolveForSingle(elements, maxWeight));
        }

        public List<Result> SolveForAllWeights(IReadOnlyList<T> elements, int maxWeight)
        {
            return _solver.SolveForAllWeights(elements, maxWeight).Select(r => new Result(r)).ToList();
        }

        public readonly struct Result
        {
            public readonly ISet<T> Elements;
            public readonly int Weight;
            public readonly double Value;

            internal Result(BinaryKnapsackDynamicProgrammingDecimalValues<T>.Result result)
            {
                Elements = result.Elements;
                Weight = result.Weight;
                Value = (double)result.Value;
            }
        }
    }
}
