/*
 * Shows a list of suggestions in a popup under a text box and writes the chosen suggestion back
 * into the box's text, much like IntelliSense. Key and text events from the attached box feed a
 * counter and several flags that decide when a query is due. ScheduleSuggestionsUpdate runs the
 * first query at once and defers later ones to a 60 ms timer. UpdateSuggestions asks the
 * ISuggestionService asynchronously and stores the result in the view model that the picker UI is
 * bound to. The picker reports highlight and confirm events, which rewrite the text as prefix,
 * suggestion and postfix and then move the caret. Handlers are attached on Loaded and removed on
 * Unloaded, against whichever text box is set at that moment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.DataModel;
using UITreeExtensions = QUAVABEX.UI.UITreeExtensions;
using QUAVABEX.UI.Threading;
using System.ComponentModel;
using Microsoft.Extensions.Logging;


namespace QUAVABEX.UI.Controls.InputFields
{
    public class SuggestionsPopup<T> : NonTopmostPopup
    {
        /// <summary>
        /// Each popup has one view model. It becomes the DataContext of whatever SelectionPickerUI
        /// is set, and every method here that rewrites the text reads its SuggestionResult.
        /// </summary>
        private readonly SuggestionsPopupViewModel<T> viewModel = new SuggestionsPopupViewModel<T>();

        public SuggestionsPopup()
        {
            Loaded += UserControl_Loaded;
            Unloaded += UserControl_Unloaded;
            AllowsTransparency = true;
            IsInZoomArea = false;
            HorizontalOffset = 0;
            VerticalOffset = 0;
            PlacementRectangle = new Rect(0, 0, 0, 0);
            FixedPlacement = FixedPlacementMode.Bottom;
            IsTopmost = false;
            MaxHeight = 250d;

            // The descriptor is kept so that Loaded and Unloaded can add and remove the same
            // IsOpen change listener on this instance.
            _isOpenPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(Popup.IsOpenProperty, typeof(Popup));
            suggestionsTimer.Tick += SuggestionsTimer_Tick;
        }
        /// <summary>
        /// Runs on every IsOpen change and once on Loaded. Closing forgets the pending request text
        /// and turns off automatic queries until a text edit or an Up/Down request sets
        /// shouldShowSuggestions again.
        /// </summary>
        private void IsOpenProperty_Changed()
        {
            if (!IsOpen)
            {
                shouldShowSuggestions = false;
                requestedSuggestionBase = null;
            }
        }



        /// <summary>
        /// Throttles queries: the first request runs at once and starts this 60 ms timer, and
        /// requests that arrive while it runs are deferred to its tick.
        /// </summary>
        private readonly DispatcherTimer suggestionsTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(60) };


        /// <summary>
        /// Die Datenpipeline für die Vorschläge.
        /// <para>Hierüber beziehen Sie die automatisch angezeigten oder manuell angeforderten Vorschläge.</para>
        /// <para>Prüfen Sie unbedingt <see cref="SuggestionResult{ThePopupTSelectionType}.SuggestionSource"/> ob der Vorschlag zur aktuell eingegebenen Zeichenfolge gehört, das ist nicht bei allen Vorschlägen der Fall.</para>
        /// <para>Die interessanten Suchbegriff-Informationen finden Sie im Attribut <see cref="SuggestionResult{ThePopupTSelectionType}.SuggestionSource"/></para>
        /// </summary>
        public static DependencyProperty SuggestionServiceProperty = DependencyProperty.Register("SuggestionService", typeof(ISuggestionService<T>), typeof(SuggestionsPopup<T>));
        public ISuggestionService<T> SuggestionService
        {
            get
            {
                return (ISuggestionService<T>)GetValue(SuggestionServiceProperty);
            }
            set
            {
                SetValue(SuggestionServiceProperty, value);
            }
        }

        /// <summary>
        /// Benachrichtigt, daß sich Text, Caret- oder Selection innerhalb der Suchbegriff geändert haben.
        /// </summary>
        public static readonly DependencyProperty SearchBoxProperty = DependencyProperty.Register("SearchBox", typeof (TextBoxBase), typeof (SuggestionsPopup<T>), new PropertyMetadata(SearchBoxProperty_Changed));
        /// <summary>
        /// <para>DIe TextBox in der sich der Benutzer die aktuelle suchen Zeichenfolge im UI bearbeiten kann und wird.</para>
        /// <para>Das SuggestionsBoxzeigt an dieser Stelle die Vorschlagsliste für den ganzen Suchstring oder Teile davon. In der kompletten Suchzeichenfolge kann mehrfach ein Suchbegriffs-String abgebildet werden,aber nur einer davon ist jeweils editierbar.</para>
        ///<para> Das Benutzerinterface verhält sich wie in Google oder IntelliSense.</para>
        /// </summary>
        public TextBoxBase SearchBox
        {
            get { return (TextBoxBase)GetValue(SearchBoxProperty); }
            set { SetValue(SearchBoxProperty, value); }
        }
        /// <summary>
        /// Afterwards exactly one of the three typed fields is set, or none for null. The type
        /// tests run ActionTextBox first, then TextBox, then CaretIndexTextBox, and every accessor
        /// below tests them in the same order. Any other TextBoxBase throws NotSupportedException.
        /// Handlers are not moved here, because Loaded and Unloaded attach them to whichever field
        /// is set at that time.
        /// </summary>
        private static void SearchBoxProperty_Changed(object obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is SuggestionsPopup<T>)
            {
                var popup = obj as SuggestionsPopup<T>;

                popup.actionTextBox = null;
                popup.textBox = null;
                popup.caretIndexTextBox = null;

                if (args.NewValue != null)
                {
                    if (args.NewValue is ActionTextBox)
                    {
                        popup.actionTextBox = args.NewValue as ActionTextBox;
                    }
                    else if (args.NewValue is TextBox)
                    {
                        popup.textBox = args.NewValue as TextBox;
                    }
                    else if (args.NewValue is CaretIndexTextBox)
                    {
                        popup.caretIndexTextBox = args.NewValue as  CaretIndexTextBox;
                    }
                    else
                        throw new NotSupportedException($"Der Typ {args.NewValue.GetType().Name} wird von {nameof(SuggestionsPopup<T>)} nicht als {nameof(SearchBox)} unterstützt.");
                }
            }
        }

        /// <summary>
        /// Das optionale UI der Vorschlagsauswahl. Dieses UI sollte die Angebotlisten anzeigen. 
        /// 
        /// <para>Dieses zusätztliche UI vervollständigt und überschreibt das interne DataBinding mit einem <see cref="SuggestionResult{ThePopupTSelectionType}.SuggestionSource"/></para>
        /// <para>und <see cref="SuggestionResult{ThePopupTSelectionType}.SuggestionPostfix"/> basierten Anzeigekonzept.</para>
        /// <para>Hiermit können beliebige Anzeigen genutzt werden, wenn sie sich an die Interfaces von INotifyPropertyChanged usw. halten.</para>
        /// </summary>
        public static readonly DependencyProperty SelectionPickerUIProperty = DependencyProperty.Register("SelectionPickerUI", typeof (FrameworkElement), typeof (SuggestionsPopup<T>), new PropertyMetadata((object) null, new PropertyChangedCallback(SelectionPickerUIChanged)));
        /// <summary>
        /// Das optionale UI der Vorschlagsauswahl. Dieses UI sollte die Angebotlisten anzeigen. 
        /// 
        /// <para>Dieses zusätztliche UI vervollständigt und überschreibt das interne DataBinding mit einem <see cref="SuggestionResult{ThePopupTSelectionType}.SuggestionSource"/></para>
        /// <para>und <see cref="SuggestionResult{ThePopupTSelectionType}.SuggestionPostfix"/> basierten Anzeigekonzept.</para>
        /// <para>Hiermit können beliebige Anzeigen genutzt werden, wenn sie sich an die Interfaces von INotifyPropertyChanged usw. halten.</para>
        /// </summary>
        public FrameworkElement SelectionPickerUI
        {
            get { return (FrameworkElement)GetValue(SelectionPickerUIProperty); }
            set { SetValue(SelectionPickerUIProperty, value); }
        }
        /// <summary>
        /// If the new UI also implements IPicker&lt;T&gt;, it becomes SelectionPicker, which moves
        /// the selection event subscriptions; otherwise the previous picker stays. The old UI's
        /// Width goes back to NaN (auto), which replaces its width binding. The new UI's width is
        /// bound to the placement target's ActualWidth, it is shown as the popup's Child, and it
        /// gets the view model as its DataContext.
        /// </summary>
        private static void SelectionPickerUIChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = d as SuggestionsPopup<T>;
            if (popup == null)
                return;

            if (e.NewValue is IPicker<T>)
            {
                popup.SelectionPicker = e.NewValue as IPicker<T>;
            }
            var fromValue = e.OldValue as FrameworkElement;
            if (fromValue != null)
                fromValue.Width = double.NaN;

            popup.Child = null;
            var toValue = e.NewValue as FrameworkElement;
            if (toValue != null)
            {
                toValue.SetBinding(WidthProperty, new Binding("PlacementTarget.ActualWidth") { Source = popup });
                popup.Child = toValue;
                toValue.DataContext = popup.viewModel;
            }
        }

        /// <summary>
        /// Das Auswahl UserControl.
        /// </summary>
        public static readonly DependencyProperty SelectionPickerProperty = DependencyProperty.Register("SelectionPicker", typeof (IPicker<T>), typeof (SuggestionsPopup<T>), new PropertyMetadata((object) null, new PropertyChangedCallback(SelectionPickerChanged)));
        private IPicker<T> SelectionPicker
        {
            get { return (IPicker<T>)GetValue(SelectionPickerProperty); }
            set { SetValue(SelectionPickerProperty, value); }
        }

        /// <summary>
        /// Moves the SelectionChanged and SelectionConfirmed subscriptions from the old picker to
        /// the new one, so only the current picker can rewrite the text.
        /// </summary>
        private static void SelectionPickerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = d as SuggestionsPopup<T>;
            if (popup == null)
                return;

            if (e.OldValue != null)
            {
                var fromValue = e.OldValue as IPicker<T>;
                if (fromValue != null)
                {
                    fromValue.SelectionChanged -= popup.SelectionPicker_SelectionChanged;
                    fromValue.SelectionConfirmed -= popup.SelectionPicker_SelectionConfirmed;
                }
            }
            if (e.NewValue != null)
            {
                var toValue = e.NewValue as IPicker<T>;
                if (toValue != null)
                {
                    toValue.SelectionChanged += popup.SelectionPicker_SelectionChanged;
                    toValue.SelectionConfirmed += popup.SelectionPicker_SelectionConfirmed;
                }
            }
        }
        /// <summary>
        /// Runs while the user moves through the list. With nothing selected, the text reverts to
        /// the request's source text and the caret returns to the end of the typed base. With a
        /// selection, the base is swapped for the suggestion's display text. Example: prefix "foo
        /// ", postfix " baz" and display text "bar" give "foo bar baz" with the caret at 4 + 3 = 7.
        /// SuggestionSwitched records which of the two states the text is in.
        /// </summary>
        void SelectionPicker_SelectionChanged(OptionalValue<T> obj)
        {
            if (!SelectionPicker.Selected.HasValue)
            {
                viewModel.SuggestionSwitched = false;
                SearchText = viewModel.SuggestionResult.SuggestionSource.Text;
                MoveCursor(viewModel.SuggestionResult.SuggestionPrefix.Length + viewModel.SuggestionResult.SuggestionBase.Length);
                return;
            }
            viewModel.SuggestionSwitched = true;
            var text = SuggestionService.DisplayTextConverter(SelectionPicker.Selected.Value);

            SearchText = viewModel.SuggestionResult.SuggestionPrefix
                + text + viewModel.SuggestionResult.SuggestionPostfix;

            MoveCursor(viewModel.SuggestionResult.SuggestionPrefix.Length + text.Length);
        }
        /// <summary>
        /// Confirming appends a space after the suggestion. With the example above the text becomes
        /// "foo bar  baz" and the caret sits at 8, just past the space. The popup then closes and
        /// the switched state is cleared.
        /// </summary>
        void SelectionPicker_SelectionConfirmed(T selectedSuggestion)
        {
            var text = SuggestionService.DisplayTextConverter(selectedSuggestion);

            SearchText = viewModel.SuggestionResult.SuggestionPrefix
                + text + " " + viewModel.SuggestionResult.SuggestionPostfix;

            MoveCursor(viewModel.SuggestionResult.SuggestionPrefix.Length + text.Length + 1);
            IsOpen = false;
            viewModel.SuggestionSwitched = false;
        }

        string SearchText
        {
            get
            {
                if (actionTextBox != null)
                    return actionTextBox.Text;
                if (textBox != null)
                    return textBox.Text;
                if (caretIndexTextBox != null)
                    return caretIndexTextBox.Text;
                return null;
            }
            set
            {
                // Zeroing the pending-edit counter means the TextChanged raised by this assignment
                // skips the query, so text written by the popup itself never starts a new
                // suggestion round.
                shouldUpdateSuggestions = 0;
                if (actionTextBox != null)
                    actionTextBox.Text = value;
                else if (textBox != null)
                    textBox.Text = value;
                else if (caretIndexTextBox != null)
                    caretIndexTextBox.Text = value;
            }
        }
        int CaretIndex
        {
            get
            {
                if (actionTextBox != null)
                    return actionTextBox.CaretIndex;
                if (textBox != null)
                    return textBox.CaretIndex;
                // For the rich-text box, the caret index is the plain-text length from the
                // document start to the selection end, with "\r\n" removed so block breaks do not
                // count. With no box set, the result is -1.
                if (caretIndexTextBox != null)
                    return new TextRange(caretIndexTextBox.Document.ContentStart, caretIndexTextBox.Selection.End).Text.Replace("\r\n", "").Length;
                return -1;
            }
        }
        (int start, int length) SearchTextSelection
        {
            get
            {
                if (actionTextBox != null)
                    return (actionTextBox.SelectionStart, actionTextBox.SelectionLength);
                if (textBox != null)
                    return (textBox.SelectionStart, textBox.SelectionLength);
                if (caretIndexTextBox != null)
                {
                    // Start and end are counted in characters the same way as CaretIndex, so the
                    // length is their difference; selecting "ab" after "x" gives (1, 2).
                    var start = new TextRange(caretIndexTextBox.Document.ContentStart, caretIndexTextBox.Selection.Start).Text.Replace("\r\n", "").Length;
                    var end = new TextRange(caretIndexTextBox.Document.ContentStart, caretIndexTextBox.Selection.End).Text.Replace("\r\n", "").Length;

                    return (start, end - start);
                }
                return (0, 0);
            }
        }
        void MoveCursor(int index)
        {
            if (actionTextBox != null)
                actionTextBox.Select(index, 0);
            else if (textBox != null)
                textBox.Select(index, 0);
            else if (caretIndexTextBox != null)
            {
                // GetPositionAtOffset counts element boundaries as symbols, not only characters,
                // and the index is shifted by two before the lookup. A null result, meaning the
                // offset is past the end, leaves the caret where it is.
                var position = caretIndexTextBox.Document.ContentStart.GetPositionAtOffset(index + 2);
                if (position != null)
                {
                    caretIndexTextBox.Selection.Select(position, position);
                }
            }
        }

        private readonly DependencyPropertyDescriptor _isOpenPropertyDescriptor;
        /// <summary>
        /// Prevents the IsOpen listener from being added twice if Loaded fires again without an
        /// Unloaded in between.
        /// </summary>
        private bool _isOpenChangeRegistered;

        private void IsPropertyChangeHandler(object sender, EventArgs __)
        {
            IsOpenProperty_Changed();
        }


        /// <summary>
        /// Handlers go to whichever box SearchBox held when the control loaded. Only ActionTextBox
        /// and CaretIndexTextBox expose TextExecute, which closes the popup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isOpenChangeRegistered)
            {
                _isOpenPropertyDescriptor.AddValueChanged(this, IsPropertyChangeHandler);
            }
            _isOpenChangeRegistered = true;
            // Brings the flags in line with the current IsOpen value, because changes made before
            // the listener existed were not seen.
            IsOpenProperty_Changed();

            TextBoxBase b = null;

            if (actionTextBox != null)
            {
                b = actionTextBox;
                actionTextBox.TextExecute += TextBox_TextExecute;
            }
            else if (textBox != null)
            {
                b = textBox;
            }
            else if (caretIndexTextBox != null)
            {
                b = caretIndexTextBox;
                caretIndexTextBox.TextExecute += TextBox_TextExecute;
            }

            if (b != null)
            {
                b.TextChanged += SearchBox_TextChanged;
                b.SelectionChanged += SearchBox_SelectionChanged;
                BaseWindow.AddPreKeyDownHandler(b, SearchBox_KeyDownPriority);
                b.PreviewKeyDown += SearchBox_PreviewKeyDownNormal;
                b.PreviewTextInput += SearchBox_PreviewTextInput;
                b.LostKeyboardFocus += SearchBox_LostKeyboardFocus;
            }

            // The window is found through the logical tree and kept, so that Unloaded detaches
            // from the same instance. Without a window, neither deactivation nor zoom affects the
            // popup.
            _parentWindow = UITreeExtensions.FindLogicalParent<Window>((DependencyObject)this);
            if (_parentWindow != null)
            {
                _parentWindow.Deactivated += ParentWindow_Deactivated;
                var baseWindow = _parentWindow as BaseWindow;
                if (baseWindow != null) baseWindow.ZoomChanged += Wnd_ZoomChanged;
            }
        }

        /// <summary>
        /// Mirrors Loaded step for step, detaching from the box set at this moment and from the
        /// window found on load.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_isOpenChangeRegistered)
            {
                _isOpenPropertyDescriptor.RemoveValueChanged(this, IsPropertyChangeHandler);
            }
            _isOpenChangeRegistered = false;

            TextBoxBase b = null;

            if (actionTextBox != null)
            {
                b = actionTextBox;
                actionTextBox.TextExecute -= TextBox_TextExecute;
            }
            else if (textBox != null)
            {
                b = textBox;
            }
            else if (caretIndexTextBox != null)
            {
                b = caretIndexTextBox;
                caretIndexTextBox.TextExecute -= TextBox_TextExecute;
            }

            if (b != null)
            {
                b.TextChanged -= SearchBox_TextChanged;
                b.SelectionChanged -= SearchBox_SelectionChanged;
                BaseWindow.RemovePreKeyDownHandler(b, SearchBox_KeyDownPriority);
                b.PreviewKeyDown -= SearchBox_PreviewKeyDownNormal;
                b.PreviewTextInput -= SearchBox_PreviewTextInput;
                b.LostKeyboardFocus -= SearchBox_LostKeyboardFocus;
            }

            if (_parentWindow != null)
            {
                _parentWindow.Deactivated -= ParentWindow_Deactivated;
                var baseWindow = _parentWindow as BaseWindow;
                if (baseWindow != null) baseWindow.ZoomChanged -= Wnd_ZoomChanged;
            }
        }




        void Wnd_ZoomChanged()
        {
            ReOpen();
        }
        /// <summary>
        /// Each user edit raises the counter before this event, and each TextChanged consumes one
        /// pending edit. Example: typing "a" sets the counter to 1 in PreviewTextInput, and this
        /// handler drops it to 0 and schedules a query. Text set through SearchText leaves the
        /// counter at 0 and is ignored. A fresh edit also turns showing back on and clears the
        /// switched state.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (shouldUpdateSuggestions > 0)
            {
                shouldUpdateSuggestions--;
                shouldShowSuggestions = true;
                viewModel.SuggestionSwitched = false;

                _logger.LogTrace("SearchBox_TextChanged calling ScheduleSuggestionsUpdate because shouldUpdateSuggestions was {0}", shouldUpdateSuggestions +1);
                ScheduleSuggestionsUpdate();
            }
        }
        /// <summary>
        /// Decides whether a caret or selection move needs a new query. wordChanged compares the
        /// text with the text of the pending request, or with the last result's source when no
        /// request is pending. cursorChangedToDifferentWord is evaluated only once after a Home,
        /// End, Left or Right key, and only when a result with a prefix exists.
        /// </summary>
        private void SearchBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            bool wordChanged = (requestedSuggestionBase ?? viewModel.SuggestionResult.SuggestionSource.Text) != SearchText;

            bool cursorChangedToDifferentWord = false;
            if (checkSuggestionSource)
            {
                if (viewModel.SuggestionResult.SuggestionPrefix != null)
                {
                    checkSuggestionSource = false;
                    // The editable word starts at the end of the prefix and spans the base length.
                    // It spans the picked suggestion's display length instead when the text no
                    // longer equals the source and the picker has a selection. Example: prefix "a
                    // b " (4) and base "ca" (2) keep the caret within 4..6, so a caret at 3 or 7
                    // counts as a different word.
                    cursorChangedToDifferentWord = (CaretIndex < viewModel.SuggestionResult.SuggestionPrefix.Length) ||
                                                   (CaretIndex > viewModel.SuggestionResult.SuggestionPrefix.Length +
                                                    ((viewModel.SuggestionResult.SuggestionSource.Text != SearchText && SelectionPicker.Selected.HasValue)
                                                    ? SuggestionService.DisplayTextConverter(SelectionPicker.Selected.Value).Length
                                                    : viewModel.SuggestionResult.SuggestionBase.Length));
                }
            }
            // No query runs while suggestions are off, or while the text shows a picked suggestion
            // that the picker itself wrote.
            if (shouldShowSuggestions && !viewModel.SuggestionSwitched && (wordChanged || cursorChangedToDifferentWord))
            {
                _logger.LogTrace("SearchBox_SelectionChanged calling ScheduleSuggestionsUpdate because shouldShowSuggestions={0} && (!viewModel.SuggestionSwitched)={1} && (wordChanged={2} || cursorChangedToDifferentWord={3})",
                    shouldShowSuggestions, (!viewModel.SuggestionSwitched), wordChanged, cursorChangedToDifferentWord);
                ScheduleSuggestionsUpdate();
            }
        }
        /// <summary>
        /// If a request came in during the last interval, the timer runs one more interval instead
        /// of stopping. The deferred query then runs with the current text, provided suggestions
        /// are still wanted.
        /// </summary>
        private void SuggestionsTimer_Tick(object sender, EventArgs e)
        {
            if (!doNotStopSuggestionTimer)
            {
                suggestionsTimer.Stop();
            }
            else
            {
                doNotStopSuggestionTimer = false;
            }
            if (shouldShowSuggestions && doUpdateSuggestions)
            {
                UpdateSuggestions();
            }
        }
        void TextBox_TextExecute(TextExecuteEventArgs e)
        {
            IsOpen = false;
        }
        /// <summary>
        /// Leaving the box drops any highlighted suggestion and closes the list.
        /// </summary>
        void SearchBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectionPicker.ClearSelection();
            IsOpen = false;
        }

        /// <summary>
        /// When the timer is idle, runs a query immediately and starts the 60 ms interval; while
        /// the timer runs, it only marks a deferred query. Example: changes at 0 ms and 20 ms query
        /// at 0 ms, and the 20 ms change is queried at the 60 ms tick.
        /// </summary>
        private void ScheduleSuggestionsUpdate()
        {
            if (suggestionsTimer != null)
            {
                if (suggestionsTimer.IsEnabled)
                {
                    doNotStopSuggestionTimer = true;
                    doUpdateSuggestions = true;
                    return;
                }

                UpdateSuggestions();
                doUpdateSuggestions = false;
                suggestionsTimer.Start();
            }
        }

        /// <summary>
        /// Registered through BaseWindow.AddPreKeyDownHandler and also called from
        /// SearchBox_PreviewKeyDownNormal. Escape is consumed only while the list is open, so a
        /// closed popup lets Escape reach other handlers, and a second call after closing does
        /// nothing.
        /// </summary>
        void SearchBox_KeyDownPriority(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (IsOpen)
                {
                    SelectionPicker.ClearSelection();
                    IsOpen = false;
                    e.Handled = true;
                }
            }
        }

        void SearchBox_PreviewKeyDownNormal(object sender, KeyEventArgs e)
        {
            SearchBox_KeyDownPriority(sender, e);

            switch (e.Key)
            {
                // Enter closes the list; any highlighted suggestion is already in the text.
                case Key.Enter:
                    IsOpen = false;
                    break;
                // Backspace and Delete change the text without raising PreviewTextInput, so the
                // pending edit is counted here; Space is counted here as well.
                case Key.Back:
                case Key.Space:
                case Key.Delete:
                    shouldUpdateSuggestions += 1;
                    _logger.LogTrace("SearchBox_PreviewKeyDownNormal shouldUpdateSuggestions++={0}", shouldUpdateSuggestions);
                    break;
                // Caret navigation may leave the current word, and the next SelectionChanged
                // checks that once.
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Right:
                    checkSuggestionSource = true;
                    break;
                // When the text holds a picked suggestion, Tab is swallowed, further suggestions
                // are turned off, and a Space key-down is raised on the search box in its place.
                // The list closes at the end of this handler.
                case Key.Tab:
                    if (IsOpen)
                    {
                        if (viewModel.SuggestionSwitched)
                        {
                            shouldShowSuggestions = false;
                            e.Handled = true;
                            if (SearchBox != null)
                                SearchBox.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,
                                    PresentationSource.FromVisual(SearchBox), 0, Key.Space)
                                { RoutedEvent = Keyboard.KeyDownEvent });
                        }
                    }
                    break;
                case Key.Up:
                case Key.Down:
                    // Up and Down need a result with a base. When the list is open, they move the
                    // highlight and the picker's SelectionChanged rewrites the text. When it is
                    // closed, they request a list for the current caret state if the service can
                    // serve it.
                    if (viewModel.SuggestionResult.SuggestionBase != null)
                    {
                        if (IsOpen && shouldShowSuggestions)
                        {
                            if (e.Key == Key.Up)
                                SelectionPicker.SelectPrevious();
                            else
                                SelectionPicker.SelectNext();
                            e.Handled = true;
                        }
                        else if (SuggestionService.CanGet(CreateRequestForCurrentState()))
                        {
                            _logger.LogTrace($"SearchBox_PreviewKeyDownNormal calling ScheduleSuggestionsUpdate because key={e.Key}, SuggestionBase != NULL, IsOpen={IsOpen}, {nameof(shouldShowSuggestions)}={shouldShowSuggestions}");
                            ScheduleSuggestionsUpdate();
                            e.Handled = true;
                        }
                    }
                    break;
            }
            // Closes the list whenever suggestions are off after this key, for example after a Tab
            // over a picked suggestion.
            if (!shouldShowSuggestions)
                IsOpen = false;
        }

        /// <summary>
        /// Every typed character counts one pending edit for the TextChanged that follows.
        /// </summary>
        void SearchBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            shouldUpdateSuggestions += 1;
            _logger.LogTrace("SearchBox_PreviewTextInput shouldUpdateSuggestions++={0}", shouldUpdateSuggestions);
        }

        /// <summary>
        /// Empty, whitespace-only or missing text closes the list. Otherwise the current text is
        /// remembered as the pending request. The previous source is passed as the old request only
        /// when the last result had suggestions. If the service cannot serve the new request,
        /// suggestions are turned off and the list closes.
        /// </summary>
        void UpdateSuggestions()
        {
            if (!String.IsNullOrWhiteSpace(SearchText))
            {
                requestedSuggestionBase = SearchText;
                var oldRequest = viewModel.SuggestionResult.Suggestions != null ? viewModel.SuggestionResult.SuggestionSource : OptionalValue<SuggestionRequest>.Empty;
                var newRequest = CreateRequestForCurrentState();
                var localSuggestionService = SuggestionService;
                if (!localSuggestionService.CanGet(newRequest))
                {
                    shouldShowSuggestions = false;
                    IsOpen = false;
                    return;
                }
                shouldShowSuggestions = true;

                _logger.LogTrace("UpdateSuggestions newRequest Text='{0}', CaretPosition={1}", newRequest.Text, newRequest.CaretPosition);

                // The service was read once into a local, so the deferred call uses the instance
                // that answered CanGet. A result with suggestions replaces the view model's result
                // and opens the list only if it has entries and the box has focus. A result
                // without a list keeps the old result and may open the list for it, and a missing
                // value changes nothing. Failures are logged and flagged on the view model.
                _suggestionsExecutor
                    .Execute((_ => localSuggestionService.GetAsync(oldRequest, newRequest)),
                    (result, _) =>
                    {
                        if (result.HasValue)
                        {
                            if (result.Value.Suggestions != null)
                            {
                                viewModel.SuggestionRefreshErrored = false;
                                viewModel.SuggestionResult = result.Value;
                                if (SearchBox.IsKeyboardFocused)
                                    IsOpen = shouldShowSuggestions && (viewModel.SuggestionResult.Suggestions?.Any() ?? false);
                                // Clearing the pending text makes SearchBox_SelectionChanged
                                // compare against the new result's source from now on.
                                requestedSuggestionBase = null;
                            }
                            else
                            {
                                if (!IsOpen && SearchBox.IsKeyboardFocused)
                                    IsOpen = shouldShowSuggestions && (viewModel.SuggestionResult.Suggestions?.Any() ?? false);
                            }
                        }
                    },
                    ex =>
                    {
                        _logger.LogError(ex, "Fehler beim Aktualisieren der Vorschläge.");
                        viewModel.SuggestionRefreshErrored = true;
                    });
            }
            else
            {
                IsOpen = false;
            }
        }

        /// <summary>
        /// Packs text, caret index and selection; for the rich-text box these are plain-character
        /// counts.
        /// </summary>
        private SuggestionRequest CreateRequestForCurrentState()
        {
            var (selectionStart, selectionLength) = SearchTextSelection;
            return new SuggestionRequest(SearchText, CaretIndex, selectionStart, selectionLength);
        }

        /// <summary>
        /// Switching away from the window closes the list.
        /// </summary>
        private void ParentWindow_Deactivated(object sender, EventArgs e)
        {
            IsOpen = false;
        }


        private readonly ILogger _logger = BDSUILog.LoggerFactory.CreateLogger<SuggestionsPopup<T>>();
        private readonly ResponseOrderedExecutorOnDispatcher _suggestionsExecutor = new ResponseOrderedExecutorOnDispatcher(DispatcherPriority.Normal);
        /// <summary>
        /// Counts pending user edits. PreviewTextInput and Backspace, Space or Delete raise it,
        /// each TextChanged lowers it, and it is zeroed when the popup writes SearchText itself.
        /// </summary>
        private int shouldUpdateSuggestions;
        /// <summary>
        /// Whether automatic queries and the open list are wanted. It is cleared on close, when the
        /// service cannot serve the text, and on Tab over a picked suggestion.
        /// </summary>
        private bool shouldShowSuggestions;
        /// <summary>
        /// Set by Home, End, Left and Right, and consumed by the next SearchBox_SelectionChanged
        /// that finds a result prefix.
        /// </summary>
        private bool checkSuggestionSource;

        /// <summary>
        /// Keeps the timer running one more interval when a request arrived during the current one;
        /// doUpdateSuggestions marks that a deferred query is owed.
        /// </summary>
        private bool doNotStopSuggestionTimer;
        private bool doUpdateSuggestions;

        /// <summary>
        /// Text of the query in flight; it becomes null once a result with suggestions arrives or
        /// the popup closes.
        /// </summary>
        private string requestedSuggestionBase;
        private Window _parentWindow;
        private ActionTextBox actionTextBox;
        private TextBox textBox;
        private CaretIndexTextBox caretIndexTextBox;
    }
}
