/*
 * Two one-way converters turn a bool into a Visibility. The first shows on true and collapses on
 * false, and the second hides on true and shows on false. Each returns its own fixed fallback for
 * null or non-bool input, and neither supports converting back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

#nullable enable

namespace ElroZo.UI.Converter
{

    [Obsolete("Verwende QUAVABEX.UI.Converter.BoolToVisibilityConverter!")]
    public class BoolFalseToCollapsedConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? Visibility.Visible : Visibility.Collapsed;
            }
            // Null or any non-bool input leaves the element visible.
            return Visibility.Visible;
        }
        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [Obsolete("Verwende QUAVABEX.UI.Converter.BoolToVisibilityConverter!")]
    public class BoolToHiddenConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? Visibility.Hidden : Visibility.Visible;
            }
            // Null or any non-bool input hides the element, the same result as true.
            return Visibility.Hidden;
        }
        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
