/*
 * One-way WPF converter that derives a remaining column width from a GridLength and a parameter
 * array of three doubles: left minimum, right minimum and total width. Example: values {100, 50,
 * 600} with a GridLength of 250 gives 600-100-50 = 450, then 450-(250-100) = 300.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class NavBarGridColConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is GridLength gridLength && parameter is double[] values && values.Length == 3)
            {
                var minWidthLeft = values[0];
                var minWidthRight = values[1];
                var gridLengthRemaining = values[2] - minWidthLeft - minWidthRight;
                var domainWidthRemaining = gridLengthRemaining - (gridLength.Value - minWidthLeft);
                return new GridLength(domainWidthRemaining);
            }

            // Any value that is not a GridLength, and any parameter that is not a three-element
            // double array, yields 100.
            return 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
