/*
 * A generic list picker that turns list-box selection and mouse gestures into typed events.
 * Whenever the base selection changes, SelectionChanged reports the current item as an
 * OptionalValue<T>. Releasing the mouse over an item whose data is a T raises SelectionConfirmed
 * with that item. SelectNext and SelectPrevious step through the items, with an extra "nothing
 * selected" stop at index -1. Mouse-down is consumed in the preview phase, so selection is set
 * here through SelectItem rather than by the list's own handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QUAVABEX.DataModel;

namespace QUAVABEX.UI.Controls.InputFields
{
    public class PickerSimpleListBase<T> : PickerSimpleListBaseABC, IPicker<T>
    {
        public PickerSimpleListBase()
        {
            // The base event is named explicitly because this class hides it with its own
            // SelectionChanged of a different type.
            base.SelectionChanged += ListViewSuggestions_SelectionChanged;
            PreviewMouseDown += ListViewSuggestions_PreviewMouseDown;
            PreviewMouseUp += ListViewSuggestions_PreviewMouseUp;
            MouseEnter += ListViewSuggestions_MouseEnter;
            MouseLeave += ListViewSuggestions_MouseLeave;
        }

        /// <summary>
        /// This event is fired, when the user confirms a selection
        /// e.g. by clicking on it or pressing enter,
        /// so that we know when like in the autocomplete the input should end.
        /// </summary>
        public event Action <T> SelectionConfirmed;

        public event Action <OptionalValue<T>> SelectionChanged;

        public OptionalValue<T> Selected
        {
            get
            {
                if (SelectedIndex == -1)
                    return OptionalValue<T>.Empty;

                // The item is cast to T and converted implicitly to OptionalValue<T>, so every
                // item is expected to be a T.
                return (T) SelectedItem;
            }
        }

        /// <summary>
        /// Removing Selection
        /// </summary>
        public void ClearSelection()
        {
            SelectedIndex = -1;
        }

        public void SelectNext()
        {
            // Wraps through "no selection": with 3 items, index 2 goes to -1, and -1 goes back to
            // 0.
            if (SelectedIndex + 1 < Items.Count)
                ++SelectedIndex;
            else
                SelectedIndex = -1;
        }

        public void SelectPrevious()
        {
            // With 3 items, index 0 goes to -1 and -1 goes to 2; on an empty list Count - 1 is -1,
            // so nothing is selected.
            if (SelectedIndex >= 0)
                --SelectedIndex;
            else
                SelectedIndex = Items.Count - 1;
        }

        protected void ListViewSuggestions_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the base list from processing the press; a click
            // outside any item yields null, which SelectItem ignores.
            e.Handled = true;
            SelectItem(e.OriginalSource is DependencyObject source ? ContainerFromElement(source) as ListBoxItem : null);
        }

        protected void ListViewSuggestions_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject source && ContainerFromElement(source) is ListBoxItem listViewItem)
            {
                // Confirmation fires only for an item container whose DataContext is a T.
                if (listViewItem.DataContext is T sugItem)
                {
                    SelectionConfirmed?.Invoke(sugItem);
                }
            }
        }

        protected void ListViewSuggestions_MouseEnter(object sender, MouseEventArgs e)
        {
            // Reacts only while the left button is held, i.e. when the pointer is dragged in.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectItem(sender as ListBoxItem);
            }
        }

        protected void ListViewSuggestions_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging out with the button held drops the selection.
                SelectedItem = null;
            }
        }

        private void SelectItem(ListBoxItem item)
        {
            if (item != null)
            {
                if (item.DataContext is T sugItem)
                {
                    SelectedItem = sugItem;
                }
            }
        }

        private void ListViewSuggestions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes Empty when SelectedIndex is -1.
            SelectionChanged?.Invoke(Selected);
        }
    }
}
