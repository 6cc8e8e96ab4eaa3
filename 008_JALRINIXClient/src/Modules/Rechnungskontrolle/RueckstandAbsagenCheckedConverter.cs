/*
 * Combines a bool and a decimal from a WPF multi-binding into one bool. The result is true only
 * when the flag is true and the amount equals zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class RueckstandAbsagenCheckedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If either value has the wrong type, such as an unset binding value, the result is
            // false.
            if (values[0] is bool && values[1] is decimal)
            {
                return (bool)values[0] && (decimal)values[1]==Decimal.Zero;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
