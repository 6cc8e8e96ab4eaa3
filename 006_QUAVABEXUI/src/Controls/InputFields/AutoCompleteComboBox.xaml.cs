/*
 * Implements a WPF combo box that filters as the user types: text in acbTextBox becomes
 * _filterText, FilterItem filters the default collection view of acbListBox, OrderComparer sorts
 * it, and the best-ranked match is preselected temporarily. Every selection change goes through
 * the private SetSelectedItem, whether it comes from keys, the mouse, filtering or the public undo
 * and default members. Temporary changes (filtering, arrow moves) leave the typed text alone.
 * Committing changes (Enter, Tab, mouse up, lost focus, public calls) reset the filter, validate
 * and raise SelectionChanged, and may close the popup and move focus. The counter
 * _inSetSelectedItem and the flags _inSetText and _inRefreshView stop the events that these
 * programmatic updates trigger from re-entering the logic. Optional empty and create placeholders
 * are appended to ItemsSource, and committing the create placeholder hands the typed text to
 * CreateNewElement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using QUAVABEX.UI.Controls.InputFields.AutoCompleteComboBoxLogic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Interop;
using EvriTia;

namespace QUAVABEX.UI.Controls.InputFields
{

	/// <summary>
	/// Interaction logic for AutoCompleteComboBox.xaml
	/// </summary>
	public partial class AutoCompleteComboBox : TooltipUserControl, INotifyPropertyChanged, IUndoable, IDefaultable, IFocusOverrideable
	{
		public delegate bool SelectionChangedEventHandler (object sender, AcbSelectionChangedEventArgs e);
		/// <summary>
		/// The handler receives the current text box text. A null return counts as a refused
		/// creation and sends focus back to the text box. A non-null return counts as a successful
		/// creation.
		/// </summary>
		public delegate object CreateNewEventHandler (object sender, string SearchText);
		public event SelectionChangedEventHandler SelectionChanged;
		public event CreateNewEventHandler CreateNewElement;

		/// <summary>
		/// Set to true when a nested SetSelectedItem call selects a real item, typically from
		/// inside a CreateNewElement handler. The outer call reads it to decide whether it must
		/// raise SelectionChanged for that item itself.
		/// </summary>
		private bool _inCreateNewElementSelectedItemSetted = false;

		/// <summary>
		/// Nesting depth of SetSelectedItem. While it is above zero, nested calls neither reset
		/// validity nor raise events, list SelectionChanged events are ignored, and SaveUndo and
		/// ResetUndo do nothing.
		/// </summary>
		private int _inSetSelectedItem = 0;
		/// <summary>
		/// Set after a temporary change that no committed SelectionChanged has followed yet. A
		/// later LostFocus then raises the event once, so listeners see the final state.
		/// </summary>
		private bool _needLostFocusChangedEvent = false;

		/// <summary>
		/// True while code writes the text box, so acbTextBox_TextChanged does not treat the write
		/// as typing and refilter.
		/// </summary>
		private bool _inSetText = false;
		/// <summary>
		/// The two Temporary values mark in-progress changes (see
		/// IsTemporarySelectedItemChangeType). MouseUp, Tab and Enter also close the popup and move
		/// focus. The remaining values commit without moving focus.
		/// </summary>
		public enum SelectedItemChangeType
		{
			TemporaryMouseOrKeyboardMove,
			TemporaryFilter,
			MouseUp,
			Tab,
			Enter,
			LostFocus,
			PublicSetFirstItem,
			PublicSetSelectedItem,
			PublicResetSelection,
			PublicSetUndoValue,
			PublicSetDefaultValue
		}

		public AutoCompleteComboBox ()
		{
			InitializeComponent();
			DefaultStyleKey = typeof(AutoCompleteComboBox);
			// The parent window is looked up on Loaded, once the control sits in the logical tree.
			Loaded += TExtendedAutoCompleteBox_Loaded;
			// Starts with the list collapsed and the no-elements text shown, because no source is
			// set yet.
			SetNoElementsTextVisibility(null);
		}

		/// <summary>
		/// Subscribes to the parent window's move and state changes so that an open popup can be
		/// placed again.
		/// </summary>
		private void TExtendedAutoCompleteBox_Loaded (object sender, RoutedEventArgs e)
		{
			Window parentWindow = this.FindLogicalParent<Window>();
			if (parentWindow != null)
			{
				parentWindow.LocationChanged += Parent_LocationChanged;
				parentWindow.StateChanged += Parent_StateChanged;
				parentWindow.Deactivated += Parent_Deactivated;
			}
		}

		/// <summary>
		/// During typing this can be a temporary filter match rather than a committed value.
		/// </summary>
		public PflegeListBoxItem SelectedItem
		{
			get
			{
				return acbListBox.SelectedItem as PflegeListBoxItem;
			}
		}

		/// <summary>
		/// Commits the first item of the filtered, sorted view, which can be a placeholder
		/// depending on SortMode.
		/// </summary>
		public void SelectFirstItem ()
		{
			if (acbListBox.Items.Count > 0)
			{
				SetSelectedItem (acbListBox.Items[0], SelectedItemChangeType.PublicSetFirstItem);
			}
		}

		/// <summary>
		/// Selects the item whose Content, cast to T and passed through f, equals Key, as a public
		/// change. Nothing happens while the popup is open unless bForceSelection is set, so an
		/// in-progress choice is not overwritten. When nothing matches, null is passed, and
		/// SetSelectedItem's rules decide whether the selection is cleared.
		/// </summary>
		public void SetSelectedItemContentByKey<T, T1> (Func<T, T1> f, T1 Key, bool bForceSelection = false)
		{
			if ((!IsPopupOpen || bForceSelection) && ItemsSource != null)
			{
				PflegeListBoxItem comboItem = acbListBox.ItemsSource.OfType<PflegeListBoxItem>().ToList().FirstOrDefault(n => n.Content != null && (T)n.Content != null && f((T)n.Content).Equals(Key));
				SetSelectedItem(comboItem);
			}
		}

		/// <summary>
		/// Row height cached by GetPageSize after the first lookup.
		/// </summary>
		private double? elementHeight;
		/// <summary>
		/// True while a view refresh runs, so the list SelectionChanged events it causes are
		/// ignored.
		/// </summary>
		private bool _inRefreshView = false;

		/// <summary>
		/// PublicResetSelection is one of the types allowed to clear the selection while a filter
		/// is typed. ResetFilter runs inside SetSelectedItem, and the text is then cleared through
		/// SetTextBoxText without refiltering. Finally the list scrolls back to the top.
		/// </summary>
		public void ResetSelection ()
		{
			SetSelectedItem(null, SelectedItemChangeType.PublicResetSelection);
			SetTextBoxText(null);

			if (acbListBox.Items.Count > 0)
			{
				acbListBox.Items.Refresh();
				ScrollToItem(0);
			}
		}

		/// <summary>
		/// Passes ItemNr straight to ScrollToVerticalOffset. Does nothing until the list's template
		/// has created its ScrollViewer.
		/// </summary>
		public void ScrollToItem (int ItemNr)
		{
			ScrollViewer scrollViewer = GetScrollViewer();

			if (scrollViewer != null)
			{
				scrollViewer.ScrollToVerticalOffset(ItemNr);
			}
		}

		ScrollViewer GetScrollViewer ()
		{
			return acbListBox.FindVisualChild<ScrollViewer>();
		}

		public void SetSelectedItem (object item)
		{
			SetSelectedItem(item, SelectedItemChangeType.PublicSetSelectedItem);
		}

		/// <summary>
		/// Central selection routine. It returns true when the change was accepted or handled by
		/// the create logic, and callers use that as e.Handled. The item is mapped to a
		/// PflegeListBoxItem from ItemsSource: a FrameworkElement through its DataContext (or, for
		/// a mouse up on anything but a ScrollViewer, the list's current selection), a
		/// PflegeListBoxItem by reference, and anything else by Content.
		/// </summary>
		private bool SetSelectedItem (object item, SelectedItemChangeType changeType)
		{
			bool temporary = IsTemporarySelectedItemChangeType(changeType);

			// Nested calls come from the list's SelectionChanged, from DoFiltering or from
			// CreateNewElement handlers. Only the outermost call resets validity and raises
			// events.
			bool inSetSelectedItemEntered = (_inSetSelectedItem > 0);

			if (!inSetSelectedItemEntered)
			{
				ResetIsValid();
			}

			// null means the normal path. true means the create logic finished without a selection
			// of its own: no event is raised and the call returns true. false means the event is
			// raised without selecting anything here.
			bool? altLogic = null;
			bool bSelectionForbidden = false;

			try
			{
				_inSetSelectedItem++;

				PflegeListBoxItem newItem = null;
				if (ItemsSource != null && item != null)
				{
					if (item is FrameworkElement)
					{
						if ((item as FrameworkElement).DataContext is PflegeListBoxItem)
						{
							newItem = (item as FrameworkElement).DataContext as PflegeListBoxItem;
						}
						else
						{
							if (changeType == SelectedItemChangeType.MouseUp && !(item is ScrollViewer))
							{
								newItem = acbListBox.SelectedItem as PflegeListBoxItem;
							}
						}
					}
					else if (item is PflegeListBoxItem)
					{
						// Confirms that the item belongs to ItemsSource. An item from anywhere
						// else maps to null and is refused.
						newItem = ItemsSource.OfType<PflegeListBoxItem>().FirstOrDefault(n => n == item);
					}
					else
					{
						newItem = ItemsSource.OfType<PflegeListBoxItem>().FirstOrDefault(n => n.Content == item);
					}

					// Committing the create placeholder asks CreateNewElement to build an element
					// from the typed text instead of selecting the placeholder. Restoring an undo
					// value skips this.
					if ((newItem is TheCreateElement) && !temporary && CreateNewElement != null && changeType != SelectedItemChangeType.PublicSetUndoValue)
					{
						// Shift+Tab on the placeholder creates nothing. altLogic false still
						// raises the event and moves focus backward.
						if (changeType == SelectedItemChangeType.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) > 0)
						{
							altLogic = false;
						}
						else
						{
							_inCreateNewElementSelectedItemSetted = false;
							// If the handler returns an element without selecting it through a
							// nested call, altLogic becomes true and the call ends silently. If
							// the handler did select one, the outer call raises SelectionChanged
							// for it.
							if (CreateNewElement(this, acbTextBox.Text) != null)
							{
								if (!_inCreateNewElementSelectedItemSetted)
								{
									altLogic = true;
								}
								else
								{
									altLogic = false;
								}
							}
							else
							{
								// A refused creation keeps the placeholder and puts focus back in
								// the text box so the user can edit the text.
								altLogic = true;
								acbTextBox.Focus();
							}
						}
					}
				}

				if (altLogic == null)
				{
					// A non-null item that maps to nothing is refused, and selection, text and
					// filter stay untouched.
					if (newItem == null && item != null)
					{
						bSelectionForbidden = true;
					}
					// Clearing the selection while a typed filter is active is refused, except for
					// DoFiltering's own temporary clearing and an explicit reset (ResetSelection or
					// a click on the 'no elements' text). This keeps the typed text and its
					// filter intact.
					if (!bSelectionForbidden && newItem == null && newItem != _TheCreateElement && !string.IsNullOrEmpty(_filterText) && changeType != SelectedItemChangeType.TemporaryFilter && changeType != SelectedItemChangeType.PublicResetSelection && changeType != SelectedItemChangeType.MouseUp)
					{
						bSelectionForbidden = true;
					}
					if (!bSelectionForbidden)
					{
						// Resetting the filter before the assignment puts every item back into the
						// view, so an item hidden by the current filter can still be selected.
						if (!temporary)
						{
							ResetFilter();
						}
						if (acbListBox.SelectedItem != newItem)
						{
							acbListBox.SelectedItem = newItem;
							// Tells an outer create call that its handler has selected a real
							// item.
							if (inSetSelectedItemEntered && newItem != null)
							{
								_inCreateNewElementSelectedItemSetted = true;
							}
						}
						// if the user has already typed something, remove the selection (such that the filter is still valid)
						if (!temporary || string.IsNullOrEmpty(_filterText))
						{
							// With no filter text, for example during arrow-key moves, the text
							// follows the selection.
							SetSelectionText();
						}

					}
				}
			}
			finally
			{
				_inSetSelectedItem--;
			}

			// Only the outermost accepted call reports the change.
			if (!inSetSelectedItemEntered && !bSelectionForbidden)
			{
				if (altLogic == null || !altLogic.Value)
				{
					bool focusAlreadyChanged = RaiseSelectionChangedEvent(changeType);
					// These are user commits: the popup closes and focus moves on, unless a
					// SelectionChanged handler set FocusAlreadyChanged.
					if (changeType == SelectedItemChangeType.MouseUp || changeType == SelectedItemChangeType.Tab || changeType == SelectedItemChangeType.Enter)
					{
						ClosePopup();
						if (!focusAlreadyChanged)
						{
							MoveFocusImpl(changeType);
						}
					}
				}
			}
			// Example: a refused item returns false, so Tab or Enter falls back to a plain focus
			// move in acbTextBox_PreviewKeyDown.
			return (!bSelectionForbidden || (altLogic != null && altLogic.Value));
		}

		/// <summary>
		/// Focus moves backward only for Shift+Tab. MoveFocusEx gets the first chance; the text
		/// box's own traversal is used when MoveFocusEx is absent or reports the move as not
		/// handled.
		/// </summary>
		private void MoveFocusImpl (SelectedItemChangeType changeType)
		{
			bool forward = !((Keyboard.Modifiers & ModifierKeys.Shift) > 0 && changeType == SelectedItemChangeType.Tab);
			bool handled = false;
			if (MoveFocusEx != null)
			{
				MoveFocusEx(this, forward, out handled);
			}
			if (MoveFocusEx == null || !handled)
			{
				acbTextBox.MoveFocus(new TraversalRequest(forward ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous));
			}
		}

		/// <summary>
		/// Arrow keys and clicks in the list arrive here as temporary moves. Assignments made
		/// inside SetSelectedItem or during a view refresh are ignored to avoid recursion.
		/// </summary>
		private void acbListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_inSetSelectedItem > 0 || _inRefreshView)
			{
				return;
			}
			SetSelectedItem(acbListBox.SelectedItem, SelectedItemChangeType.TemporaryMouseOrKeyboardMove);
		}

		/// <summary>
		/// Validates committing changes, tracks _needLostFocusChangedEvent, raises SelectionChanged
		/// and returns the handler's FocusAlreadyChanged. For LostFocus it also closes the popup,
		/// and it raises the event only when a temporary change was never committed.
		/// </summary>
		private bool RaiseSelectionChangedEvent (SelectedItemChangeType changeType)
		{
			bool temporary = IsTemporarySelectedItemChangeType(changeType);
			if (!temporary)
			{
				Validate();
			}
			if (changeType == SelectedItemChangeType.LostFocus)
			{
				ClosePopup();
				// Example: the user typed 'ab', which preselected a match temporarily, then
				// clicked elsewhere. The filter is dropped and the text shows the match's
				// DisplayMember.
				if (!string.IsNullOrEmpty(_filterText) && SelectedItem != null && SelectedItem != _TheCreateElement)
				{
					ResetFilter();
					SetSelectionText();
				}
				if (!_needLostFocusChangedEvent)
				{
					return false;
				}
				_needLostFocusChangedEvent = false;
			}
			else if (temporary)
			{
				_needLostFocusChangedEvent = true;
			}
			else if (!temporary)
			{
				_needLostFocusChangedEvent = false;
			}
			if (SelectionChanged != null)
			{
				var e = new AcbSelectionChangedEventArgs(acbListBox.SelectedItem as PflegeListBoxItem, temporary, changeType);
				SelectionChanged(this, e);
				return e.FocusAlreadyChanged;
			}
			return false;
		}



		private void SetTextBoxText (string text)
		{
			try
			{
				_inSetText = true;
				acbTextBox.Text = text;
			}
			finally
			{
				_inSetText = false;
			}
		}

		/// <summary>
		/// Shows the selected item's DisplayMember fully selected, so the next keystroke replaces
		/// it. With no selection the text is emptied. Both writes go through SetTextBoxText, so no
		/// refiltering happens.
		/// </summary>
		private void SetSelectionText ()
		{
			PflegeListBoxItem item = acbListBox.SelectedItem as PflegeListBoxItem;
			if (item != null)
			{
				SetTextBoxText(item.DisplayMember);
				acbTextBox.SelectAll();
			}
			else
			{
				SetTextBoxText("");
			}
		}

		/// <summary>
		/// Returns how many rows fit in the list: ActualHeight divided by the Height setter of the
		/// item container style. That setter is parsed once and cached, or 16 is used when the
		/// style has no such setter. Example: a list 388 high with 16-high rows gives 24.25.
		/// </summary>
		private double GetPageSize ()
		{
			if (!elementHeight.HasValue)
			{
				IEnumerable<Setter> setters = acbListBox.ItemContainerStyle.Setters.OfType<Setter>().Where(s => s.Property.Name == "Height");
				if (setters.Any())
				{
					elementHeight = double.Parse(setters.First().Value.ToString());
				}
				else
				{
					elementHeight = 16.0;
				}
			}
			return acbListBox.ActualHeight / elementHeight.Value;
		}

		/// <summary>
		/// A preview handler, so these keys are handled before the TextBox sees them. With the
		/// popup closed and a filter typed, Up and Down first drop the filter and show the
		/// selection's text, so the arrows move through the full list.
		/// </summary>
		private void acbTextBox_PreviewKeyDown (object sender, KeyEventArgs e)
		{
			bool executeSelectionLogic = true;
			if (!IsPopupOpen)
			{
				if (!string.IsNullOrEmpty(_filterText))
				{
					if ((e.Key == Key.Down) || (e.Key == Key.Up))
					{
						ResetFilter();
						SetSelectionText();
					}
				}
			}
			switch (e.Key)
			{
				// Alt+Up and Alt+Down arrive as Key.System with the real key in SystemKey.
				case Key.System:
					if ((e.SystemKey == Key.Up) || (e.SystemKey == Key.Down))
					{
						TogglePopup();
					}
					break;
				// Changing SelectedIndex fires acbListBox_SelectionChanged, which records a
				// temporary move. From index -1, Down selects index 0. Marking the key handled
				// keeps the caret in place.
				case Key.Down:
					if (acbListBox.SelectedIndex != acbListBox.Items.Count - 1)
					{
						acbListBox.SelectedIndex++;
					}
					e.Handled = true;
					break;
				case Key.Up:
					if (acbListBox.SelectedIndex > 0)
					{
						acbListBox.SelectedIndex--;
					}
					e.Handled = true;
					break;
				case Key.PageDown:
					if (IsPopupOpen)
					{
						double pageSize = GetPageSize();
						// Example: index 10, pageSize 24.25, 100 items. 34.25 is below 99, so the
						// index becomes 10 + 24 - 1 = 33. Near the end it clamps to the last item.
						// From -1 the full floor is added, giving 23.
						if (acbListBox.SelectedIndex + pageSize >= acbListBox.Items.Count - 1)
						{
							acbListBox.SelectedIndex = acbListBox.Items.Count - 1;
						}
						else
						{
							acbListBox.SelectedIndex += (int)Math.Floor(pageSize) - ((acbListBox.SelectedIndex == -1) ? 0 : 1);
						}
					}
					e.Handled = true;
					break;
				case Key.PageUp:
					if (IsPopupOpen)
					{
						double pageSize = GetPageSize();
						// Example: index 30 gives 30 - 24.25 >= 0, so the index becomes 30 - 23 =
						// 7. Any index less than a page from the top, including -1, clamps to 0.
						if (acbListBox.SelectedIndex - pageSize < 0)
						{
							acbListBox.SelectedIndex = 0;
						}
						else
						{
							acbListBox.SelectedIndex -= (int)Math.Floor(pageSize) - 1;
						}
					}
					e.Handled = true;
					break;
				case Key.Home:
					// Shift+Home/End and plain Home/End are left to the text box for caret
					// movement and text selection. Ctrl+Home/End jumps in the list and is always
					// consumed, even with the popup closed.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
					}
					else if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						if (IsPopupOpen)
						{
							acbListBox.SelectedIndex = 0;
						}
						e.Handled = true;
					}
					break;
				case Key.End:
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
					}
					else if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						if (IsPopupOpen)
						{
							acbListBox.SelectedIndex = acbListBox.Items.Count - 1;
						}
						e.Handled = true;
					}
					break;
				case Key.Tab:
				case Key.Return:
					// Ctrl+Tab is left unhandled. Tab, Shift+Tab and Enter commit the current list
					// selection.
					if (e.Key != Key.Tab || Keyboard.Modifiers != ModifierKeys.Control)
					{
						e.Handled = SetSelectedItem(acbListBox.SelectedItem, (e.Key == Key.Tab) ? SelectedItemChangeType.Tab : SelectedItemChangeType.Enter);
						// A refused commit, for example no match while a filter is typed, still
						// moves focus, so Tab never gets stuck. Skipping the selection logic
						// avoids scrolling a popup that is closing.
						if (!e.Handled)
						{
							MoveFocusImpl((e.Key == Key.Tab) ? SelectedItemChangeType.Tab : SelectedItemChangeType.Enter);
							e.Handled = true;
						}
						executeSelectionLogic = false;
					}
					break;
			}
			// Keeps the newly selected row visible.
			if (executeSelectionLogic && IsPopupOpen)
			{
				acbListBox.ScrollIntoView(acbListBox.SelectedItem);
			}
		}

		/// <summary>
		/// Focus returning from an element inside acbListBox, such as after a click in the list,
		/// ends early so the popup and text are not touched.
		/// </summary>
		protected override void OnGotKeyboardFocus (KeyboardFocusChangedEventArgs e)
		{
			bool subControlHasFocus = false;
			if (e.OldFocus != null)
			{
				var parent = (e.OldFocus as DependencyObject).FindVisualParent<ListBox>();
				subControlHasFocus = (parent == acbListBox);
			}

			base.OnGotKeyboardFocus(e);

			if (subControlHasFocus)
			{
				return;
			}

			// Popup soll sich automatisch öffnen, wenn Liste gefüllt ist
			if (AutoPopupAfterChars == 0 && SelectedItem == null && Helper.IsNullOrEmpty(acbTextBox.Text) ||
				 !Helper.IsNullOrEmpty(acbTextBox.Text) && SelectedItem == _TheCreateElement)
			{
				OpenPopup();
			}

			// If the last validation failed and text is present, the filter runs again on entry,
			// so the list shows the candidates for that text.
			if (_IsValid.HasValue && !_IsValid.Value && !Helper.IsNullOrEmpty(acbTextBox.Text))
			{
				DoFiltering(acbTextBox.Text, true);
			}
			// Selecting all lets the next keystroke replace the text.
			if (!Helper.IsNullOrEmpty(acbTextBox.Text))
			{
				acbTextBox.SelectAll();
			}
		}

		/// <summary>
		/// Focus moving into acbListBox's own elements does not count as leaving. Otherwise a
		/// LostFocus change is reported.
		/// </summary>
		protected override void OnLostKeyboardFocus (KeyboardFocusChangedEventArgs e)
		{
			bool subControlHasFocus = false;
			if (e.NewFocus != null)
			{
				var parent = (e.NewFocus as DependencyObject).FindVisualParent<ListBox>();
				subControlHasFocus = (parent == acbListBox);
			}

			base.OnLostKeyboardFocus(e);

			if (subControlHasFocus)
			{
				return;
			}

			RaiseSelectionChangedEvent(SelectedItemChangeType.LostFocus);
		}

		#region Filtering

		/// <summary>
		/// null means no filter, so every item passes. While the user types it holds the typed
		/// text, which may be empty.
		/// </summary>
		private string _filterText;

		/// <summary>
		/// Typing refilters and may preselect a match. The popup opens once the text reaches
		/// AutoPopupAfterChars characters, or on any change when that is 0. Example: with 3, 'ab'
		/// keeps it closed and 'abc' opens it.
		/// </summary>
		private void acbTextBox_TextChanged (object sender, TextChangedEventArgs e)
		{
			if (_inSetText)
			{
				return;
			}

			DoFilteringAndSelectItem();

			if (AutoPopupAfterChars == 0 || (!string.IsNullOrEmpty(_filterText) && (_filterText.Length >= AutoPopupAfterChars)) )
			{
				if (!IsPopupOpen)
				{
					OpenPopup();
				}
			}
		}

		private void RefreshView (ListCollectionView view)
		{
			try
			{
				_inRefreshView = true;
				if (view != null)
				{
					view.Refresh();
				}
			}
			finally
			{
				_inRefreshView = false;
			}
		}

		/// <summary>
		/// Refreshes the default view so that filtering and sorting reflect changed item data.
		/// </summary>
		public void ReSortList ()
		{
			if (acbListBox.ItemsSource != null)
			{
				ListCollectionView view = CollectionViewSource.GetDefaultView(acbListBox.ItemsSource) as ListCollectionView;
				RefreshView(view);
			}
		}

		/// <summary>
		/// The match trackers are cleared first because FilterItem fills them while the view
		/// evaluates each item. Afterwards the list or the no-elements text is shown according to
		/// the view's count.
		/// </summary>
		private void RefreshFilter (ListCollectionView view)
		{
			firstMatch = null;
			bestMatch = null;
			startMatch = null;
			firstMatchFilterErg = -1;
			bestMatchFilterErg = -1;
			startMatchFilterErg = -1;
			RefreshView(view);
			SetNoElementsTextVisibility(view);
		}

		/// <summary>
		/// Candidates from the last filter run and their Filter scores. firstMatch is for scores in
		/// the MATCH range or the create placeholder, startMatch for the START_MATCH range, and
		/// bestMatch for the EXACT_MATCH range. DoFiltering prefers bestMatch, then startMatch,
		/// then firstMatch.
		/// </summary>
		private object firstMatch = null, bestMatch = null, startMatch = null;
		private int firstMatchFilterErg = -1, bestMatchFilterErg = -1, startMatchFilterErg = -1;

		/// <summary>
		/// View predicate. A null filter shows everything and both placeholders always pass. For a
		/// PflegeListBoxItem, the score from Filter decides, and within each range the highest
		/// score seen is kept as candidate. Any other object is hidden.
		/// </summary>
		private bool FilterItem (object obj)
		{
			if (_filterText == null)
			{
				return true;
			}
			if (obj is TheCreateElement)
			{
				if (firstMatch == null)
				{
					firstMatch = obj as PflegeListBoxItem;
				}
				return true;
			}
			if (obj is TheEmptyElement)
			{
				return true;
			}
			PflegeListBoxItem comboItem = obj as PflegeListBoxItem;
			if (comboItem != null)
			{
				int filterErg = comboItem.Filter(_filterText);
				if (filterErg.Between(PflegeListBoxItem.MATCH_RANGESTART, PflegeListBoxItem.MATCH_RANGEEND))
				{
					if (firstMatch == null || firstMatchFilterErg < filterErg)
					{
						// With an empty filter text, items in the MATCH range pass but are not
						// recorded as candidates.
						if (_filterText != "")
						{
							firstMatch = comboItem;
							firstMatchFilterErg = filterErg;
						}
					}

					return true;
				}
				else if (filterErg.Between(PflegeListBoxItem.START_MATCH_RANGESTART, PflegeListBoxItem.START_MATCH_RANGEEND))
				{
					if (startMatch == null || startMatchFilterErg < filterErg)
					{
						startMatch = comboItem;
						startMatchFilterErg = filterErg;
					}
					return true;
				}
				else if (filterErg.Between(PflegeListBoxItem.EXACT_MATCH_RANGESTART, PflegeListBoxItem.EXACT_MATCH_RANGEEND))
				{
					if (bestMatch == null || bestMatchFilterErg < filterErg)
					{
						bestMatch = comboItem;
						bestMatchFilterErg = filterErg;
					}
					return true;
				}
				else
				{
					return false;
				}
			}
			return false;

		}

		private void DoFilteringAndSelectItem ()
		{
			DoFiltering(acbTextBox.Text, true);
		}

		private void ResetFilter ()
		{
			DoFiltering(null, false);
		}

		/// <summary>
		/// Stores the filter, even when there is no source, and refreshes the view. With selectItem
		/// set, it temporarily preselects a candidate or clears the selection. Without it, as in
		/// ResetFilter and undo, only the view changes.
		/// </summary>
		private void DoFiltering (string filter, bool selectItem)
		{
			_filterText = filter;
			if (acbListBox.ItemsSource == null || ItemsSource == null)
			{
				SetNoElementsTextVisibility(null);
				return;
			}
			ListCollectionView view = CollectionViewSource.GetDefaultView(acbListBox.ItemsSource) as ListCollectionView;
			if (view != null)
			{
				RefreshFilter(view);

				if (selectItem)
				{
					// künstliches item muss nach der filterung gelöscht werden
					if (acbListBox.SelectedItem == _TheCreateElement)
					{
						SetSelectedItem(null, SelectedItemChangeType.TemporaryFilter);
					}

					if (!string.IsNullOrEmpty(filter))
					{
						// Only an empty selection or the empty placeholder is replaced, so a real
						// selection that is still visible is kept while typing. Example: when one
						// item scores in the EXACT_MATCH range and another in the START_MATCH
						// range, the first one is selected.
						if (acbListBox.SelectedItem == null)
						{
							if ((bestMatch ?? startMatch ?? firstMatch) != null)
							{
								SetSelectedItem(bestMatch ?? startMatch ?? firstMatch, SelectedItemChangeType.TemporaryFilter);
							}
						}
						else if (acbListBox.SelectedItem == _TheEmptyElement)
						{
							if ((bestMatch ?? startMatch ?? firstMatch) != null)
							{
								SetSelectedItem(bestMatch ?? startMatch ?? firstMatch, SelectedItemChangeType.TemporaryFilter);
							}
						}
					}
					else
					{
						// Filter wurde gelöscht aber keine eindeutige Auswahl getroffen
						if (acbListBox.SelectedItem != null)
						{
							SetSelectedItem(null, SelectedItemChangeType.TemporaryFilter);
						}
					}

					// Scrolls to the selection, or to the top when nothing is selected.
					if (acbListBox.SelectedItem != null)
					{
						acbListBox.ScrollIntoView(acbListBox.SelectedItem);
					}
					else
					{
						if (acbListBox.Items.Count > 0)
						{
							acbListBox.ScrollIntoView(acbListBox.Items[0]);
						}
					}
				}
			}
		}

		/// <summary>
		/// When the view is empty, the list is collapsed and a message is shown instead. The
		/// message text differs between a source that has PflegeListBoxItems, all hidden by the
		/// filter ('gefunden'), and a source with none ('vorhanden'). Placeholders always pass
		/// FilterItem, so once one is in the source the view is not empty.
		/// </summary>
		private void SetNoElementsTextVisibility (ListCollectionView view)
		{
			bool elementsFound = (view != null && view.Count > 0);
			acbListBox.Visibility = elementsFound ? Visibility.Visible : Visibility.Collapsed;
			borderNoElementsFound.Visibility = elementsFound ? Visibility.Collapsed : Visibility.Visible;

			if (!elementsFound)
			{
				if ((ItemsSource != null ? ItemsSource.OfType<PflegeListBoxItem>().Count() : 0) > 0)
				{
					txtNoElementsFound.Text = "(keine Elemente gefunden)";
				}
				else
				{
					txtNoElementsFound.Text = "(keine Elemente vorhanden)";
				}
			}
		}

		#endregion

		private void acbListBox_MouseUp (object sender, MouseButtonEventArgs e)
		{
			FrameworkElement element = e.OriginalSource as FrameworkElement;
			// Commits the item under the pointer. e.Handled reflects whether the change was
			// accepted.
			e.Handled = SetSelectedItem(element, SelectedItemChangeType.MouseUp);
		}

		public bool IsPopupOpen
		{
			get
			{
				return acbPopup.IsOpen;
			}
		}

		/// <summary>
		/// Keeps acbToggleButton's checked state in step with the popup.
		/// </summary>
		public void OpenPopup ()
		{
			if (!acbPopup.IsOpen)
			{
				acbPopup.IsOpen = true;
				acbToggleButton.IsChecked = true;
			}
		}

		public void ClosePopup ()
		{
			if (acbPopup.IsOpen)
			{
				acbPopup.IsOpen = false;
				acbToggleButton.IsChecked = false;
			}
		}

		private void acbToggleButton_Click (object sender, RoutedEventArgs e)
		{
			TogglePopup();
		}

		/// <summary>
		/// Opening also scrolls to the selection and focuses the text box, so keys reach
		/// acbTextBox_PreviewKeyDown.
		/// </summary>
		private void TogglePopup ()
		{
			if (!IsPopupOpen)
			{
				OpenPopup();
				acbListBox.ScrollIntoView(acbListBox.SelectedItem);
				if (!acbTextBox.IsKeyboardFocused)
				{
					acbTextBox.Focus();
				}
			}
			else
			{
				ClosePopup();
			}
		}

		private void txtNoElementsFound_MouseUp (object sender, MouseButtonEventArgs e)
		{
			// wenn auf Anzeigetext geklickt wird (keine Elemente gefunden) soll Selection zurück gesetzt werden
			SetSelectedItem(null, SelectedItemChangeType.MouseUp);
		}

		/// <summary>
		/// When set, Validate fails whenever no real item is selected.
		/// </summary>
		public bool IsInputRequired { get; set; }

		/// <summary>
		/// null means not validated since the last selection change. IsValid validates lazily.
		/// </summary>
		private bool? _IsValid;

		public bool IsValid
		{
			get
			{
				if (!_IsValid.HasValue)
				{
					Validate();
				}
				return _IsValid.Value;
			}
		}

		private void ResetIsValid ()
		{
			_IsValid = null;
			if (_DefaultBrush != null)
			{
				acbTextBox.BorderBrush = _DefaultBrush;
			}
		}

		Brush _DefaultBrush = null;
		/// <summary>
		/// Fails and shows a red border when input is required, or when text is present, but no
		/// real item is selected; the create placeholder does not count as one. Otherwise it
		/// restores the border captured on the first call. Example: text 'xyz' with no match leaves
		/// SelectedItem null and marks the control invalid.
		/// </summary>
		public void Validate ()
		{
			if (_DefaultBrush == null)
			{
				_DefaultBrush = acbTextBox.BorderBrush;
			}
			if (IsInputRequired)
			{
				if (SelectedItem == null || SelectedItem == _TheCreateElement)
				{
					_IsValid = false;
					acbTextBox.BorderBrush = Brushes.Red;
					return;
				}
			}
			if (!string.IsNullOrEmpty(acbTextBox.Text))
			{
				if (SelectedItem == null || SelectedItem == _TheCreateElement)
				{
					_IsValid = false;
					acbTextBox.BorderBrush = Brushes.Red;
					return;
				}
			}
			acbTextBox.BorderBrush = _DefaultBrush;
			_IsValid = true;
		}

		public void SetFocus ()
		{
			acbTextBox.Focus();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath",
			 typeof(string), typeof(AutoCompleteComboBox), new PropertyMetadata(null));

		public static readonly DependencyProperty IsNotEnabledProperty = DependencyProperty.Register("IsNotEnabled",
			 typeof(bool), typeof(AutoCompleteComboBox));


		/// <summary>
		/// Changes are forwarded to NotifyPropertyChanged, where ItemsSource and the two
		/// placeholder flags rebuild the list.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
			 typeof(IEnumerable), typeof(AutoCompleteComboBox), new PropertyMetadata(new PropertyChangedCallback(DependencyPropertyChanged)));

		public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate",
			 typeof(DataTemplate), typeof(AutoCompleteComboBox), new PropertyMetadata(new PropertyChangedCallback(DependencyPropertyChanged)));

		public static readonly DependencyProperty SelectedItemTemplateProperty = DependencyProperty.Register("SelectedItemTemplate",
			 typeof(DataTemplate), typeof(AutoCompleteComboBox), new PropertyMetadata(new PropertyChangedCallback(DependencyPropertyChanged)));

		/// <summary>
		/// The default 0 opens the popup on any text change.
		/// </summary>
		public static readonly DependencyProperty AutoPopupAfterCharsProperty = DependencyProperty.Register("AutoPopupAfterChars",
			 typeof(int), typeof(AutoCompleteComboBox), new PropertyMetadata(0, new PropertyChangedCallback(DependencyPropertyChanged)));


		public static readonly DependencyProperty ListHeightProperty = DependencyProperty.Register("ListHeight",
			 typeof(double), typeof(AutoCompleteComboBox), new PropertyMetadata(388.0, new PropertyChangedCallback(DependencyPropertyChanged)));


		public static readonly DependencyProperty HasEmptyElementProperty = DependencyProperty.Register("HasEmptyElement",
			 typeof(bool), typeof(AutoCompleteComboBox), new PropertyMetadata(false, new PropertyChangedCallback(DependencyPropertyChanged)));



		public static readonly DependencyProperty HasCreateElementProperty = DependencyProperty.Register("HasCreateElement",
			 typeof(bool), typeof(AutoCompleteComboBox), new PropertyMetadata(false, new PropertyChangedCallback(DependencyPropertyChanged)));


		public static readonly DependencyProperty AutoSelectBuchenProperty = DependencyProperty.Register("AutoSelectBuchen",
			 typeof(bool), typeof(AutoCompleteComboBox), new PropertyMetadata(false, new PropertyChangedCallback(DependencyPropertyChanged)));

		private static void DependencyPropertyChanged (DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			(o as AutoCompleteComboBox).NotifyPropertyChanged(e.Property.Name);
		}

		public string DisplayMemberPath
		{
			get
			{
				return (string)GetValue(DisplayMemberPathProperty);
			}
			set
			{
				SetValue(DisplayMemberPathProperty, value);
			}
		}

		/// <summary>
		/// Inverts IsEnabled directly rather than going through IsNotEnabledProperty.
		/// </summary>
		public bool IsNotEnabled
		{
			get
			{
				return !IsEnabled;
			}
			set
			{
				IsEnabled = !value;
			}
		}

		/// <summary>
		/// Any value other than SORTMODE_ORDER_AND_DESCRIPTION sorts by DisplayMember with
		/// placeholders last. Setting the value installs a new comparer.
		/// </summary>
		private int _SortMode = SORTMODE_ORDER_AND_DESCRIPTION;
		public const int SORTMODE_ORDER_AND_DESCRIPTION = 1;
		public const int SORTMODE_DESCRIPTION = 2;

		public int SortMode
		{
			get
			{
				return _SortMode;
			}
			set
			{
				_SortMode = value;
				ResetOrderComparer();
			}
		}

		/// <summary>
		/// An ItemsSource change raised by AddRemoveSpecialElements itself is skipped, which stops
		/// the recursion its own assignment would cause. An outside change adds the placeholders,
		/// installs filter and sort on the new view, and refilters with the current text.
		/// </summary>
		public void NotifyPropertyChanged (string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
			if (info == "HasEmptyElement" || info == "HasCreateElement")
			{
				AddRemoveSpecialElements();
			}
			else if (info == "ItemsSource")
			{
				if (!_inAddRemoveSpecialElements)
				{
					AddRemoveSpecialElements();
					ResetOrderComparer();
					DoFilteringAndSelectItem();
				}
			}
		}

		private bool _inAddRemoveSpecialElements = false;

		internal void ResetOrderComparer ()
		{
			SetCollectionViewFilterProperties(SortMode);
		}

		/// <summary>
		/// Copies ItemsSource into a new list, adds or removes the shared placeholder instances as
		/// the flags require, and assigns the list back. After this runs ItemsSource is a
		/// List&lt;object&gt;, and the original collection is not modified.
		/// </summary>
		private void AddRemoveSpecialElements ()
		{
			try
			{
				_inAddRemoveSpecialElements = true;
				if (ItemsSource != null)
				{
					List<object> lst = ItemsSource.OfType<object>().ToList();
					if (HasEmptyElement && !lst.Contains(_TheEmptyElement))
					{
						lst.Add(_TheEmptyElement);
					}
					else if (!HasEmptyElement && lst.Contains(_TheEmptyElement))
					{
						lst.Remove(_TheEmptyElement);
					}
					if (HasCreateElement && !lst.Contains(_TheCreateElement))
					{
						lst.Add(_TheCreateElement);
					}
					else if (!HasCreateElement && lst.Contains(_TheCreateElement))
					{
						lst.Remove(_TheCreateElement);
					}
					ItemsSource = lst;
				}
			}
			finally
			{
				_inAddRemoveSpecialElements = false;
			}
		}

		/// <summary>
		/// Installs FilterItem and a new OrderComparer on the default view of the list's source. A
		/// view that is not a ListCollectionView gets neither.
		/// </summary>
		private void SetCollectionViewFilterProperties (int SortMode)
		{
			if (acbListBox.ItemsSource == null)
			{
				SetNoElementsTextVisibility(null);
				return;
			}
			ListCollectionView view = CollectionViewSource.GetDefaultView(acbListBox.ItemsSource) as ListCollectionView;
			if (view != null)
			{
				view.Filter = n => FilterItem(n);
				view.CustomSort = new OrderComparer(SortMode);
			}
			SetNoElementsTextVisibility(view);
		}

		/// <summary>
		/// One instance of each per control, so Contains, Remove and the reference comparisons all
		/// find the same object.
		/// </summary>
		private TheEmptyElement _TheEmptyElement = new TheEmptyElement();
		private TheCreateElement _TheCreateElement = new TheCreateElement();

		/// <summary>
		/// Mode SORTMODE_ORDER_AND_DESCRIPTION sorts by OrderOverride or Order, then by
		/// DisplayMember, with placeholders taking part like other items. Other modes put
		/// placeholders after all real items, ordered among themselves by Order, and sort the rest
		/// by DisplayMember. Objects that are not PflegeListBoxItem compare equal. Example: Order 2
		/// 'B' against Order 1 'Z' in the first mode puts 'Z' first.
		/// </summary>
		public class OrderComparer : System.Collections.IComparer
		{
			private int _mode = SORTMODE_ORDER_AND_DESCRIPTION;
			public OrderComparer (int mode)
			{
				_mode = mode;
			}

			public int Compare (object o1, object o2)
			{
				PflegeListBoxItem p1 = o1 as PflegeListBoxItem;
				PflegeListBoxItem p2 = o2 as PflegeListBoxItem;
				if (p1 != null && p2 != null)
				{
					if (_mode == SORTMODE_ORDER_AND_DESCRIPTION)
					{
						int order1 = p1.OrderOverride ?? p1.Order;
						int order2 = p2.OrderOverride ?? p2.Order;
						int cmpOrder = order1.CompareTo(order2);
						if (cmpOrder == 0)
						{
							return p1.DisplayMember.CompareTo(p2.DisplayMember);
						}
						else
						{
							return cmpOrder;
						}
					}
					else
					{
						TheBaseSpecialElement e1 = p1 as TheBaseSpecialElement;
						TheBaseSpecialElement e2 = p2 as TheBaseSpecialElement;
						if (e1 != null && e2 != null)
						{
							return e1.Order.CompareTo(e2.Order);
						}
						else if (e1 != null)
						{
							return 1;
						}
						else if (e2 != null)
						{
							return -1;
						}
						else
						{
							return p1.DisplayMember.CompareTo(p2.DisplayMember);
						}
					}
				}
				return 0;
			}
		}


		private void Parent_LocationChanged (object sender, EventArgs e)
		{
			RepositionPopup(sender);
		}

		private void Parent_StateChanged (object sender, EventArgs e)
		{
			RepositionPopup(sender, true);
		}

		private void rw_OnZoomChanged (object sender, EventArgs e)
		{
			// Fensterbreite geändert und weniger Platz vorhanden... Popup ausblenden...
			ClosePopup();
		}

		/// <summary>
		/// Alternates PlacementRectangle.Left between 0 and 0.00001, so each call assigns a
		/// rectangle that differs from the previous one and the popup places itself again. For a
		/// state change while the popup is open, the vertical offset is +4 when maximized and -4
		/// otherwise; all other calls use 0.
		/// </summary>
		private void RepositionPopup (object sender, bool bStateChanged = false)
		{

			Window w = this.FindLogicalParent<Window>();
			if (IsPopupOpen && bStateChanged)
			{
				if (w.WindowState == WindowState.Maximized)
				{
					acbPopup.PlacementRectangle = new Rect(new Point((acbPopup.PlacementRectangle.Left == 0) ? +0.00001 : 0, +4), new Size(75, 25));
				}
				else
				{
					acbPopup.PlacementRectangle = new Rect(new Point((acbPopup.PlacementRectangle.Left == 0) ? +0.00001 : 0, -4), new Size(75, 25));
				}
			}
			else
			{
				acbPopup.PlacementRectangle = new Rect(new Point((acbPopup.PlacementRectangle.Left == 0) ? +0.00001 : 0, 0), new Size(75, 25));
			}

		}

		[DebuggerStepThrough]
		private void Parent_Deactivated (object sender, EventArgs e)
		{
		}

		#region IUndoable

		/// <summary>
		/// Records the committed item and text as a Tuple. It is ignored while SetSelectedItem
		/// runs, so no snapshot catches an intermediate state.
		/// </summary>
		public void SaveUndo ()
		{
			if (_inSetSelectedItem == 0)
			{
				UndoValue = new Tuple<object, string>(SelectedItem, acbTextBox.Text);
				_UndoValueSet = true;
			}
		}

		/// <summary>
		/// Restores the saved item with PublicSetUndoValue, which skips the create handler. When
		/// the saved item was none or the create placeholder, the saved text is written back and
		/// used as filter without preselecting. Returns true only if both item and text differed
		/// before restoring.
		/// </summary>
		public bool DoUndo ()
		{
			if (!_UndoValueSet)
			{
				return false;
			}

			object oldItem = null;
			string oldText = null;

			Tuple<object, string> oldValue = UndoValue as Tuple<object, string>;
			if (oldValue != null)
			{
				oldItem = oldValue.Item1;
				oldText = oldValue.Item2;
			}

			bool bResult = SelectedItem != oldItem && acbTextBox.Text != oldText;

			SetSelectedItem(oldItem, SelectedItemChangeType.PublicSetUndoValue);
			if (oldItem == null || oldItem == _TheCreateElement)
			{
				// sonderfall alle filter löschen...
				if (acbTextBox.Text != oldText)
				{
					SetTextBoxText(oldText);
					acbTextBox.SelectAll();
					DoFiltering(oldText, false);
				}
			}
			acbListBox.ScrollIntoView(acbListBox.SelectedItem);

			return bResult;
		}

		public void ResetUndo ()
		{
			if (_inSetSelectedItem == 0)
			{
				UndoValue = null;
				_UndoValueSet = false;
			}
		}

		/// <summary>
		/// True from SaveUndo until ResetUndo. It does not compare values.
		/// </summary>
		public bool ChangedSinceLastReset ()
		{
			return _UndoValueSet;
		}

		private bool _UndoValueSet = false;

		private object _UndoValue;

		public object UndoValue
		{
			get
			{
				return _UndoValue;
			}
			set
			{
				_UndoValue = value;
			}
		}

		public object GetCurrentValue ()
		{
			return SelectedItem;
		}

		/// <summary>
		/// Without a snapshot the current item counts as the previous one. A UndoValue that is not
		/// a Tuple gives null.
		/// </summary>
		public object GetPreviousValue ()
		{
			if (UndoValue == null)
			{
				return SelectedItem;
			}
			if (UndoValue is Tuple<object, string>)
			{
				return (UndoValue as Tuple<object, string>).Item1;
			}
			return null;
		}

		#endregion

		#region IDefaultable

		public object DefaultValue { get; set; }

		public object GetDefault ()
		{
			return DefaultValue;
		}

		/// <summary>
		/// DefaultValue may be an item or a Content object, and SetSelectedItem resolves both.
		/// </summary>
		public void ResetValue_ToDefaultValue ()
		{
			SetSelectedItem(DefaultValue, SelectedItemChangeType.PublicSetDefaultValue);
		}

		/// <summary>
		/// Compares by reference. Between BeginDefaultValueChange and EndDefaultValueChange it
		/// always returns true.
		/// </summary>
		public bool IsValue_DefaultValue ()
		{
			if (_InDefaultValueChange)
			{
				return true;
			}
			return DefaultValue == SelectedItem;
		}

		private bool _InDefaultValueChange = false;

		public void BeginDefaultValueChange ()
		{
			_InDefaultValueChange = true;
		}

		public void EndDefaultValueChange ()
		{
			_InDefaultValueChange = false;
		}

		#endregion

		#region IFocusOverrrideable

		/// <summary>
		/// Consulted first by MoveFocusImpl. Its out parameter reports whether it moved focus.
		/// </summary>
		public dlgMoveFocus MoveFocusEx { get; set; }

		#endregion

		private bool IsTemporarySelectedItemChangeType (SelectedItemChangeType changeType)
		{
			return changeType == SelectedItemChangeType.TemporaryFilter || changeType == SelectedItemChangeType.TemporaryMouseOrKeyboardMove;
		}

		public bool AutoSelectBuchen
		{
			get { return (bool)GetValue(AutoSelectBuchenProperty); }
			set
			{
				SetValue(AutoSelectBuchenProperty, value);
			}
		}

		public bool HasCreateElement
		{
			get { return (bool)GetValue(HasCreateElementProperty); }
			set
			{
				SetValue(HasCreateElementProperty, value);
			}
		}

		public bool HasEmptyElement
		{
			get { return (bool)GetValue(HasEmptyElementProperty); }
			set
			{
				SetValue(HasEmptyElementProperty, value);
			}
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		public DataTemplate SelectedItemTemplate
		{
			get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
			set { SetValue(SelectedItemTemplateProperty, value); }
		}

		public int AutoPopupAfterChars
		{
			get { return (int)GetValue(AutoPopupAfterCharsProperty); }
			set { SetValue(AutoPopupAfterCharsProperty, value); }
		}

		public double ListHeight
		{
			get { return (double)GetValue(ListHeightProperty); }
			set { SetValue(ListHeightProperty, value); }
		}

		/// <summary>
		/// A handler that moved focus itself sets FocusAlreadyChanged, which stops MoveFocusImpl
		/// after MouseUp, Tab and Enter commits.
		/// </summary>
		public class AcbSelectionChangedEventArgs : HandledEventArgs
		{
			internal AcbSelectionChangedEventArgs (PflegeListBoxItem selectedItem, bool isTemporary, SelectedItemChangeType selectedItemChangeType)
			{
				SelectedItem = selectedItem;
				IsTemporary = isTemporary;
				SelectedItemChangeType = selectedItemChangeType;
			}
			public PflegeListBoxItem SelectedItem { get; private set; }
			public bool IsTemporary { get; private set; }

			public SelectedItemChangeType SelectedItemChangeType { get; private set; }

			public bool FocusAlreadyChanged { get; set; }
		}
	}
}
