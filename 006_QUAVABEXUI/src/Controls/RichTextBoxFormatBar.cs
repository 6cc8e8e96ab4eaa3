/*
 * Toolbar control that reads formatting from the selection of the RichTextBox in Target and writes
 * the user's font, size, colour, decoration and symbol choices back to it. Template parts are
 * looked up in OnApplyTemplate, and button clicks are wired once the control is loaded. A
 * value-changed hook on Target moves the SelectionChanged subscription to the current box, and
 * every selection change calls Update. Update detaches the size and colour handlers while it loads
 * the selection's values into the controls, so that this refresh does not reformat the text.
 * PreventDisplayFadeOut tells the host whether the bar must stay visible.
 */
using RichTextBox = System.Windows.Controls.RichTextBox;
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace QUAVABEX.UI.Controls
{
    public class RichTextBoxFormatBar : Control, IRichTextBoxFormatBar
    {
        private ComboBox _cmbFontFamilies;
        private ComboBox _cmbFontSizes;
        private Button _btnFontSizePlus;
        private Button _btnFontSizeMinus;
        private ColorPicker _cmbFontColor;
        private SymbolPicker _cmbSymbolPicker;
        private ToggleButton _btnBold;
        private ToggleButton _btnItalic;
        private ToggleButton _btnUnderline;
        /// <summary>
        /// Set after a size or colour change is applied and cleared on the next OnMouseEnter, so
        /// PreventDisplayFadeOut stays true until the pointer comes back over the bar.
        /// </summary>
        private bool _waitingForMouseOver = false;
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(RichTextBox), typeof(RichTextBoxFormatBar), new PropertyMetadata(null, OnRichTextBoxPropertyChanged));
        private ToggleButton _btnStrikeThrough;
        private Button _btnHilfe;
        private RichTextBox _oldTarget;
        /// <summary>
        /// Records whether the DependencyPropertyDescriptor handler for Target is attached, so
        /// Loaded attaches it once and Unloaded only removes it when it is present.
        /// </summary>
        private bool _targetPropertyChangeRegistered = false;


        public RichTextBoxFormatBar()
        {
            Loaded += RichTextBoxFormatBar_Loaded;
            Unloaded += RichTextBoxFormatBar_Unloaded;
            // Lets cleanup run if the dispatcher shuts down while the bar is still loaded.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            // Runs the same cleanup as Unloaded; the null event args are never read there.
            RichTextBoxFormatBar_Unloaded(sender, null);
        }

        private void RichTextBoxFormatBar_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_targetPropertyChangeRegistered)
            {
                // A descriptor handler must be removed on the same instance it was added to, so
                // that the descriptor stops calling OnTargetChanged for this bar.
                DependencyPropertyDescriptor.FromProperty(TargetProperty, typeof(RichTextBoxFormatBar)).RemoveValueChanged(this, OnTargetChanged);
            }
            _targetPropertyChangeRegistered = false;
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;

        }

        /// <summary>
        /// Each call returns a new array running from 3 to 15. These bounds match the clamp in
        /// changeFontSize.
        /// </summary>
        public static double[] FontSizes
        {
            get
            {
                return new double[] { 3.0, 4.0, 5.0, 6.0, 6.5, 7.0, 7.5, 8.0, 8.5, 9.0, 9.5, 10.0, 10.5, 11, 11.5, 12, 13, 14, 15 };
            }
        }

        static RichTextBoxFormatBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RichTextBoxFormatBar), new FrameworkPropertyMetadata(typeof(RichTextBoxFormatBar)));
        }

        /// <summary>
        /// Selecting an item applies it as the selection's font size. An empty AddedItems list, as
        /// happens when the selection is cleared, changes nothing.
        /// </summary>
        private void FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;
            ApplyPropertyValueToSelectedText(TextElement.FontSizeProperty, e.AddedItems[0]);
            _waitingForMouseOver = true;
        }

        private void FontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // A null colour is passed as a null brush. A transparent colour becomes null inside
            // ApplyPropertyValueToSelectedText.
            ApplyPropertyValueToSelectedText(TextElement.ForegroundProperty, e.NewValue.HasValue ? new SolidColorBrush(e.NewValue.Value) : (SolidColorBrush)null);
            _waitingForMouseOver = true;
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            _waitingForMouseOver = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Handlers are detached from the parts of the previous template before the fields are
            // set to the new template's parts.
            RemoveEventHandlers();
            GetTemplateComponent(ref _cmbFontFamilies, "_cmbFontFamilies");
            GetTemplateComponent(ref _cmbFontSizes, "_cmbFontSizes");
            GetTemplateComponent(ref _btnFontSizePlus, "_btnFontSizePlus");
            GetTemplateComponent(ref _btnFontSizeMinus, "_btnFontSizeMinus");
            GetTemplateComponent(ref _cmbFontColor, "_cmbFontColor");
            GetTemplateComponent(ref _btnBold, "_btnBold");
            GetTemplateComponent(ref _btnItalic, "_btnItalic");
            GetTemplateComponent(ref _btnUnderline, "_btnUnderline");
            GetTemplateComponent(ref _cmbSymbolPicker, "_cmbSymbolPicker");
            GetTemplateComponent(ref _btnStrikeThrough, "_btnStrikeThrough");
            GetTemplateComponent(ref _btnHilfe, "_btnHilfe");
            AddEventHandlers();
            // Loads the new parts with the current selection's formatting.
            Update();
        }

        private bool IsSymbol(FontFamily fontFamily)
        {
            // Returns false when no glyph typeface can be obtained. The family needs at least one
            // typeface, because First throws on an empty sequence.
            return GetFirstGlpyhTypeface(fontFamily)?.Symbol ?? false;
        }

        private GlyphTypeface GetFirstGlpyhTypeface(FontFamily fontFamily)
        {
            fontFamily.GetTypefaces().First().TryGetGlyphTypeface(out var typeFace);
            return typeFace;
        }

        private void AddEventHandlers()
        {
            if (_cmbFontSizes != null)
            {
                // Items are the FontSizes values, so SelectedValue in UpdateSelectedFontSize only
                // shows a match when the selection's size is one of them.
                _cmbFontSizes.ItemsSource = FontSizes;
                _cmbFontSizes.SelectionChanged += FontSize_SelectionChanged;
            }

            if (_cmbFontColor != null)
            {
                _cmbFontColor.SelectedColorChanged += FontColor_SelectedColorChanged;
            }
        }

        private void RemoveEventHandlers()
        {
            if (_cmbFontSizes != null)
            {
                _cmbFontSizes.SelectionChanged -= FontSize_SelectionChanged;
            }

            if (_cmbFontColor != null)
            {
                _cmbFontColor.SelectedColorChanged -= FontColor_SelectedColorChanged;
            }
        }

        private void GetTemplateComponent<T>(ref T partMember, string partName) where T : class
        {
            // Leaves the field null when there is no template or no element with that name. Every
            // caller must therefore check for null before using a part.
            partMember = Template?.FindName(partName, this) as T;
        }

        private void UpdateToggleButtonState()
        {
            UpdateItemCheckedState(_btnBold, TextElement.FontWeightProperty, FontWeights.Bold);
            UpdateItemCheckedState(_btnItalic, TextElement.FontStyleProperty, FontStyles.Italic);
            UpdateItemCheckedStateTextDecorationCollection(_btnUnderline, Inline.TextDecorationsProperty, TextDecorations.Underline);
            UpdateItemCheckedStateTextDecorationCollection(_btnStrikeThrough, Inline.TextDecorationsProperty, TextDecorations.Strikethrough);
        }

        private void UpdateButtonState()
        {
            UpdateItemEnabledState(_btnFontSizePlus);
            UpdateItemEnabledState(_btnFontSizeMinus);
        }

        private void UpdateItemEnabledState(Button button)
        {
            // The plus and minus buttons are enabled whenever a target with a selection exists,
            // whatever the text looks like.
            if (Target != null && Target.Selection != null)
            {
                button.IsEnabled = true;
            }
            else
            {
                button.IsEnabled = false;
            }
        }

        private void UpdateItemCheckedState(ToggleButton button, DependencyProperty formattingProperty, object expectedValue)
        {
            object currentValue = DependencyProperty.UnsetValue;

            if (Target != null && Target.Selection != null)
            {
                // GetPropertyValue returns UnsetValue when the selection mixes values. For
                // example, half-bold text leaves Bold enabled but unchecked.
                currentValue = Target.Selection.GetPropertyValue(formattingProperty);
            }
            else
            {
                button.IsEnabled = false;
                return;
            }

            button.IsEnabled = true;
            if (currentValue == DependencyProperty.UnsetValue)
            {
                button.IsChecked = false;
                return;
            }

            // Compares with Equals, so Bold is checked only when the whole selection has exactly
            // FontWeights.Bold.
            button.IsChecked = currentValue != null && (currentValue?.Equals(expectedValue) == true);
        }

        private void UpdateItemCheckedStateTextDecorationCollection(ToggleButton button, DependencyProperty formattingProperty, TextDecorationCollection expectedValue)
        {
            object currentValue = DependencyProperty.UnsetValue;

            if (Target != null && Target.Selection != null)
            {
                currentValue = Target.Selection.GetPropertyValue(formattingProperty);
            }
            else
            {
                button.IsEnabled = false;
                return;
            }

            button.IsEnabled = true;
            if (currentValue == DependencyProperty.UnsetValue)
            {
                button.IsChecked = false;
                return;
            }

            // The button is checked when every decoration in expectedValue is in the selection's
            // collection. Text that is both underlined and struck through therefore checks both
            // buttons.
            button.IsChecked = currentValue != null && (currentValue is TextDecorationCollection textDecorationCollection && ContainsFull(textDecorationCollection, expectedValue));
        }

        /// <summary>
        /// Returns true for an empty expectedValue. It uses Enumerable.Contains, which compares
        /// with the default equality.
        /// </summary>
        private bool ContainsFull<T>(IEnumerable<T> textDecorationCollection, IEnumerable<T> expectedValue)
        {
            foreach (var item in expectedValue)
            {
                if (!textDecorationCollection.Contains(item))
                {
                    return false;
                }
            }

            return true;
        }

        private void UpdateSelectedFontFamily()
        {
            object currentValue = DependencyProperty.UnsetValue;

            if (Target != null && Target.Selection != null)
            {
                currentValue = Target.Selection.GetPropertyValue(TextElement.FontFamilyProperty);
            }

            // A mixed font family leaves the combo box on its previous item.
            if (currentValue == DependencyProperty.UnsetValue)
            {
                return;
            }

            FontFamily fontFamily = (FontFamily)currentValue;
            if (fontFamily != null)
            {
                _cmbFontFamilies.SelectedItem = fontFamily;
            }
        }

        private void UpdateSelectedFontSize()
        {
            object currentValue = DependencyProperty.UnsetValue;

            if (Target != null && Target.Selection != null)
            {
                currentValue = Target.Selection.GetPropertyValue(TextElement.FontSizeProperty);
            }

            if (currentValue == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Because Update has detached SelectionChanged, this assignment does not apply the
            // size back to the text.
            _cmbFontSizes.SelectedValue = currentValue;
        }

        private void UpdateFontColor()
        {
            object currentValue = DependencyProperty.UnsetValue;

            if (Target != null && Target.Selection != null)
            {
                currentValue = Target.Selection.GetPropertyValue(TextElement.ForegroundProperty);
            }

            if (currentValue == DependencyProperty.UnsetValue)
            {
                return;
            }

            // The selection's foreground must be a SolidColorBrush or null for this cast to
            // succeed.
            var brush = currentValue != null ? ((SolidColorBrush)currentValue).Color : (Color?)null;
            _cmbFontColor.SelectedColor = brush;
        }

        private void ApplyPropertyValueToSelectedText(DependencyProperty formattingProperty, object value)
        {
            if (Target == null || Target.Selection == null)
                return;
            var brush = value as SolidColorBrush;
            if (brush != null)
            {
                // A transparent choice is applied as null instead of as a brush.
                if (brush.Color.Equals(Colors.Transparent))
                {
                    Target.Selection.ApplyPropertyValue(formattingProperty, null);
                    return;
                }
            }
            Target.Selection.ApplyPropertyValue(formattingProperty, value);
        }

        public RichTextBox Target
        {
            get { return (RichTextBox)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
        /// <summary>
        /// Empty. Changes to Target are handled through the descriptor hook in Loaded instead.
        /// </summary>
        private static void OnRichTextBoxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        public bool PreventDisplayFadeOut
        {
            get
            {
                // Reads the template parts directly, so it is only valid after the template has
                // supplied all three.
                return _cmbFontFamilies.IsDropDownOpen || _cmbFontSizes.IsDropDownOpen || _cmbFontColor.IsOpen || _waitingForMouseOver;
            }
        }

        public void Update()
        {
            // Detach first so that the Update* calls, which set SelectedItem, SelectedValue and
            // SelectedColor, do not raise the handlers that would reapply those values to the
            // text.
            RemoveEventHandlers();
            UpdateToggleButtonState();
            UpdateButtonState();
            UpdateSelectedFontFamily();
            UpdateSelectedFontSize();
            UpdateFontColor();
            AddEventHandlers();
        }


        public StackPanel ColorPickerParent { get; private set; }

        private void RichTextBoxFormatBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single ShutdownStarted subscription even when Loaded
            // runs more than once.
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            // Visual children exist only after the template has been applied, and the parts below
            // are dereferenced without null checks.
            if (VisualChildrenCount > 0)
            {
                // Stores the panel that directly contains the first ColorPicker found among the
                // bar's visual children.
                ColorPickerParent = this.FindVisualChild<ColorPicker>().Parent as StackPanel;
                var parent = (ColorPickerParent.Parent as StackPanel).Parent;
                // Each click handler is removed and then added so that repeated Loaded events do
                // not attach it twice.
                _cmbSymbolPicker.SelectedSymbolChanged -= SymbolPicker_SelectedSymbolChanged;
                _cmbSymbolPicker.SelectedSymbolChanged += SymbolPicker_SelectedSymbolChanged;
                _btnStrikeThrough.Click -= ButtonStrikeThrough_Click;
                _btnStrikeThrough.Click += ButtonStrikeThrough_Click;
                _btnFontSizePlus.Click -= ButtonFontSizePlus_Click;
                _btnFontSizePlus.Click += ButtonFontSizePlus_Click;
                _btnFontSizeMinus.Click -= ButtonFontSizeMinus_Click;
                _btnFontSizeMinus.Click += ButtonFontSizeMinus_Click;
                _btnHilfe.Click -= BtnHilfe_Click;
                _btnHilfe.Click += BtnHilfe_Click;
                if (!_targetPropertyChangeRegistered)
                {
                    DependencyPropertyDescriptor.FromProperty(TargetProperty, typeof(RichTextBoxFormatBar)).AddValueChanged(this, OnTargetChanged); ;
                    // Called directly because AddValueChanged only reports later changes. This
                    // hooks SelectionChanged on a Target that was set before loading.
                    OnTargetChanged(this, EventArgs.Empty);
                }
                _targetPropertyChangeRegistered = true;
            }
        }

        private void ButtonFontSizeMinus_Click(object sender, RoutedEventArgs e)
        {
            changeFontSize(-1);
        }

        private void ButtonFontSizePlus_Click(object sender, RoutedEventArgs e)
        {
            changeFontSize(+1);
        }

        private void changeFontSize(double increaseValue)
        {
            if (Target == null || Target.Selection == null)
            {
                return;
            }
            // A mixed or unset size is treated as 12. The step is then added and the result is
            // clamped to 3..15. For example, 14.5 + 1 = 15.5 becomes 15, and 3 − 1 = 2 becomes 3.
            double currentValue = Target.Selection.GetPropertyValue(Control.FontSizeProperty) == DependencyProperty.UnsetValue ? 12 : (double)Target.Selection.GetPropertyValue(Control.FontSizeProperty);
            currentValue += increaseValue;
            if (currentValue > 15)
            {
                currentValue = 15;
            }
            if (currentValue < 3)
            {
                currentValue = 3;
            }
            // This runs before the new size is applied, so the combo box shows the size the
            // selection had before the click.
            UpdateSelectedFontSize();
            Target.Selection.ApplyPropertyValue(Control.FontSizeProperty, currentValue);
            _waitingForMouseOver = true;

        }

        private void BtnHilfe_Click(object sender, RoutedEventArgs e)
        {
            // The button's only action is to raise PrintToPdfClicked; the subscriber decides what
            // that does.
            PrintToPdfClicked?.Invoke(this, new EventArgs());
        }

        public event EventHandler PrintToPdfClicked;

        private void ButtonStrikeThrough_Click(object sender, RoutedEventArgs e)
        {
            if (Target == null || Target.Selection == null)
            {
                return;
            }
            TextRange selectedTextRange = new TextRange(this.Target.Selection.Start, this.Target.Selection.End);
            // The as-cast also turns the UnsetValue of a mixed selection into null, which takes
            // the else branch.
            TextDecorationCollection tdc = selectedTextRange.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            TextDecorationCollection newDecorations;
            if ((tdc != null) && (tdc != DependencyProperty.UnsetValue))
            {
                bool hasAllStrikethroughs = true;
                foreach (TextDecoration dec in TextDecorations.Strikethrough)
                {
                    if (!tdc.Contains(dec))
                    {
                        hasAllStrikethroughs = false;
                        break;
                    }
                }
                // If every strikethrough decoration is already present, they are removed and the
                // other decorations, such as underline, are kept. Otherwise the existing ones are
                // copied and strikethrough is added.
                if (hasAllStrikethroughs)
                {
                    newDecorations = new TextDecorationCollection(tdc.Where(x => !TextDecorations.Strikethrough.Contains(x)));
                }
                else
                {
                    newDecorations = new TextDecorationCollection(tdc);
                    newDecorations.Add(TextDecorations.Strikethrough);
                }

            }
            else
            {
                // Undecorated or mixed text receives only the strikethrough collection, which
                // drops any partial underline in the selection.
                newDecorations = TextDecorations.Strikethrough;
            }
            selectedTextRange.ApplyPropertyValue(Inline.TextDecorationsProperty, newDecorations);
        }

        private void OnTargetChanged(object sender, EventArgs e)
        {
            if (_oldTarget != null)
            {
                // Unhooks the box that was being followed before, so that its selection changes no
                // longer refresh this bar.
                _oldTarget.SelectionChanged -= Target_SelectionChanged;
            }
            _oldTarget = Target;
            // Refreshes before the new SelectionChanged hook is attached, so the bar shows the new
            // target's state at once, even if Target is now null.
            Update();
            if (Target != null)
            {
                Target.SelectionChanged += Target_SelectionChanged;
            }
        }

        private void Target_SelectionChanged(object sender, RoutedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Walks the tree depth first and calls action on each element before its descendants. A
        /// Panel is walked through Children, and a ComboBox or ListBox through the Items that are
        /// UIElements. A Popup is walked through its single Child only when none of those types
        /// match.
        /// </summary>
        private void ApplyToAllChildElements(UIElement cp, Action<UIElement> action)
        {
            IEnumerable<UIElement> filterChildren = null;
            var cpAsPanel = cp as Panel;
            var cpAsListBox = cp as ListBox;
            var cpAsPopup = cp as Popup;
            var cpAsComboBox = cp as ComboBox;
            if (cpAsPanel != null)
            {
                filterChildren = cpAsPanel.Children.OfType<UIElement>();
            }
            else if (cpAsComboBox != null)
            {
                filterChildren = cpAsComboBox.Items.OfType<UIElement>();
            }
            else if (cpAsListBox != null)
            {
                filterChildren = cpAsListBox.Items.OfType<UIElement>();
            }

            if (filterChildren != null)
            {
                foreach (var child in filterChildren)
                {
                    action.Invoke(child);
                    ApplyToAllChildElements(child, action);
                }
            }
            else if (cpAsPopup != null)
            {
                action.Invoke(cpAsPopup.Child);
                ApplyToAllChildElements(cpAsPopup.Child, action);
            }
        }

        private void SymbolPicker_SelectedSymbolChanged(object sender, RoutedPropertyChangedEventArgs<Run> e)
        {
            if (Target != null)
            {
                // Replaces the selected text with the symbol's text and then sets the symbol's
                // font on the selection, so that the glyph renders in its symbol font.
                Target.Selection.Text = e.NewValue.Text;
                Target.Selection.ApplyPropertyValue(Control.FontFamilyProperty, e.NewValue.FontFamily);
            }
        }

        private void CollapseChild(Panel cp, string name)
        {
            var fe = FindVisualChildByName(cp, name);
            if (fe != null)
                fe.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Searches depth first through nested Panel.Children only and returns the first element
        /// with a matching Name, or null. Content controls are not searched.
        /// </summary>
        private FrameworkElement FindVisualChildByName(Panel cp, string name)
        {
            foreach (FrameworkElement fe in cp.Children)
            {
                if (fe.Name == name)
                {
                    return fe;
                }
                var cpChild = fe as Panel;
                if (cpChild != null)
                {
                    var subFe = FindVisualChildByName(cpChild, name);
                    if (subFe != null)
                    {
                        return subFe;
                    }
                }
            }
            return null;
        }

    }
}
