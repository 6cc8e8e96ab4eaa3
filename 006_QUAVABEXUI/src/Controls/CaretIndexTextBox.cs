/*
 * A single-line search box built on RichTextBox that keeps a plain Text dependency property in
 * step with the document and raises SearchTextChanged and, on Return, TextExecute. When key-down
 * events arrive less than 10 ms apart, the following keystrokes go to a hidden TextBox from the
 * control template. A Background-priority dispatcher callback then inserts what was typed there
 * back at the remembered caret or selection. Character positions are compared through the
 * non-public TextPointer.CharOffset, which is read by reflection. Paste is handled by hand so that
 * line breaks are removed when returns are not accepted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;
using QUAVABEX.Threading;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.UI.Controls
{
    public class CaretIndexTextBox : RichTextBox
    {
        public delegate void SearchTextChangedEvent(SearchTextChangedEventArgs e);

        public event SearchTextChangedEvent SearchTextChanged;

        public event TextExecuteEvent TextExecute;

        protected readonly Microsoft.Extensions.Logging.ILogger _logger;

        /// <summary>
        /// Name of the template part that receives keystrokes during fast typing. If
        /// OnApplyTemplate cannot find it, copy-back is never scheduled.
        /// </summary>
        public const string ControlTemplate_HiddenFocusableTextBox = "hiddenFocusableTextBox";

        static CaretIndexTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CaretIndexTextBox), new FrameworkPropertyMetadata(typeof(CaretIndexTextBox)));
        }

        public CaretIndexTextBox()
        {
            _logger = BDSUILog.LoggerFactory.CreateLogger(GetType());
            // With AcceptsReturn false, every sync between Text and the document removes "\r\n".
            AcceptsReturn = false;
            UndoLimit = 1;
            TextChanged += CaretIndexTextBox_TextChanged;
            PreviewKeyDown += CaretIndexTextBox_PreviewKeyDown;
            //Pagesize into which page of RichTextBox is divided
            Document.PageWidth = 100000;
            tbText = null;
            KeyDown += RtbText_KeyDown;
            // Calling GetCharOffset here makes a missing CharOffset property fail at construction:
            // reflection returns null and GetValue throws, rather than failing later during
            // typing.
            _logger.LogInformation($"Reflection for GetCharOffset still work and start position is {GetCharOffset(Document.ContentStart)}");
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            tbText = GetTemplateChild(ControlTemplate_HiddenFocusableTextBox) as TextBox;
            if (tbText == null)
            {
                _logger.LogWarning($"The control template did not contain a TextBox with the name {ControlTemplate_HiddenFocusableTextBox} which is required for correct processing of fast text entering.");
            }
        }

        private void CaretIndexTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+V is handled here so that clipboard line breaks can be removed and
            // SearchTextChanged raised. Marking the event handled in finally stops the built-in
            // paste, even if the clipboard read fails.
            if (e != null && e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            { // Paste
                try
                {
                    string text = (string)Clipboard.GetData(DataFormats.Text);
                    if (text == null)
                    {
                        return;
                    }
                    if (!AcceptsReturn)
                    {
                        text = text.Replace("\r\n", "");
                    }
                    // Replacing the selection fires TextChanged, which syncs Text but raises no
                    // event because the values already match. The explicit raise below notifies
                    // listeners.
                    Selection.Text = text;
                    CaretPosition = Selection.End;
                    RaiseSearchTextChanged(false);
                }
                catch (Exception ex)
                {
                    _logger.LogInformation(ex, $"Fehler beim Paste aus dem Clipboard.");
                }
                finally
                {
                    e.Handled = true;
                }
            }
        }

        private void CaretIndexTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs after every document edit and pushes the flattened text into TextProperty.
            // TextPropertyChanged then finds document and value equal and does nothing, which
            // prevents a feedback loop.
            string text = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
            if (!AcceptsReturn)
            {
                text = text.Replace("\r\n", "");
            }
            SetValue(TextProperty, text);
        }

        #region Text property

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(CaretIndexTextBox), new PropertyMetadata("", TextPropertyChanged));

        public String Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CaretIndexTextBox tb)
            {
                if (e.NewValue is string newValue)
                {
                    TextRange textRange = new TextRange(tb.Document.ContentStart, tb.Document.ContentEnd);
                    var text = textRange.Text;
                    if (!tb.AcceptsReturn)
                    {
                        text = text.Replace("\r\n", "");
                    }
                    // Only an outside assignment differs from the document. Such a value replaces
                    // the whole content, moves the caret to the end and raises SearchTextChanged
                    // without Return.
                    if (!text.Equals(newValue))
                    {
                        tb._logger.LogDebug("Changing Text from: " + text + " to " + newValue);
                        textRange.Text = newValue;
                        tb.CaretPosition = textRange.End;
                        tb.RaiseSearchTextChanged(false);
                    }
                }
            }
        }
        #endregion

        private void RaiseSearchTextChanged(bool byReturn)
        {
            // Both events carry the current Text. TextExecute fires only for Return, which comes
            // from RtbText_KeyDown.
            SearchTextChanged?.Invoke( new SearchTextChangedEventArgs { NewValue = Text , Return = byReturn});
            if (byReturn)
            {
                TextExecute?.Invoke(new TextExecuteEventArgs { NewValue = Text, Return = byReturn});
            }
        }

        public void AddText(string add, bool addSpaceBefore, bool checkContains = true, bool addSpaceAfterWhenNotEnd = true)
        {
            _logger.LogDebug("Searchbox.AddText " + add);
            string sAdd = (addSpaceBefore ? " " : "") + add;
            // The duplicate check ignores case and the leading space. For example, adding "Def" to
            // "abc def" returns without any change.
            if (checkContains && Text.ToLower().Contains(sAdd.Trim().ToLower()))
            {
                return;
            }
            int iCaretIndex = GetCaretIndex();
            TextPointer p = CaretPosition;
            var after = CaretPosition.GetTextInRun(LogicalDirection.Forward);
            // A space is appended only when a character other than a space directly follows the
            // caret in its run. With Text "abc", caret at 3 and add "def" with addSpaceBefore, "
            // def" is inserted and the caret moves to 3+4=7.
            if (addSpaceAfterWhenNotEnd && after != null && after.Length > 0 && after[0] != ' ')
            {
                sAdd = sAdd + " ";
            }
            p.InsertTextInRun(sAdd);
            SetCaretIndex(iCaretIndex + sAdd.Length);
        }

        #region Copy back

        /// <summary>
        /// Timestamp in milliseconds of the previous key-down, used to measure typing speed.
        /// </summary>
        protected int lastKeyDownTimestamp;

        protected TextBox tbText;

        /// <summary>
        /// Non-null while a copy-back callback is pending; this stops a second one from being
        /// scheduled.
        /// </summary>
        private Task _copyTxtBackTask;


        protected static int GetCharOffset(TextPointer textPointer)
        {
            // CharOffset counts only characters, while GetOffsetToPosition and GetPositionAtOffset
            // also count element boundaries.
            return (int)textPointer.GetType().GetProperty("CharOffset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(textPointer, null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            _logger.LogTrace($"OnPreviewKeyDown {e.Key,-5} {e.Timestamp,10}");
            // Keys at 1000 and 1005 ms give a lag of 5, which starts the copy-back. A negative lag
            // from out-of-order timestamps is ignored.
            int lag = e.Timestamp - lastKeyDownTimestamp;
            if (tbText != null && lag >= 0 && lag < 10 && _copyTxtBackTask == null)
            {
                ScheduleCopyBackTask();
            }
            lastKeyDownTimestamp = e.Timestamp;
        }

        private void ScheduleCopyBackTask()
        {
            _logger.LogDebug("Starting Copy Back Task");
            // Pointers and character offsets are captured before focus moves. The callback
            // compares them to find out whether keystrokes already in the queue changed the
            // document in the meantime.
            TextPointer oldPos = CaretPosition;
            TextPointer oldSelStart = Selection.Start;
            TextPointer oldSelEnd = Selection.End;
            var oldText = Text;
            int oldPosCharPos = GetCharOffset(oldPos);
            int oldSelStartPos = GetCharOffset(oldSelStart);
            int oldSelEndPos = GetCharOffset(oldSelEnd);
            var oldSelectionIsSelecion = !(oldPosCharPos == oldSelStartPos && oldSelStartPos == oldSelEndPos);
            _logger.LogDebug($"oldPos {GetCharOffset(oldPos),4}  oldPosCharPos {oldPosCharPos,4}\r\n  oldSelStart CharOffset {GetCharOffset(oldSelStart),4}\r\n  oldSelEnd CharOffset {GetCharOffset(oldSelEnd),4}\r\n  oldText {oldText} Text {Text}");
            // Moving focus sends all following keystrokes to the hidden TextBox. The callback runs
            // at Background priority, below input, so queued keys are processed first.
            tbText.Focus();
            _copyTxtBackTask = Dispatcher.InvokeAsync(() => CopyTxtBackDisp(oldPos, oldPosCharPos, oldText, oldSelectionIsSelecion, oldSelStart, oldSelEnd), DispatcherPriority.Background).Task;
            _copyTxtBackTask.FireAndLogException(_logger);
        }

        private void CopyTxtBackDisp(TextPointer oldPos, int oldPosCharPos, string oldText, bool oldSelectionSelecion, TextPointer oldSelStart, TextPointer oldSelEnd)
        {
			// Cleared first so that the next burst of fast typing can schedule a new copy-back.
			_copyTxtBackTask = null;

			int posCharPos = GetCharOffset(oldPos);
			bool textPointerChanged = !oldPosCharPos.Equals(posCharPos);
			bool textChanged = !oldText.Equals(Text);

			_logger.LogDebug($"oldPos {posCharPos,4}  oldPosCharPos {oldPosCharPos,4}\r\n  oldSelStart CharOffset {GetCharOffset(oldSelStart),4}\r\n  oldSelEnd CharOffset {GetCharOffset(oldSelEnd),4}\r\n  oldText {oldText} Text {Text}");
			_logger.LogDebug("Disp Copy Back: txtBox= '" + tbText.Text + "'");
            _logger.LogDebug("Disp Copy Back: oldText='" + oldText + "' and Text='" + Text + "'");

            TextPointer newCarretPosition;

			// If the text is unchanged but the pointer moved, newCarretPosition stays null. The
			// buffer is then not inserted, yet it is still cleared below.
			if (!textChanged && textPointerChanged)
			{
                _logger.LogError("The textpointer changed but the text did not change, should not be possible, Buffer ist not copied back.");
                newCarretPosition = null;
            }
			else if (!oldSelectionSelecion)
			{
				// The text grew while the pointer kept its character offset, so the insert point
				// moves forward by the length difference. For example, from "ab" with the caret at
				// 2 to "abc" gives an insert at offset 3.
				if (textChanged && !textPointerChanged)
				{
					//Post processing
					newCarretPosition = GetTextPointerForCharOffset(oldPos, Text.Length - oldText.Length);
				}
				else
				{
					// No post processing
					newCarretPosition = oldPos;
				}
			}
			else
            {
                // The text is unchanged, so no keystroke replaced the selection yet. The selection
                // is deleted here and the buffered text replaces it.
                if (!textChanged)
                {
                    // No Post processing --> Delete Selection
                    oldSelStart.DeleteTextInRun(oldSelStart.GetOffsetToPosition(oldSelEnd));
                    newCarretPosition = oldSelStart;
                }
				else if (!textPointerChanged)
				{
					//Post processing
					int lenDelta = Text.Length - oldText.Length;
					// Symbol distance across the old selection, added to the length change to find
					// the insert point from the selection start.
					int selRange = oldSelStart.GetOffsetToPosition(oldSelEnd);
					newCarretPosition = GetTextPointerForCharOffset(oldSelStart, lenDelta + selRange);
				}
				else
				{
					// No post processing
					newCarretPosition = oldPos;
				}
			}

			// Copy back Text
			newCarretPosition?.InsertTextInRun(tbText.Text);
			// The length is read before the hidden box is cleared, so the caret can be placed
			// after the inserted text.
			var insertedTextLength = tbText.Text.Length;
			tbText.Text = "";

			_logger.LogDebug("Disp Copy Back: RESULT='" + Text + "'");

			// Scroll with carret to show text in textbox in view
			ScrollToHome();
			// Scrolling to the start and then to the end brings the end of the text into view.
			ScrollToEnd();

			// Focus runs OnGotKeyboardFocus, which may select all; the caret is set afterwards. If
			// walking past the inserted text fails, the caret falls back to the document end.
			Focus();
			if (newCarretPosition != null)
			{
				CaretPosition = GetTextPointerForCharOffset(newCarretPosition, insertedTextLength) ?? Document.ContentEnd ;
			}
        }



        #endregion

        #region Caret index

        private void RtbText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _logger.LogTrace($"RtbText_KeyUp {e.Key,-5} {e.Timestamp,10}");
                // Deferred to Background so that pending input and any earlier queued copy-back
                // finish first and Text is complete when the events fire.
                Dispatcher.InvokeAsync(() =>
                {
                    _logger.LogTrace("Disp: RaiseSearchTextChanged");
                    RaiseSearchTextChanged(true);

                }, DispatcherPriority.Background).Task.FireAndLogException(_logger);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Every focus gain selects all, except while the mouse is over the box with the right
            // button pressed.
            if (!IsMouseOver || Mouse.RightButton != MouseButtonState.Pressed)
            {
                SelectAll();
            }
        }

        public int GetCaretIndex()
        {
            TextPointer p = CaretPosition;
            // The offset from the caret line's start counts symbols, not only characters, and is
            // clamped at 0.
            var ret = CaretPosition.GetLineStartPosition(0).GetOffsetToPosition(p);
            return Math.Max(ret,0);
        }

        public void SetCaretIndexToEnd()
        {
            // The overshoot is pulled back by SetCaretIndex to the last valid position.
            SetCaretIndex(Text.Length + 5); // mehr hinten wird runtergezogen
        }

        public void SetCaretIndex(int pos)
        {
            TextPointer start = CaretPosition.GetLineStartPosition(0);
            TextPointer ret = start.GetPositionAtOffset(pos);
            // A position past the end gives null, so pos is decreased one step at a time until a
            // pointer exists. If none is found, the caret stays where it is.
            if (ret == null && pos > 0)
            {
                while (ret == null && pos > 0)
                {
                    pos--;
                    ret = start.GetPositionAtOffset(pos);
                }
            }
            if (ret != null)
            {
                CaretPosition = ret;
            }
        }

        //From https://social.msdn.microsoft.com/Forums/vstudio/en-US/e22b247a-7c14-4109-8de8-eee9a78d7658/advancing-a-textpointer-by-a-logical-not-direct-number-of-characters
        public static TextPointer GetTextPointerForCharOffset(TextPointer textPointer, int deltaCharOffset)
        {
            // Walks by symbols until CharOffset reaches the target, so element boundaries in
            // between are skipped. From offset 2 with delta 3 the target is 5. If the first jump
            // lands at 4, it steps one symbol more. It returns null for a target below 0 or when
            // it runs off the document.
            if (deltaCharOffset == 0) return textPointer;
            int targetCharOffset = GetCharOffset(textPointer) + deltaCharOffset;
            int direction = Math.Sign(deltaCharOffset);

            if (targetCharOffset < 0) return null;

            TextPointer ret = textPointer.GetPositionAtOffset(deltaCharOffset);
            while (ret != null && GetCharOffset(ret) != targetCharOffset)
            {
                ret = ret.GetPositionAtOffset(direction);
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// The setters are internal, so only this assembly can fill in the values that handlers
        /// receive.
        /// </summary>
        public class SearchTextChangedEventArgs
        {
            public string NewValue { get; internal set; }
            public bool Return { get; internal set; }
        }
    }
}
