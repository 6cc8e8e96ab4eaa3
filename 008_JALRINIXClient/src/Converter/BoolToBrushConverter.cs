/*
 * Picks a brush for a bool binding: true gives the first (default) brush and false gives the
 * second (condition) brush. The brushes are white and green unless the converter parameter
 * supplies its own pair.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JALRINIX.Client.Converter
{
    public class BoolToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = (bool)value;

            var defaultBrush = Brushes.White;
            var conditionBrush = Brushes.Green;

            // An override applies only when there are exactly two entries, either as a
            // SolidColorBrush array or as a string such as "Red;Green". Any other length keeps
            // white and green.
            if (parameter is SolidColorBrush[] brushes)
            {
                if (brushes.Length == 2)
                {
                    defaultBrush = brushes[0];
                    conditionBrush = brushes[1];
                }
            }
            else if(parameter is string stringBrushes)
            {
                var splitted = stringBrushes.Split(';');
                if (splitted.Length == 2)
                {
                    defaultBrush = new BrushConverter().ConvertFromString(splitted[0]) as SolidColorBrush ?? defaultBrush;
                    conditionBrush = new BrushConverter().ConvertFromString(splitted[1]) as SolidColorBrush ?? defaultBrush;
                }
            }

            if (boolValue)
            {
                return defaultBrush;
            }

            return conditionBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }

    }
}
