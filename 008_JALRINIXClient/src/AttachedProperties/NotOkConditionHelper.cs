/*
 * Registers three WPF attached properties that any DependencyObject can carry: a bool
 * NotOkCondition defaulting to false, and two string tooltip texts defaulting to null. Each
 * property pairs a static DependencyProperty field with the static Get/Set accessors that XAML
 * needs for attached properties. The accessors only read or write the value on the given object
 * and compute nothing further.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALRINIX.Client.AttachedProperties
{
    public static class NotOkConditionHelper
    {
        #region NotOkCondition

        /// <summary>
        /// The registered name must match the Get/Set method suffix, or XAML cannot resolve the
        /// attached property.
        /// </summary>
        public static readonly DependencyProperty NotOkConditionProperty = DependencyProperty.RegisterAttached("NotOkCondition", typeof(bool), typeof(NotOkConditionHelper), new PropertyMetadata(false));

        public static bool GetNotOkCondition(DependencyObject obj) {
            // Objects that never had the value set return the metadata default, false.
            return (bool)obj.GetValue(NotOkConditionProperty);
        }

        public static void SetNotOkCondition(DependencyObject obj, bool value) {
            obj.SetValue(NotOkConditionProperty, value);
        }

        #endregion

        #region NotOkTooltipText

        /// <summary>
        /// Default null, so GetNotOkTooltipText returns null for objects where it was never set.
        /// </summary>
        public static readonly DependencyProperty NotOkTooltipTextProperty = DependencyProperty.RegisterAttached("NotOkTooltipText", typeof(string), typeof(NotOkConditionHelper), new PropertyMetadata(null));

        public static string GetNotOkTooltipText(DependencyObject obj) {
            return (string)obj.GetValue(NotOkTooltipTextProperty);
        }

        public static void SetNotOkTooltipText(DependencyObject obj, string value) {
            obj.SetValue(NotOkTooltipTextProperty, value);
        }

        #endregion

        #region DefaultTooltipText

        /// <summary>
        /// Same shape as NotOkTooltipText: an independent string whose default is null.
        /// </summary>
        public static readonly DependencyProperty DefaultTooltipTextProperty = DependencyProperty.RegisterAttached("DefaultTooltipText", typeof(string), typeof(NotOkConditionHelper), new PropertyMetadata(null));

        public static string GetDefaultTooltipText(DependencyObject obj) {
            return (string)obj.GetValue(DefaultTooltipTextProperty);
        }

        public static void SetDefaultTooltipText(DependencyObject obj, string value) {
            obj.SetValue(DefaultTooltipTextProperty, value);
        }

        #endregion
    }
}
