// Stand-in for Infragistics WPF (XamDateTimeEditor), written for this project from its callers:
// a plain TextBox whose Value is a date, typed and shown in the current culture's short format.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Windows.Editors
{
    public class XamDateTimeEditor : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(XamDateTimeEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(XamDateTimeEditor), new PropertyMetadata("{date}"));

        private bool _updatingText;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        /// <summary>The value as a date, or null when it is empty or no date.</summary>
        public DateTime? DateValue
        {
            get
            {
                CommitText();
                return Value is DateTime date ? date : (DateTime?)null;
            }
            set { Value = value; }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (XamDateTimeEditor)d;
            editor._updatingText = true;
            editor.Text = e.NewValue is DateTime date ? date.ToString("d", CultureInfo.CurrentCulture) : string.Empty;
            editor._updatingText = false;
        }

        /// <summary>Takes the typed text as the value; text that is no date leaves the value as it was.</summary>
        private void CommitText()
        {
            if (_updatingText)
                return;
            if (string.IsNullOrWhiteSpace(Text))
            {
                if (Value != null)
                    Value = null;
                return;
            }
            if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var parsed))
            {
                if (!(Value is DateTime current) || current != parsed.Date)
                    Value = parsed.Date;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                CommitText();
            base.OnKeyDown(e);
        }
    }
}
