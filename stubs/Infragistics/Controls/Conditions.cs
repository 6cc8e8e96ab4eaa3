// Stand-in for Infragistics WPF (Infragistics.Windows.Controls conditions), written for this
// project from its callers: comparison conditions and groups of them joined by And/Or.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Infragistics.Windows.Controls
{
    public enum LogicalOperator
    {
        And,
        Or
    }

    public enum ComparisonOperator
    {
        Equals,
        NotEquals,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        Contains,
        DoesNotContain,
        StartsWith,
        DoesNotStartWith,
        EndsWith,
        DoesNotEndWith,
        Like,
        NotLike
    }

    /// <summary>A condition a value meets or not.</summary>
    public interface ICondition
    {
        bool IsMatch(object value);
    }

    /// <summary>Compares a value with CompareValue; texts compare case-insensitively.</summary>
    public class ComparisonCondition : ICondition
    {
        public ComparisonCondition() { }

        public ComparisonCondition(ComparisonOperator op, object compareValue)
        {
            Operator = op;
            Value = compareValue;
        }

        public ComparisonOperator Operator { get; set; }

        public object Value { get; set; }

        public bool IsMatch(object value)
        {
            switch (Operator)
            {
                case ComparisonOperator.Contains:
                    return Text(value).IndexOf(Text(Value), StringComparison.CurrentCultureIgnoreCase) >= 0;
                case ComparisonOperator.DoesNotContain:
                    return Text(value).IndexOf(Text(Value), StringComparison.CurrentCultureIgnoreCase) < 0;
                case ComparisonOperator.StartsWith:
                    return Text(value).StartsWith(Text(Value), StringComparison.CurrentCultureIgnoreCase);
                case ComparisonOperator.DoesNotStartWith:
                    return !Text(value).StartsWith(Text(Value), StringComparison.CurrentCultureIgnoreCase);
                case ComparisonOperator.EndsWith:
                    return Text(value).EndsWith(Text(Value), StringComparison.CurrentCultureIgnoreCase);
                case ComparisonOperator.DoesNotEndWith:
                    return !Text(value).EndsWith(Text(Value), StringComparison.CurrentCultureIgnoreCase);
                case ComparisonOperator.Like:
                    return Like(Text(value), Text(Value));
                case ComparisonOperator.NotLike:
                    return !Like(Text(value), Text(Value));
            }
            int? comparison = Compare(value, Value);
            switch (Operator)
            {
                case ComparisonOperator.Equals: return comparison == 0;
                case ComparisonOperator.NotEquals: return comparison != 0;
                case ComparisonOperator.LessThan: return comparison < 0;
                case ComparisonOperator.LessThanOrEqualTo: return comparison <= 0;
                case ComparisonOperator.GreaterThan: return comparison > 0;
                case ComparisonOperator.GreaterThanOrEqualTo: return comparison >= 0;
                default: return false;
            }
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

        /// <summary>Wildcards: * any text, ? one character.</summary>
        private static bool Like(string text, string pattern)
        {
            var regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>Null sorts first; values of different types are compared after converting the other to the value's type.</summary>
        private static int? Compare(object left, object right)
        {
            if (left == null || right == null)
                return left == null && right == null ? 0 : left == null ? -1 : 1;
            if (left is string || right is string)
                return string.Compare(Text(left), Text(right), StringComparison.CurrentCultureIgnoreCase);
            if (left is IComparable comparable)
            {
                try
                {
                    var converted = right.GetType() == left.GetType() ? right : Convert.ChangeType(right, left.GetType(), CultureInfo.CurrentCulture);
                    return comparable.CompareTo(converted);
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    return null;
                }
            }
            return Equals(left, right) ? 0 : (int?)null;
        }
    }

    /// <summary>Conditions joined with LogicalOperator; a group is itself a condition.</summary>
    public class ConditionGroup : ObservableCollection<ICondition>, ICondition
    {
        public LogicalOperator LogicalOperator { get; set; }

        public bool IsMatch(object value)
        {
            if (Count == 0)
                return true;
            return LogicalOperator == LogicalOperator.And ? this.All(c => c.IsMatch(value)) : this.Any(c => c.IsMatch(value));
        }
    }
}
