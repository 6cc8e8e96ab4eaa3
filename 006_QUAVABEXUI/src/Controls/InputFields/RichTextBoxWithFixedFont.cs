/*
 * A rich text box that inserts typed text itself. Any selection is cleared first, so typing
 * replaces it. Each input then becomes a new Run at the caret that uses the box's own FontFamily,
 * while colours, size, weight, style, decorations and effects are copied from the element at the
 * insertion point.
 */
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace QUAVABEX.UI.Controls.InputFields
{
    public class RichTextBoxWithFixedFont : RichTextBox
    {
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (Selection != null) Selection.Text = "";
            // The Run constructor inserts the text at this position, and its Parent supplies the
            // formatting values read below.
            var formatPointer = CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
            var r = new Run(e.Text, formatPointer)
            {
                FontFamily = FontFamily,
                Foreground = (Brush)formatPointer.Parent.GetValue(TextElement.ForegroundProperty),
                Background = (Brush)formatPointer.Parent.GetValue(TextElement.BackgroundProperty),
                FontSize = (double)formatPointer.Parent.GetValue(TextElement.FontSizeProperty),
                FontWeight = (System.Windows.FontWeight)formatPointer.Parent.GetValue(TextElement.FontWeightProperty),
                FontStyle = (System.Windows.FontStyle)formatPointer.Parent.GetValue(TextElement.FontStyleProperty),
                TextDecorations = (System.Windows.TextDecorationCollection)formatPointer.Parent.GetValue(Paragraph.TextDecorationsProperty),
                TextEffects = (TextEffectCollection)formatPointer.Parent.GetValue(TextElement.TextEffectsProperty)
            };
            // Moving the caret past the new run makes the next keystroke follow it; handling the
            // event keeps the base class from inserting the same text again.
            CaretPosition = r.ElementEnd;
            e.Handled = true;
        }
    }
}
