/*
 * A single-line text box that raises an execute event when Return is pressed and keeps line breaks
 * out of its text. When AcceptsReturn is false, the paste handler strips "\r\n" from clipboard
 * text and the TextChanged handler strips it from the whole text. Enter raises the obsolete
 * SearchTextChanged and then TextExecute, both carrying the current Text. AddText splices a string
 * in at the caret, adding spaces as needed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Controls
{
    public class ActionTextBox : TextBox
    {
        /// <summary>
        /// Created in the constructor for the runtime type, so subclasses log under their own type.
        /// </summary>
        protected readonly ILogger _logger;

        static ActionTextBox()
        {
            // Makes WPF look up a default style keyed by ActionTextBox instead of the TextBox
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionTextBox), new FrameworkPropertyMetadata(typeof(ActionTextBox)));
        }

        public ActionTextBox()
        {
            _logger = BDSUILog.LoggerFactory.CreateLogger(GetType());
            // nur einzeilig
            AcceptsReturn = false;

            UndoLimit = 1;
            TextChanged += ActionTextBox_TextChanged;
            // The preview handler runs before TextBox's own paste handling, so Ctrl+V can be taken
            // over completely.
            this.PreviewKeyDown += ActionTextBox_PreviewKeyDown;
            this.KeyDown += RtbText_KeyDown;

            SelectionChanged += (s, e) =>
            {
                _logger.LogTrace("Selection Changed to {0} length {1}\n", SelectionStart, SelectionLength, Environment.StackTrace);
            };
        }

        void ActionTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Control flag is tested, so Ctrl+Shift+V also matches.
            if (e is { Key: System.Windows.Input.Key.V } && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                try
                {
                    string clip = (string)Clipboard.GetData(System.Windows.DataFormats.Text);

                    if (clip == null)
                    {
                        // Even on this early return the finally block marks the key handled, so
                        // nothing is pasted when the clipboard holds no text.
                        return;
                    }

                    if (!AcceptsReturn)
                    {
                        // Only the exact pair "\r\n" is removed; a lone "\n" or "\r" stays in the
                        // pasted text.
                        clip = clip.Replace("\r\n", "");
                    }

                    this.SelectedText = clip;
                    // Setting SelectedText leaves the inserted text selected; these two lines
                    // collapse the selection to its end, so the caret sits after the paste.
                    this.SelectionStart += this.SelectionLength;
                    this.SelectionLength = 0;
                }
                catch (Exception ex)
                {
                    _logger.LogInformation(ex, "Fehler beim Paste aus dem Clipboard.");
                }
                finally
                {
                    // Set in finally so TextBox never runs its own paste as well, whether the
                    // paste succeeded, was skipped or threw.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Nur eine Zeile erlauben, wenn AcceptsReturn = false !
        /// </summary>
        void ActionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!AcceptsReturn)
            {
                // This assignment raises TextChanged again; that nested pass finds no "\r\n" left,
                // so the recursion stops.
                Text = Text.Replace("\r\n", "");
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            _logger.LogTrace($"OnPreviewKeyDown {e.Key,-5} {e.Timestamp,10}");
            _logger.LogTrace("OnPreviewKeyDowText " + this.Text);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            _logger.LogTrace($"OnPreviewKeyUp {e.Key,-5} {e.Timestamp,10}");
        }

        void RtbText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                _logger.LogTrace($"RtbText_KeyUp {e.Key,-5} {e.Timestamp,10}");
                _logger.LogTrace("RaiseTextExecute");
                RaiseTextExecute(true);
            }
        }

        [Obsolete("Was replaced by TextExecute.")]
        public event CaretIndexTextBox.SearchTextChangedEvent SearchTextChanged;
        public event TextExecuteEvent TextExecute;

        void RaiseTextExecute(bool byReturn)
        {
            // The obsolete event is raised first, then TextExecute, both with the same text and
            // flag.
            SearchTextChanged?.Invoke(new CaretIndexTextBox.SearchTextChangedEventArgs { NewValue = Text, Return = byReturn });
            TextExecute?.Invoke(new TextExecuteEventArgs { NewValue = Text, Return = byReturn });
        }

        public void AddText(string add, bool addSpaceBefore, bool checkContains = true, bool addSpaceAfterWhenNotEnd = true)
        {
            _logger.LogDebug("Searchbox.AddText " + add);
            var insertion = (addSpaceBefore ? " " : "") + add;
            // The check is case-insensitive, uses the trimmed insertion and matches anywhere in
            // the text: adding "ab" to "Cab" does nothing.
            if (checkContains && Text.ToLower().Contains(insertion.Trim().ToLower()))
            {
                return;
            }
            // CaretIndex lies between 0 and Text.Length, so both substrings are in range.
            string before = Text.Substring(0, CaretIndex);
            string after = Text.Substring(CaretIndex, Text.Length - CaretIndex);
            if (addSpaceAfterWhenNotEnd && after != null && after.Length > 0 && after[0] != ' ')
            {
                insertion += " ";
            }

            // Example: Text "abcd" with the caret at 2, add "x", addSpaceBefore true. That gives
            // before "ab", insertion " x", after "cd". "cd" does not start with a space, so a trailing
            // space is added: "ab x cd", and the caret ends at 5.
            Text = before + insertion + after;
            CaretIndex = before.Length + insertion.Length;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (IsMouseOver && Mouse.RightButton == MouseButtonState.Pressed)
            {
                // Ignore since it will raise SelectionChanged
                return;
            }
        }

        public void SetCaretIndexToEnd()
        {
            this.CaretIndex = Text.Length;
        }
    }
}
