/*
 * Picks a brush from the sign of a numeric value, with separate brushes for positive, zero,
 * negative and null. By default these are green, transparent, red and transparent. The parameter
 * can override them either as a SolidColorBrush array of length 3 or 4 or as a semicolon-separated
 * string of 3 or 4 brush texts. Non-null values that are not int, double or decimal are treated as
 * zero.
 */
using System;
using System.Globalization;

namespace JALRINIX.Client.Converter
{
  using System.Windows;
  using System.Windows.Data;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  public class NumberToBrushConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      decimal? number;
      // A double is converted to decimal, so NaN, infinity or values beyond decimal's range throw
      // OverflowException here.
      switch (value)
      {
        case int i:
          number = i;
          break;
        case double d:
          number = (decimal)d;
          break;
        case decimal v:
          number = v;
          break;
        case null:
          number = null;
          break;
        default:
          number = 0m;
          break;
      }

      var positiveBrush = Brushes.Green;
      var zeroBrush = Brushes.Transparent;
      var negativeBrush = Brushes.Red;
      var nullBrush = Brushes.Transparent;

      var brushes = parameter as SolidColorBrush[];
      if (brushes != null)
      {
        // With three brushes the middle one serves for both zero and null; arrays of any other
        // length leave the defaults in place.
        if (brushes.Length == 3)
        {
          positiveBrush = brushes[0];
          zeroBrush = nullBrush = brushes[1];
          negativeBrush = brushes[2];
        } else if (brushes.Length == 4)
        {
          positiveBrush = brushes[0];
          zeroBrush = brushes[1];
          negativeBrush = brushes[2];
          nullBrush = brushes[3];
        }

      } else {
        if(parameter is string strnParameter)
        {
          // For example, "Green;Gray;Red" gives positive Green, zero and null Gray, and negative
          // Red; a fourth entry sets the null brush separately.
          var strs = strnParameter.Split(';');
          if(strs.Length == 3 || strs.Length == 4)
          {
            // If a text does not convert to a SolidColorBrush, its slot falls back to the positive
            // brush as already set.
            positiveBrush = new BrushConverter().ConvertFromString(strs[0]) as SolidColorBrush ?? positiveBrush;
            zeroBrush = new BrushConverter().ConvertFromString(strs[1]) as SolidColorBrush ?? positiveBrush;
            negativeBrush = new BrushConverter().ConvertFromString(strs[2]) as SolidColorBrush ?? positiveBrush;
            if (strs.Length == 4)
            {
              nullBrush = new BrushConverter().ConvertFromString(strs[3]) as SolidColorBrush ?? positiveBrush;
            } else {
              nullBrush = zeroBrush;
            }
          }
        }
      }

      // Null is checked first, so it never reaches the sign tests.
      if (!number.HasValue)
      {
        return nullBrush;
      }
      if (number < 0)
      {
        return negativeBrush;
      }

      if (number > 0)
      {
        return positiveBrush;
      }

      // Only an exact zero reaches this point.
      return zeroBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
