/*
 * A content control that shows a small badge with text and a tooltip, and also exposes bindable
 * command and command-parameter properties. The named template parts for the badge are updated
 * when the text or tooltip changes, but only after the template has been applied, because the
 * parts do not exist before that. OnApplyTemplate sets the flag and pushes the current values
 * once, so values assigned earlier, for example in XAML, still reach the template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Interaktionslogik für IndicatorButton.xaml
    /// </summary>
    public partial class IndicatorButton : ContentControl
    {
        /// <summary>
        /// Set once the template is applied, so UpdateValues does not run while GetTemplateChild
        /// would still find no parts.
        /// </summary>
        private bool _applied;

        public IndicatorButton()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty BommelTextProperty = DependencyProperty.Register(
            "BommelText", typeof(string), typeof(IndicatorButton), new PropertyMetadata(""));

        public string BommelText
        {
            get { return (string)GetValue(BommelTextProperty); }
            set { SetValue(BommelTextProperty, value); }
        }

        public static readonly DependencyProperty BommelToolTipProperty = DependencyProperty.Register(
            "BommelToolTip", typeof(string), typeof(IndicatorButton), new PropertyMetadata(""));

        public string BommelToolTip
        {
            get { return (string)GetValue(BommelToolTipProperty); }
            set { SetValue(BommelToolTipProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(IndicatorButton));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(IndicatorButton));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only the two badge properties trigger a refresh; changes to any other property,
            // including Command, get only the base handling.
            switch (e.Property.Name)
            {
                case nameof(BommelText):
                case nameof(BommelToolTip):
                    UpdateValues();
                    break;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _applied = true;
            UpdateValues();
        }

        private void UpdateValues()
        {
            // The grid is collapsed only when BommelText is null; an empty string, which is the
            // registered default, leaves it visible.
            if (_applied)
            {
                ((Grid)GetTemplateChild("GridCount")).Visibility = BommelText != null ? Visibility.Visible : Visibility.Collapsed;
                ((System.Windows.Shapes.Ellipse)GetTemplateChild("BommelBackground")).ToolTip = BommelToolTip;
                ((System.Windows.Controls.TextBlock)GetTemplateChild("TextBlockCount")).Text = BommelText;
            }
        }
    }
}
