using System;
using System.Globalization;
using System.Windows.Data;

namespace JALRINIX.Client.Converter
{
    /// <summary>
    /// Value-to-text converter of grid fields that show no text; the exporter leaves fields with this
    /// converter out (DataGridExpoerterHelper).
    /// </summary>
    public class FieldToNullTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
