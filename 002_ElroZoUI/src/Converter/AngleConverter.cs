/*
 * Passes the bound value through unchanged and refuses conversion back, so it works as a one-way
 * identity converter in bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElroZo.UI.Converter
{
    public class AngleConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
