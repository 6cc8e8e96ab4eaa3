// Stand-in for Infragistics WPF (Infragistics.Windows.DataPresenter cross-field record filters),
// written for this project from its callers: conditions on several fields of a record, joined in
// groups with And/Or. A record passes a layout when it meets the layout's group.
using System.Collections.ObjectModel;
using System.Linq;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>A condition over the fields of a data item.</summary>
    public abstract class CrossFieldRecordFilterBase
    {
        /// <summary>Whether the data item (shown with the layout's fields) meets the condition.</summary>
        public abstract bool IsMatch(FieldLayout layout, object dataItem);

        /// <summary>A copy; deep also copies the filters of a group.</summary>
        public abstract CrossFieldRecordFilterBase Clone(bool deep);
    }

    /// <summary>Compares the value of one field with Operand.</summary>
    public class CrossFieldRecordFilter : CrossFieldRecordFilterBase
    {
        private string _fieldName;

        public CrossFieldRecordFilter() { }

        public CrossFieldRecordFilter(Field field)
        {
            Field = field;
        }

        public Field Field { get; set; }

        public string FieldName
        {
            get { return Field?.Name ?? _fieldName; }
            set { _fieldName = value; }
        }

        public ComparisonOperator Operator { get; set; }

        public object Operand { get; set; }

        public override bool IsMatch(FieldLayout layout, object dataItem)
        {
            var field = Field ?? layout?.Fields[FieldName] ?? new Field(FieldName);
            return new ComparisonCondition(Operator, Operand).IsMatch(field.GetValue(dataItem));
        }

        public override CrossFieldRecordFilterBase Clone(bool deep)
        {
            return new CrossFieldRecordFilter { Field = Field, FieldName = FieldName, Operator = Operator, Operand = Operand };
        }
    }

    /// <summary>Filters joined with LogicalOperator; an empty group lets every record pass.</summary>
    public class CrossFieldRecordFilterGroup : CrossFieldRecordFilterBase
    {
        public CrossFieldRecordFilterGroup()
        {
            Filters = new CrossFieldRecordFilterCollection();
        }

        public LogicalOperator LogicalOperator { get; set; }

        public CrossFieldRecordFilterCollection Filters { get; private set; }

        public override bool IsMatch(FieldLayout layout, object dataItem)
        {
            if (Filters.Count == 0)
                return true;
            return LogicalOperator == LogicalOperator.And
                ? Filters.All(f => f.IsMatch(layout, dataItem))
                : Filters.Any(f => f.IsMatch(layout, dataItem));
        }

        public override CrossFieldRecordFilterBase Clone(bool deep)
        {
            var copy = new CrossFieldRecordFilterGroup { LogicalOperator = LogicalOperator };
            foreach (var filter in Filters)
                copy.Filters.Add(deep ? filter.Clone(true) : filter);
            return copy;
        }
    }

    public class CrossFieldRecordFilterCollection : ObservableCollection<CrossFieldRecordFilterBase>
    {
    }
}
