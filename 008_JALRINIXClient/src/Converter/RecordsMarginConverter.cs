/*
 * Classifies a record presenter's data record for margin styling when the grid's margin mode is
 * BeforeAndAfterParents. The record at visible index 0 gets "IsFirstRecord". Other records with
 * children get "IsExpandableRecord", and a childless record directly after one with children gets
 * "IsFirstNotExpandableRecord". Other childless records with a data item get an empty string, and
 * everything else gets Binding.DoNothing.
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

  public class RecordsMarginConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      object retValue = "";

      if (values.Length < 1)
      {
        return retValue;
      }
      var o = values[0];
      // The grid is taken from values[3]; if it is missing, mm is null and the result is
      // Binding.DoNothing.
      var mm = (values[3] as DataGrid)?.MarginModusPositionen;


      if (o != null)
      {
        if (o is DataRecordPresenter dataRecordPresenter)
        {
          if (mm == DataGrid.MarginModi.BeforeAndAfterParents)
          {


            var dataRecord = dataRecordPresenter.DataRecord;
            // A negative VisibleIndex leaves the current value untouched.
            if (dataRecord != null && dataRecord.VisibleIndex >= 0)
            {
              if (dataRecord.HasChildren && dataRecord.DataItem != null)
              {
                if (dataRecord.VisibleIndex == 0)
                {
                  return "IsFirstRecord";
                }
                return "IsExpandableRecord";
              }

              if (!dataRecord.HasChildren && dataRecord.DataItem != null)
              {
                if (dataRecord.VisibleIndex == 0)
                {
                  return "IsFirstRecord";
                }
                // VisibleIndex - 1 is used as a position in the filtered-in records; for example,
                // a record at 3 checks the record at position 2 for children.
                if (dataRecord.RecordManager.GetFilteredInDataRecords().ElementAt(dataRecord.VisibleIndex - 1).HasChildren)
                {
                  return "IsFirstNotExpandableRecord";
                }

                return retValue;
              }
              
              
              
            }
          }
        }
      }
      // Binding.DoNothing makes WPF keep the target's current value, unlike the empty string,
      // which overwrites it.
      return Binding.DoNothing;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
