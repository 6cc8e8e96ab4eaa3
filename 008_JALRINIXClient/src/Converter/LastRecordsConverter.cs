/*
 * Returns a marker string telling whether the record shown in a grid cell area is the first, the
 * last, or both the first and last visible child of an expandable parent record. It only does so
 * when the grid's margin mode is AfterVisibleChildren. The cell area is read from values[0] and
 * the grid from values[3], and the string parameter chooses which position to test. Any other case
 * yields an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace JALRINIX.Client.Converter
{
  using global::JALRINIX.Client.Controls;
  using System.Windows;
  using System.Windows.Data;

  public class LastRecordsConverter : IMultiValueConverter
  {
    /// <summary>
    /// The three positions that can be tested; Convert picks one by matching the parameter text
    /// against these names.
    /// </summary>
    public enum Mode
    {
      ChildFirstRecord = 0,
      ChildLastRecord = 1,
      ChildFirstAndLastRecord = 2,
    }


    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      object retValue = "";

      if (values.Length < 1)
      {
        return retValue;
      }

      Mode? lrcMode = null;
      // The parameter must be a string that exactly matches one of the mode names; null, any other
      // text or a boxed Mode value leaves lrcMode null, and the empty string is returned.
      if (parameter is string markup)
      {
        switch (markup)
        {
          case "ChildLastRecord":
            lrcMode = Mode.ChildLastRecord;
            break;
          case "ChildFirstRecord":
            lrcMode = Mode.ChildFirstRecord;
            break;
          case "ChildFirstAndLastRecord":
            lrcMode = Mode.ChildFirstAndLastRecord;
            break;
        }
      }

      if (!lrcMode.HasValue)
      {
        return retValue;
      }

      var o = values[0];
      // If values[3] is not a DataGrid this is null, so the mode comparison below is false and the
      // result stays empty.
      var marginModus = (values[3] as DataGrid)?.MarginModusPositionen;


      if (o != null)
      {
        if (o is DataRecordCellArea dataRecordCellArea)
        {
          if (dataRecordCellArea.Record?.ParentRecord != null && marginModus == DataGrid.MarginModi.AfterVisibleChildren)
          {
            var recordCell = dataRecordCellArea.Record;
            if (recordCell?.ParentRecord is ExpandableFieldRecord rec)
            {
              // The mode holds only when the record's VisibleIndex equals both the minimum and the
              // maximum among its siblings, e.g. a single child at index 0 where min = max = 0.
              if (lrcMode == Mode.ChildFirstAndLastRecord)
              {
                if (recordCell.VisibleIndex == rec.ChildRecords.Min(r => r.VisibleIndex))
                {
                  if (recordCell.VisibleIndex == rec.ChildRecords.Max(r => r.VisibleIndex))
                  {
                    return "ChildFirstAndLastRecord";
                  }
                }
              }

              // For example, children at visible indexes 0, 1 and 2 return "ChildLastRecord" only
              // for the record at 2.
              if (lrcMode == Mode.ChildLastRecord)
              {
                if (recordCell.VisibleIndex == rec.ChildRecords.Max(r => r.VisibleIndex))
                {
                  return "ChildLastRecord";
                }
              }

              if (lrcMode == Mode.ChildFirstRecord)
              {
                if (recordCell.VisibleIndex == rec.ChildRecords.Min(r => r.VisibleIndex))
                {
                  return "ChildFirstRecord";
                }
              }
            }
          }


        }
      }
      // Reached for every mismatch, so the binding target receives an empty string.
      return retValue;
    }

    /// <summary>
    /// Only the multi-value Convert does any work; this overload and both ConvertBack overloads
    /// throw NotImplementedException.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

}
