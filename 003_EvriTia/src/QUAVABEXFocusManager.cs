/*
 * Replaces WPF tab navigation with explicit, ordered focus queues, and tracks the last focused
 * element and the active undo-capable element. Each manager owns a queue filled by Add, which
 * hooks key, focus and mouse events. Tab and Shift+Tab walk the queue cyclically and skip hidden,
 * disabled, read-only or non-tab-stop elements; Escape triggers undo. Managers made through
 * CreateManager go into a static list, so MoveFocusNextForElement can find the manager that owns
 * an element or one of its visual ancestors. Delayed methods sleep on a background thread and then
 * run the focus change through a Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using QUAVABEX.UI;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using QUAVABEX.Threading;
using DatePicker = Microsoft.Windows.Controls.DatePicker;

namespace EvriTia
{
    public class QUAVABEXFocusManager
    {
        #region Static Stuff
        /// <summary>
        /// Only managers created with bAddToManagerList true are listed here, and this class never
        /// removes them, so lookups keep seeing every registered manager.
        /// </summary>
        private static List<QUAVABEXFocusManager> lstManager = new List<QUAVABEXFocusManager>();
        /// <summary>
        /// Exact types that count as selectable even when IsTabStop is false; see CanSelectElement.
        /// </summary>
        private static List<Type> lstControlTypes = new List<Type>();
        /// <summary>
        /// Exact types for which a left click saves undo or raises pseudo focus in
        /// fe_PreviewMouseLeftButtonDown.
        /// </summary>
        private static List<Type> lstControlTypesLeftButtonDown = new List<Type>();
        public static QUAVABEXFocusManager CreateManager(bool bAddToManagerList=true)
        {
            QUAVABEXFocusManager ret = new QUAVABEXFocusManager();
            if (bAddToManagerList) lstManager.Add(ret);
            return ret;
        }
        public static void MoveFocusNextForElementWithDelay(FrameworkElement fe,Dispatcher disp)
        {
            // The background thread only waits 200 ms; the focus move itself runs through
            // disp.Invoke because WPF elements may only be touched on their dispatcher thread.
            System.Threading.Thread thd = new System.Threading.Thread(delegate()
                {
                    System.Threading.Thread.Sleep(200);
                    disp.Invoke((Action)delegate()
                    {
                        MoveFocusNextForElement(fe);
                    });
                });
            thd.Start2("QUAVABEXFocusManager.MoveFocusNextForElementWithDelay");
        }
        public static bool MoveFocusNextForElement(FrameworkElement element, KeyEventArgs e=null, bool? bShift=null)
        {
            // The search starts with the element itself and then climbs its visual ancestors, so a
            // child inside a queued container resolves to that container's manager; the nearest
            // queued match wins.
            List<FrameworkElement> fes = new List<FrameworkElement>();
            fes.Add(element);
            fes.AddRange(BaseHelper.FindAllVisualParent(element).OfType<FrameworkElement>());
            FrameworkElement fe =null;
            QUAVABEXFocusManager manager = null;
            foreach (var item in fes)
             {
                 manager=lstManager.FirstOrDefault(n => n.lstFocusQueue.Contains(item));
                 if (manager != null)
                 {
                     fe = item;
                     break;
                 }
            }
            if (fe != null)
            {
                manager.FocusNext(fe, e,bShift);
                // True once an owning manager is found, even if FocusNext then finds nothing
                // selectable.
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Private, so instances come only from CreateManager.
        /// </summary>
        private QUAVABEXFocusManager()
        {
        }

        public Window MainWindow { get; set; }
 
        public  void TrySelectFirstWithDelay(Dispatcher disp)
        {
            SelectFirst(true,disp);
        }
        public void SelectFirst(bool bFirstWithDelay = false, Dispatcher disp = null)
        {
            if (lstFocusQueue.Count == 0) return;
            FrameworkElement fe = null;
            // Starting at -1 makes GetNext step to item 0, or to the last item while Shift is
            // held. Count+5 steps visit every element at least once, and the method stops silently
            // when none is selectable.
            int idx=-1;
            for (int i = 0; i < lstFocusQueue.Count + 5; i++)
            {
                fe = GetNext(ref idx, fe);
                if (CanSelectElement(fe))
                {
                    if (bFirstWithDelay)
                        SelectWithDelay(fe, disp);
                    else
                        Focus(fe);
                    return;
                }
            }
        }

        /// <summary>
        /// Selectable means visible, enabled, not a read-only TextBox, and either not a Control, a
        /// tab stop, or a registered type; the type comparison is exact, so subclasses of a
        /// registered type do not match.
        /// </summary>
        private static bool CanSelectElement(FrameworkElement feSelect)
        {
            Control ctrl = feSelect as Control;
            if (feSelect.Visibility == Visibility.Visible && feSelect.IsEnabled)
                if (!(feSelect is TextBox) ||! (feSelect as TextBox).IsReadOnly)
                      return (ctrl == null || ctrl.IsTabStop || lstControlTypes.Any(n => n == ctrl.GetType()));

            return false;
        }
        public void Add(FrameworkElement fe)
        {
            // Call order defines the Tab order; adding the same element twice hooks its handlers
            // twice, and IndexOf only ever finds the first entry.
            lstFocusQueue.Add(fe);
            fe.PreviewKeyDown += fe_PreviewKeyDown;
            fe.PreviewKeyUp += fe_PreviewKeyUp;
            fe.GotFocus += fe_GotFocus;
            fe.PreviewLostKeyboardFocus += fe_PreviewLostKeyboardFocus;
            fe.PreviewMouseLeftButtonDown += fe_PreviewMouseLeftButtonDown;
            if (fe is CheckBox)
            {
                (fe as CheckBox).Checked += Element_Checked;
                (fe as CheckBox).Unchecked += Element_Checked;
            }
            // Such elements get a callback for requesting focus moves themselves; bForward is
            // inverted into the Shift flag, so false means backwards.
            if (fe is IFocusOverrideable)
            {
                (fe as IFocusOverrideable).MoveFocusEx = MoveFocusForFocusOverrideable;
            }
        }


        /// <summary>
        /// Reported through ElementGotFocus with null as the new element; a subscriber that sets
        /// bHandled marks the preview event handled, which cancels the focus change.
        /// </summary>
        void fe_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            bool bHandled = false;
            if (ElementGotFocus != null) ElementGotFocus(sender, null, out bHandled);
            e.Handled = bHandled;
        }

        public delegate void dlgLostFocus(object sender, object newFocusedElement, out bool bHandled);

        public event dlgLostFocus ElementGotFocus;

        private void MoveFocusForFocusOverrideable(FrameworkElement current, bool bForward, out bool bMoved)
        {
            bMoved = MoveFocusNextForElement(current, null, !bForward);
        }

        private void Element_Checked(object sender, RoutedEventArgs e)
        {
            if (Element_MayBeChanged != null) Element_MayBeChanged(sender);
        }

        void fe_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Element_MayBeChanged != null) Element_MayBeChanged(sender);
        }

        void fe_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Element_MayBeChanged != null) Element_MayBeChanged(sender);
        }

        /// <summary>
        /// Link elements sit in a separate list outside the Tab cycle; Tab or Enter on them jumps
        /// to the first selectable queue element.
        /// </summary>
        public void AddLink(FrameworkElement fe)
        {
            lstFocusLinkQueue.Add(fe);
            fe.PreviewKeyDown += fe_PreviewKeyDown_Link;
        }
        /// <summary>
        /// A hard link forwards focus to the first selectable queue element as soon as it receives
        /// keyboard focus, whatever key or click brought it there.
        /// </summary>
        public void AddHardLink(FrameworkElement fe)
        {
            lstFocusLinkQueue.Add(fe);
            fe.GotKeyboardFocus += fe_GotKeyboardFocus_HardLink;

        }
        FrameworkElement _LastFocused;
        public FrameworkElement LastFocused
        {
            get { return _LastFocused; }
            set { _LastFocused = value; }
        }
        /// <summary>
        /// One-shot flag: the next TrySelectLastFocused clears it and reports failure, so the
        /// delayed variant falls back to SelectFirst.
        /// </summary>
        public bool MustSelectFirst { get; set; }
        public static void RegisterTypeFor(Type t)
        {
            lstControlTypes.Add(t);
        }
        public static void RegisterTypeForLeftButtonDown(Type t)
        {
            lstControlTypesLeftButtonDown.Add(t);
        }
        void fe_GotFocus(object sender, RoutedEventArgs e)
        {
            // Buttons are not remembered, so restoring focus after a button click returns to the
            // previous input element.
            if (!(sender is Button))
                _LastFocused = sender as FrameworkElement;
            SaveUndoForNewElement(sender);
            if (Element_GotFocusPseudoFocus != null) Element_GotFocusPseudoFocus(sender);

        }
        public delegate void dlgElementGotFocus(object sender);
        public event dlgElementGotFocus Element_GotFocusPseudoFocus;

        /// <summary>
        /// Keeps at most one active IUndoable. A newly focused one resets the previous element's
        /// undo and saves fresh state, and refocusing the same element keeps its saved state. A
        /// non-undoable element resets and clears the active one.
        /// </summary>
        void SaveUndoForNewElement(object sender)
        {
            if (sender is IUndoable)
            {
                if ((object)_LastUndoAble != sender)
                {
                    ResetUndoField();
                    _LastUndoAble = sender as IUndoable;
                    if (_LastUndoAble != null)
                        _LastUndoAble.SaveUndo();
                }
            }
            else
            {
                ResetUndoField();
            }
        }

        private void ResetUndoField()
        {
            if (_LastUndoAble != null)
                _LastUndoAble.ResetUndo();
            _LastUndoAble = null;
        }
        public delegate void dlgElementMayBeChanged(object sender);
        public event dlgElementMayBeChanged Element_MayBeChanged;
        private IUndoable _LastUndoAble;

        public bool UndoHandledOtherwise { get;set; }
        /// <summary>
        /// A click runs the same undo bookkeeping as focus, because it can reach an element before
        /// or without GotFocus. For registered types, UndoHandledOtherwise chooses between raising
        /// pseudo focus and saving undo directly.
        /// </summary>
        void fe_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (sender is FrameworkElement)
            {
                SaveUndoForNewElement(sender);
                if (sender != null && lstControlTypesLeftButtonDown.Any(n => n == sender.GetType()))
                {
                    if (UndoHandledOtherwise)
                    {
                        if (Element_GotFocusPseudoFocus != null) Element_GotFocusPseudoFocus(sender);
                    }
                    else
                    {
                        (sender as IUndoable)?.SaveUndo();
                    }
                }

                // && binds tighter than ||, so this means a TextBox that is read-only or disabled;
                // it clears the active undo target.
                if (sender is TextBox && (sender as TextBox).IsReadOnly || sender is TextBox && !(sender as TextBox).IsEnabled)
                {
                    if (UndoHandledOtherwise && Element_GotFocusPseudoFocus != null) Element_GotFocusPseudoFocus(sender);
                    ResetUndoField();
                }
            }
        }


        private List<FrameworkElement> lstFocusQueue = new List<FrameworkElement>();
        private List<FrameworkElement> lstFocusLinkQueue = new List<FrameworkElement>();
        void fe_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // Only a plain Tab or Shift+Tab is taken over; other modifier combinations fall
                // through to WPF.
                if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    FrameworkElement feNext = GetNextFocusableElement(sender as FrameworkElement, Keyboard.Modifiers == ModifierKeys.Shift);
                    // A popup control keeps the Tab key while its popup is open, or when it is the
                    // only selectable element so that the next element is itself.
                    if (sender is IPopupPreviewKeyDown && ((sender as IPopupPreviewKeyDown).IsPopupOpen || feNext == sender))
                    {
                        {
                            e.Handled = false;
                            return;
                        }
                    }
                    FocusNext(sender, e);
                }
            }
            if (e.Key == Key.Escape)
            {
                // Escape reverts the element unless undo is handled elsewhere; the key event stays
                // unhandled.
                if (!UndoHandledOtherwise)
                {
                        (sender as IUndoable)?.DoUndo();
                }
            }
        }

        private void fe_PreviewKeyDown_Link(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (sender is IPopupPreviewKeyDown)
                        if ((sender as IPopupPreviewKeyDown).IsPopupOpen)
                        {
                            {
                                e.Handled = false;
                                return;
                            }
                        }
                    e.Handled = true;
                    SelectFirst();
                }
            }
        }
        private void fe_GotKeyboardFocus_HardLink(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
            SelectFirst();
        }
        private void FocusNext(object sender, KeyEventArgs e=null, bool? bShift=null)
        {
            // A sender not in the queue gives -1, so the walk starts as if from the beginning and
            // Tab lands on item 0.
            int idx = lstFocusQueue.IndexOf(sender as FrameworkElement);
            if (lstFocusQueue.Count > 0)
            {
                FrameworkElement feSelect = GetNextFocusableElement(bShift, idx);
                if (feSelect != null)
                {
                    // Handled only when a target exists; otherwise WPF's own Tab navigation goes
                    // ahead.
                    if (e != null) e.Handled = true;
                    Focus(feSelect);
                }
            }
        }

        private FrameworkElement GetNextFocusableElement(FrameworkElement fePrevious, bool bShift=false)
        {
            if (fePrevious == null) return null;
            int idx = lstFocusQueue.IndexOf(fePrevious);
            return GetNextFocusableElement(bShift, idx);
        }
        /// <summary>
        /// Example: queue [A,B,C], idxStart 2, no Shift: GetNext wraps to A at index 0, and if A is
        /// disabled, B is tried next. The starting element is reached last, so a sole selectable
        /// element returns itself.
        /// </summary>
        private FrameworkElement GetNextFocusableElement(bool? bShift, int idxStart)
        {
            FrameworkElement feSelect = null;
            for (int i = 0; i < lstFocusQueue.Count + 5; i++)
            {
                feSelect = GetNext(ref idxStart, feSelect,bShift);
                if (CanSelectElement(feSelect))
                    return feSelect;
            }
            return null;
        }

        /// <summary>
        /// Popup controls and DatePicker use their own SetFocus; any other element first becomes
        /// logical focus in MainWindow's focus scope and then receives keyboard focus.
        /// </summary>
        private void Focus(FrameworkElement feSelect)
        {
            if (feSelect is IPopupPreviewKeyDown)
            {
                (feSelect as IPopupPreviewKeyDown).SetFocus();
                return;
            }
            if (feSelect is DatePicker)
            {
                (feSelect as DatePicker).SetFocus();
                return;
            }

            System.Windows.Input.FocusManager.SetFocusedElement(MainWindow, feSelect);
            feSelect.Focus();
        }




        /// <summary>
        /// Steps one place with wrap-around. Shift, from bShift or the live keyboard state, moves
        /// back: for example idx 0 in a queue of three becomes 2. Otherwise it moves forward and
        /// wraps from the last index to 0. A live Shift overrides bShift false, and the queue must
        /// not be empty.
        /// </summary>
        private FrameworkElement GetNext(ref int idx, FrameworkElement feSelect, bool? bShift = null)
        {
            if (bShift == true || System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (idx > 0)
                {
                    feSelect = lstFocusQueue[--idx];
                }
                else
                {
                    idx = lstFocusQueue.Count - 1;
                    feSelect = lstFocusQueue[idx];
                }
            }
            else if (idx < lstFocusQueue.Count - 1)
            {
                feSelect = lstFocusQueue[++idx];
            }
            else
            {
                idx = 0;
                feSelect = lstFocusQueue[idx];
            }
            return feSelect;
        }
        /// <summary>
        /// Waits 400 ms, then focuses on the dispatcher thread without setting logical focus in
        /// MainWindow, unlike Focus.
        /// </summary>
        public void SelectWithDelay(FrameworkElement feSelect,Dispatcher disp)
        {
            Thread thd = new Thread(delegate()
            {
                System.Threading.Thread.Sleep(400);
                disp.Invoke((Action)delegate()
                {
                    if (feSelect is IPopupPreviewKeyDown)
                        (feSelect as IPopupPreviewKeyDown).SetFocus();
                    else if (feSelect is DatePicker)
                        (feSelect as DatePicker).SetFocus();
                    else
                        feSelect.Focus();
                });
            });
            thd.Start2("QUAVABEXFocusManager.SelectWithDelay");
        }
        public void SelectNextWithDelay(FrameworkElement feSelect, Dispatcher disp)
        {
            Thread thd = new Thread(delegate()
            {
                System.Threading.Thread.Sleep(400);
                disp.Invoke((Action)delegate()
                {
                    // Called without key args or a Shift flag, so only the live Shift state can
                    // reverse the direction.
                    FocusNext(feSelect);
                });
            });
            thd.Start2("QUAVABEXFocusManager.SelectNextWithDelay");
        }

        public void TrySelectLastFocusedWithDelay(Dispatcher disp, bool bShortDelay=false)
        {
            Thread thd = new Thread(delegate()
            {
                // The short delay is 100 ms and the normal one 400 ms; afterwards the last focused
                // element is restored, or SelectFirst is used if that fails.
                if (bShortDelay) System.Threading.Thread.Sleep(100);
                else
                System.Threading.Thread.Sleep(400);
                disp.Invoke((Action)delegate()
                {
                    if (!TrySelectLastFocused())
                        SelectFirst();
                });
            });
            thd.Start2("QUAVABEXFocusManager.TrySelectLastFocusedWithDelay");
        }

        public bool TrySelectLastFocused()
        {
            if (MustSelectFirst)
            {
                MustSelectFirst = false;
                return false;
            }
            Control ctrl = _LastFocused as Control;
            if (_LastFocused != null && _LastFocused.IsEnabled)
            {
                // A control whose Name contains "Bemerkung" is accepted even when it is not a tab
                // stop and so fails CanSelectElement.
                if (CanSelectElement(_LastFocused) || (ctrl != null && !ctrl.IsTabStop && ctrl.Name.Contains("Bemerkung")))
                {
                    if (_LastFocused is IPopupPreviewKeyDown)
                    {
                        (_LastFocused as IPopupPreviewKeyDown).SetFocus();
                    }
                    else if (_LastFocused is DatePicker)
                    {
                        DatePicker dp= _LastFocused as DatePicker;
                        dp.SetFocus();
                        // For a DatePicker, the text of its first inner TextBox is also selected,
                        // so typing replaces the date.
                        var txt= dp.FindVisualChildrenPreorder<TextBox>().FirstOrDefault();
                        if(txt!=null) txt.SelectAll();

                    }
                    else
                    {
                        LastFocused.Focus();
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Implemented by popup controls: IsPopupOpen lets them keep Tab or Enter while open, and
        /// SetFocus replaces the default focusing.
        /// </summary>
        public interface IPopupPreviewKeyDown
        {
            bool IsPopupOpen { get; }
            void SetFocus();
        }

    }
}
