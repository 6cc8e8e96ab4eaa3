using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QUAVABEX.UI.Controls {
    /// <summary>
    /// Represents a Radiogroup control, which is a visual grouping of toggle type buttons (RadioButton and Button).
    /// </summary>
    public class Radiogroup : StackPanel {
        static Radiogroup() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Radiogroup), new FrameworkPropertyMetadata(typeof(Radiogroup)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Radiogroup"/> class.
        /// </summary>
        public Radiogroup() {
            Orientation = Orientation.Horizontal;
            // default Resources:
            var buttonStyle = new Style(typeof(RadioButton), (Style)FindResource(typeof(ToggleButton)));
            Resources.Add(typeof(RadioButton), buttonStyle);

            Loaded += Radiogroup_Loaded;
        }

        private void Radiogroup_Loaded(object sender, RoutedEventArgs e) {
            foreach (Button b in Children.OfType<Button>()) {
                b.Padding = new Thickness(5);
                // Loaded can fire more than once, so removing the handler first keeps each click
                // from advancing several times.
                b.Click -= Button_Click;
                b.Click += Button_Click;// check the next radiogroup child on button click
            }
            foreach (RadioButton rb in Children.OfType<RadioButton>()) {
                rb.Padding = new Thickness(5);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // check the radio button that follows the first one not unchecked.
            var rbs = Children.OfType<RadioButton>().ToList();
            // SkipWhile stops at the first button whose IsChecked is not false, so checked or
            // indeterminate, and Skip(1) takes the one after it. If none is checked, or the last
            // one is, the result is null.
            RadioButton firstUnchecked = rbs.SkipWhile(rb => rb.IsChecked == false).Skip(1).FirstOrDefault();
            // This requires at least one RadioButton child, because First throws on an empty list.
            if (firstUnchecked == null) firstUnchecked = rbs.First();// wrap around
            firstUnchecked.IsChecked = true;
        }
    }
}
