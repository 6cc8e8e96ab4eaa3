/*
 * Shows or hides an element depending on whether a FeatureFlag is enabled. On every conversion it
 * asks an IFeatureService resolved from the service locator.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CommonServiceLocator;
using JALRINIX.Common;
using JALRINIX.Common.Services;

namespace JALRINIX.Client.Converter
{
    public class FeatureToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If the binding target is not Visibility, or the value is not a FeatureFlag, this
            // throws instead of falling back to a default.
            if(targetType != typeof(Visibility) || !(value is FeatureFlag))
            {
                throw new NotSupportedException();
            }

            var service = ServiceLocator.Current.TryResolve<IFeatureService>();
            // If no feature service can be resolved, every feature counts as enabled and the
            // element stays visible.
            var isEnabled = service?.IsEnabled((FeatureFlag)value) ?? true;

            if (isEnabled)
            {
                return Visibility.Visible;
            }

            // A disabled feature gives Hidden, which keeps its layout space, unless the parameter
            // is "collapsed" in any casing.
            var expected = parameter as string;
            if(expected != null && expected.ToLower() == "collapsed")
            {
                return Visibility.Collapsed;
            }

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }

    }
}
