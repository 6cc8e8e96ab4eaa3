/*
 * Fades opacity linearly from 1 to 0 as a double value rises across a range given as "from,to" in
 * the parameter.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;

namespace JALRINIX.Client.Converter
{
  public class SizeToOpacityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {

      // The parameter must be a string holding exactly two comma-separated numbers, parsed with
      // the current culture; otherwise an exception is thrown.
      string[] fromToParams = ((string)parameter).Split(',');

      if (fromToParams.Count() != 2)
      {
        throw new ArgumentException();
      }

      double from = double.Parse(fromToParams[0]);
      double to = double.Parse(fromToParams[1]);
      // The value must be a boxed double, or the cast throws.
      double val = (double)value;

      if (val >= to)
      {
        return 0;
      }

      // For example, with "100,200" a value of 150 gives 1 - 50/100 = 0.5; 200 or more gives 0,
      // and below 100 gives 1.
      if (val >= from)
      {
        return 1 - ((val - from) / (to - from));
      }
      return 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
