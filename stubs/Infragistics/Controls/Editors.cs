// Stand-in for Infragistics WPF (Infragistics.Controls.Editors), written for this project from its
// callers: the combo editor and the date input as plain WPF controls.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Infragistics.Controls.Editors
{
    /// <summary>A ComboBox (stand-in keeps the WPF behaviour).</summary>
    public class XamComboEditor : ComboBox
    {
    }

    /// <summary>A filter condition of a combo editor's items.</summary>
    public class ComboItemFilter
    {
        public string FieldName { get; set; }
    }

    /// <summary>
    /// Date input: a text box with a drop-down calendar. Value is the date; text is parsed in the current culture.
    /// </summary>
    public class XamDateTimeInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(XamDateTimeInput),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(XamDateTimeInput),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(XamDateTimeInput), new PropertyMetadata("{date}"));

        public static readonly DependencyProperty PromptCharProperty =
            DependencyProperty.Register("PromptChar", typeof(char), typeof(XamDateTimeInput), new PropertyMetadata('_'));

        private readonly Popup _dropDown;
        private readonly System.Windows.Controls.Calendar _calendar;
        private bool _updatingText;

        public XamDateTimeInput()
        {
            _calendar = new System.Windows.Controls.Calendar();
            _calendar.SelectedDatesChanged += (s, e) =>
            {
                if (_calendar.SelectedDate.HasValue)
                {
                    Value = _calendar.SelectedDate.Value;
                    IsDropDownOpen = false;
                }
            };
            _dropDown = new Popup { Child = _calendar, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            _dropDown.Closed += (s, e) => IsDropDownOpen = false;
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTime? DateValue
        {
            get { return Value is DateTime date ? date : (DateTime?)null; }
            set { Value = value; }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (XamDateTimeInput)d;
            input._updatingText = true;
            input.Text = e.NewValue is DateTime date ? date.ToString("d", CultureInfo.CurrentCulture) : string.Empty;
            input._updatingText = false;
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (XamDateTimeInput)d;
            bool open = (bool)e.NewValue;
            if (open)
            {
                input._calendar.SelectedDate = input.DateValue;
                input._calendar.DisplayDate = input.DateValue ?? DateTime.Today;
            }
            input._dropDown.IsOpen = open;
        }

        /// <summary>Typed text becomes the value when it is a date; empty text clears the value.</summary>
        private void CommitText()
        {
            if (_updatingText)
                return;
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
                return;
            }
            if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var parsed))
                Value = parsed.Date;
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

namespace Infragistics.Controls.Editors
{
    /// <summary>Numeric input: a text box whose Value is the typed number (current culture).</summary>
    public class XamNumericInput : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(XamNumericInput),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _updatingText;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Mask { get; set; }

        /// <summary>Length of the shown text.</summary>
        public int TextLength => Text?.Length ?? 0;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var input = (XamNumericInput)d;
            input._updatingText = true;
            input.Text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
            input._updatingText = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updatingText)
                return;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var number))
                Value = number;
        }
    }
}
