/*
 * Code-behind for a date selection dialog that either picks one date on a single month calendar or
 * picks a range on two linked month calendars, left and right. The view model drives the view
 * through events: explicit selections, quick selections ("this week", "last 3 months"), shifting
 * the range, resetting the views and focus requests. The view answers by writing dates back to the
 * view model and redrawing both calendars. Mouse hit testing on the calendars gives a two-click
 * range selection with a hover preview. Navigation commands keep the right calendar one period
 * after the left. The _isInRangeSelection flag stops the view's own writes from re-entering the
 * selection code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using CalendarMode = Infragistics.Windows.Editors.CalendarMode;

namespace QUAVABEX.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaktionslogik für DateSelectorView.
    /// </summary>
    public partial class DateSelectorView
    {
        /// <summary>
        /// Calendar quarters of the current year. The static constructor computes them once, from
        /// the year at the moment the type is first used. SetCalendarQuickSelectionHandler uses
        /// them for the Quarter quick selection.
        /// </summary>
        private static readonly DateTime Q1Start;
        private static readonly DateTime Q1End;
        private static readonly DateTime Q2Start;
        private static readonly DateTime Q2End;
        private static readonly DateTime Q3Start;
        private static readonly DateTime Q3End;
        private static readonly DateTime Q4Start;
        private static readonly DateTime Q4End;


        /// <summary>
        /// The view model whose events are currently subscribed. It is kept so the subscriptions
        /// can be removed when DataContext changes.
        /// </summary>
        private DateSelectorViewModel _oldContext;
        /// <summary>
        /// A single ScaleTransform shared by every element that SetAit2ZoomFactor finds. Changing
        /// its ScaleX or ScaleY later rescales all of those elements at once. VmOnPropertyChanged
        /// reads ScaleX from it as the current zoom.
        /// </summary>
        private Transform _ait2Transform = new ScaleTransform(1D, 1D);
        /// <summary>
        /// True after the first click of a two-click range selection has set From and before the
        /// second click sets To. While it is true, mouse moves preview the range.
        /// </summary>
        private bool _fromSelected;
        /// <summary>
        /// Re-entrancy guard. SetCalendarSelection and MonthCalendarLeftRightOnDateSelected return
        /// at once while it is set, so dates written by the view itself are not echoed back into
        /// the calendars.
        /// </summary>
        private bool _isInRangeSelection;
        /// <summary>
        /// Set during MonthCalendarLeftRightOnDateSelected. It stops SetCalendarSelection from
        /// scrolling the calendars while the user is clicking in them.
        /// </summary>
        private bool _isInCalendarSelection;
        /// <summary>
        /// The last day shown in the hover preview. Moving within the same day then does not redraw
        /// the selection. It is cleared whenever a non-moving selection is applied.
        /// </summary>
        private DateTime? _moveSelectionDate;

        /// <summary>
        /// Statischer Konstruktor.
        /// </summary>
        static DateSelectorView()
        {
            // Example: if the year is 2024, Q2 is 2024-04-01 to 2024-06-30.
            var today = DateTime.Today;

            Q1Start = new DateTime(today.Year, 1, 1);
            Q1End = new DateTime(today.Year, 3, 31);

            Q2Start = new DateTime(today.Year, 4, 1);
            Q2End = new DateTime(today.Year, 6, 30);

            Q3Start = new DateTime(today.Year, 7, 1);
            Q3End = new DateTime(today.Year, 9, 30);

            Q4Start = new DateTime(today.Year, 10, 1);
            Q4End = new DateTime(today.Year, 12, 31);
        }

        /// <summary>
        /// Erstellt einen neue Instanz der Klasse <see cref="DateSelectorView" />.
        /// </summary>
        public DateSelectorView()
          : base(null)
        {
            InitializeComponent();

            SizeToContent = SizeToContent.WidthAndHeight;
            ZoomWindowSizeRelation = ZoomWindowSizeRelation.ZoomWindowSize;

            // Starts at the single-date size at zoom 1. VmOnPropertyChanged or SetAit2ZoomFactor
            // resizes the window once the mode or zoom is known.
            SetSizeBasedOnMode(DateSelectorMode.Single, 1D);

            // Number of years left in the current decade after this one. For 2024: 2024 % 10 = 4,
            // then 10 - 4 - 1 = 5. All three calendars get the same value.
            int yearAdjustment = ((10 - (DateTime.Today.Year % 10)) - 1);

            MonthCalendarSingle.SetYearAdjustment(yearAdjustment);
            MonthCalendarLeft.SetYearAdjustment(yearAdjustment);
            MonthCalendarRight.SetYearAdjustment(yearAdjustment);

            // The two range calendars react to navigation commands. Their mouse, key and date
            // handlers are the named methods below, wired up elsewhere by name.
            MonthCalendarSingle.SelectedDatesChanged += MonthCalendarSingleOnSelectedDatesChanged;
            MonthCalendarRight.ExecutedCommand += MonthCalendarOnExecutedCommand;
            MonthCalendarLeft.ExecutedCommand += MonthCalendarOnExecutedCommand;

            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus is set asynchronously on the dispatcher, so it happens after the Loaded
            // handling has finished. Single mode focuses the single date editor; Range mode
            // focuses the From editor.
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                if (DataContext is DateSelectorViewModel vm)
                {
                    switch (vm.Mode)
                    {
                        case DateSelectorMode.Single:
                            DateSingle.Focus();
                            break;
                        case DateSelectorMode.Range:
                            DateLeft.Focus();
                            break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            });
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves every subscription from the previous view model to the new one. This way a
            // view model that is replaced no longer drives this view and is not subscribed twice.
            if (DataContext is DateSelectorViewModel vm)
            {
                if (_oldContext != null)
                {
                    _oldContext.SetCalendarSelectionHandler -= SetCalendarSelectionHandler;
                    _oldContext.SetCalendarQuickSelectionHandler -= SetCalendarQuickSelectionHandler;
                    _oldContext.CalendarMoveSelectionHandler -= CalendarMoveSelectionHandler;
                    _oldContext.SetCalendarsViewSelectionHandler -= SetCalendarsViewSelectionHandler;
                    _oldContext.PropertyChanged -= VmOnPropertyChanged;
                    _oldContext.RequestFocusEventHandler -= RequestFocusEventHandler;
                }

                vm.SetCalendarSelectionHandler += SetCalendarSelectionHandler;
                vm.SetCalendarQuickSelectionHandler += SetCalendarQuickSelectionHandler;
                vm.CalendarMoveSelectionHandler += CalendarMoveSelectionHandler;
                vm.SetCalendarsViewSelectionHandler += SetCalendarsViewSelectionHandler;
                vm.PropertyChanged += VmOnPropertyChanged;
                vm.RequestFocusEventHandler += RequestFocusEventHandler;

                _oldContext = vm;
            }
        }

        /// <summary>
        /// Handles the view model's request to focus the From or To date editor of the range. Any
        /// other request type throws.
        /// </summary>
        private void RequestFocusEventHandler(object sender, DateSelectorFocusRequestType e)
        {
            switch (e)
            {
                case DateSelectorFocusRequestType.FromField:
                    DateLeft.Focus();
                    break;
                case DateSelectorFocusRequestType.ToField:
                    DateRight.Focus();
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(e), e, null);
            }
        }

        /// <summary>
        /// Only a change of Mode matters here. The minimum window size is recomputed with the zoom
        /// currently held by the shared transform.
        /// </summary>
        private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (DataContext is DateSelectorViewModel vm)
            {
                if (e.PropertyName == nameof(DateSelectorViewModel.Mode))
                {
                    SetSizeBasedOnMode(vm.Mode, (_ait2Transform as ScaleTransform).ScaleX);
                }
            }
        }

        /// <summary>
        /// Setzt den Zoomfaktor.
        /// </summary>
        public void SetAit2ZoomFactor(double zoomFactor, DateSelectorMode mode)
        {
            (_ait2Transform as ScaleTransform).ScaleX = zoomFactor;
            (_ait2Transform as ScaleTransform).ScaleY = zoomFactor;

            // The minimum size is set before the transform is attached. For example, zoom 1.5 in
            // Range mode gives MinWidth 795 and MinHeight 495.
            SetSizeBasedOnMode(mode, zoomFactor);

            // Searches the visual tree in preorder for elements named like gridRootForAit2Zoom.
            // All matches receive the same transform instance.
            this
              .FindVisualChildrenPreorder<FrameworkElement>()
              .Where(n => n.Name == nameof(gridRootForAit2Zoom))
              .ToList()
              .ForEach(n => n.LayoutTransform = _ait2Transform);
        }

        /// <summary>
        /// Minimum window size per mode, scaled by the zoom. Single is 250 x 280 and Range is 530 x
        /// 330. Any other mode throws.
        /// </summary>
        private void SetSizeBasedOnMode(DateSelectorMode mode, double zoomFactor)
        {
            switch (mode)
            {
                case DateSelectorMode.Single:
                    MinWidth = 250D * zoomFactor;
                    MinHeight = 280D * zoomFactor;
                    break;
                case DateSelectorMode.Range:
                    MinWidth = 530D * zoomFactor;
                    MinHeight = 330D * zoomFactor;

                    // In Range mode the single calendar is hidden, but it is still measured and
                    // arranged at 100 x 100. ResetCalendarViews reads calendar groups from it.
                    MonthCalendarSingle.Measure(new Size(100, 100));
                    MonthCalendarSingle.Arrange(new Rect(new Size(100, 100)));

                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Realigns both range calendars to the view model's current From and To dates.
        /// </summary>
        private void SetCalendarsViewSelectionHandler(object sender, EventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            ResetCalendarViews(vm, vm.SelectedDateFrom, vm.SelectedDateTo);
        }

        /// <summary>
        /// Shifts an existing range by e.Quantity units of e.Type and keeps its length in that
        /// unit. Nothing happens unless both From and To are set. An unknown type also does
        /// nothing.
        /// </summary>
        private void CalendarMoveSelectionHandler(object sender, CalendarMoveSelectionEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            if (!vm.SelectedDateFrom.HasValue || !vm.SelectedDateTo.HasValue)
            {
                return;
            }

            DateTime newValueFrom = DateTime.Today;
            DateTime newValueTo = DateTime.Today;

            int maxDay = vm.Calendar.GetDaysInMonth(vm.SelectedDateTo.Value.Year, vm.SelectedDateTo.Value.Month);

            // A range that covers whole months (from the 1st to the last day of To's month) keeps
            // ending on a month end after the shift. Example: 2023-02-01 to 2023-02-28 moved by +1
            // month. AddMonths gives 2023-03-28 for To, and this reset turns it into 2023-03-31.
            var resetDayOfMonthTo = vm.SelectedDateFrom.Value.Day == 1 && vm.SelectedDateTo.Value.Day == maxDay;

            switch (e.Type)
            {
                case DateSelectorQuickSelectionType.Day:
                    newValueFrom = vm.SelectedDateFrom.Value.AddDays(e.Quantity);
                    newValueTo = vm.SelectedDateTo.Value.AddDays(e.Quantity);
                    // Day and week shifts move both dates by exactly the same number of days. The
                    // month-end rule does not apply to them.
                    resetDayOfMonthTo = false;
                    break;

                case DateSelectorQuickSelectionType.Week:
                    newValueFrom = vm.SelectedDateFrom.Value.AddDays(e.Quantity * 7);
                    newValueTo = vm.SelectedDateTo.Value.AddDays(e.Quantity * 7);
                    resetDayOfMonthTo = false;
                    break;

                case DateSelectorQuickSelectionType.Month:
                    newValueFrom = vm.SelectedDateFrom.Value.AddMonths(e.Quantity);
                    newValueTo = vm.SelectedDateTo.Value.AddMonths(e.Quantity);
                    break;

                case DateSelectorQuickSelectionType.Quarter:
                    // A quarter is handled as three months, so the month-end rule above also
                    // applies here.
                    newValueFrom = vm.SelectedDateFrom.Value.AddMonths(e.Quantity * 3);
                    newValueTo = vm.SelectedDateTo.Value.AddMonths(e.Quantity * 3);
                    break;

                case DateSelectorQuickSelectionType.Year:
                    newValueFrom = vm.SelectedDateFrom.Value.AddYears(e.Quantity);
                    newValueTo = vm.SelectedDateTo.Value.AddYears(e.Quantity);
                    break;

                default:
                    return;
            }

            if (resetDayOfMonthTo)
            {
                newValueTo = new DateTime(newValueTo.Year, newValueTo.Month,
                  vm.Calendar.GetDaysInMonth(newValueTo.Year, newValueTo.Month));
            }

            // Both dates are clamped into [MinDate, MaxDate]. The four checks are independent, so
            // a shift past a bound pushes both ends onto that bound.
            if (vm.MinDate > newValueFrom)
            {
                newValueFrom = vm.MinDate;
            }

            if (vm.MaxDate < newValueFrom)
            {
                newValueFrom = vm.MaxDate;
            }

            if (vm.MaxDate < newValueTo)
            {
                newValueTo = vm.MaxDate;
            }

            if (vm.MinDate > newValueTo)
            {
                newValueTo = vm.MinDate;
            }

            // These assignments are not guarded by _isInRangeSelection. Any selection update they
            // trigger reaches the calendars.
            vm.SelectedDateFrom = newValueFrom;
            vm.SelectedDateTo = newValueTo;
        }

        /// <summary>
        /// Builds a range that ends in the current day, week, month, quarter or year and reaches
        /// back SelectionMultiplier units. It writes the range to the view model and then shows it
        /// in both calendars. A multiplier of 1 or less selects only the current unit.
        /// </summary>
        private void SetCalendarQuickSelectionHandler(object sender, CalendarQuickSelectionEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            DateTime today = DateTime.Today;

            DateTime fromDate = today;
            DateTime toDate = fromDate;
            DateTime firstWeekDay = fromDate;
            DateTime? newFromDate = null;
            DateTime? newToDate = null;

            switch (e.Type)
            {
                case DateSelectorQuickSelectionType.Day:
                    // Example: a multiplier of 3 gives the range from two days ago to today.
                    if (vm.SelectionMultiplier > 1)
                    {
                        fromDate = fromDate.AddDays((vm.SelectionMultiplier - 1) * -1);
                    }

                    newFromDate = fromDate;
                    newToDate = today;
                    break;

                case DateSelectorQuickSelectionType.Week:
                    // Offset from Monday. Monday (1) gives 0, Wednesday (3) gives 2 and Sunday (0)
                    // gives 6. The week therefore runs Monday to Sunday.
                    var dayOffSet = (7 + (int) today.DayOfWeek - 1) % 7;

                    firstWeekDay = today.AddDays(-1 * dayOffSet).Date;

                    fromDate = firstWeekDay;
                    toDate = firstWeekDay;

                    if (vm.SelectionMultiplier > 1)
                    {
                        // Example: on Wednesday 2024-05-15 with a multiplier of 2, firstWeekDay is
                        // 2024-05-13. From becomes 2024-05-06 and To becomes 2024-05-19.
                        fromDate = fromDate.AddDays((vm.SelectionMultiplier - 1) * -7);
                    }

                    newFromDate = fromDate;
                    newToDate = toDate.AddDays(6);
                    break;

                case DateSelectorQuickSelectionType.Month:
                    fromDate = new DateTime(today.Year, today.Month, 1);

                    if (vm.SelectionMultiplier > 1)
                    {
                        fromDate = fromDate.AddMonths((vm.SelectionMultiplier - 1) * -1);
                    }

                    newFromDate = fromDate;
                    // To is always the last day of the current month. Only From moves back by
                    // whole months.
                    newToDate = new DateTime(today.Year, today.Month, vm.Calendar.GetDaysInMonth(today.Year, today.Month));
                    break;

                case DateSelectorQuickSelectionType.Quarter:
                    // Picks the current quarter from the static bounds. To stays at that quarter's
                    // end.
                    switch (today.Month)
                    {
                        case 1:
                        case 2:
                        case 3:
                            fromDate = Q1Start;
                            newToDate = Q1End;
                            break;
                        case 4:
                        case 5:
                        case 6:
                            fromDate = Q2Start;
                            newToDate = Q2End;
                            break;
                        case 7:
                        case 8:
                        case 9:
                            fromDate = Q3Start;
                            newToDate = Q3End;
                            break;
                        case 10:
                        case 11:
                        case 12:
                            fromDate = Q4Start;
                            newToDate = Q4End;
                            break;
                    }

                    // Example: in May with a multiplier of 2, From goes from Q2Start (April 1)
                    // back three months to January 1. To stays June 30.
                    if (vm.SelectionMultiplier > 1)
                    {
                        fromDate = fromDate.AddMonths((vm.SelectionMultiplier - 1) * -3);
                    }

                    newFromDate = fromDate;
                    break;

                case DateSelectorQuickSelectionType.Year:
                    fromDate = new DateTime(today.Year, 1, 1);

                    if (vm.SelectionMultiplier > 1)
                    {
                        fromDate = fromDate.AddYears((vm.SelectionMultiplier - 1) * -1);
                    }

                    newFromDate = fromDate;
                    newToDate = new DateTime(today.Year, 12, 31);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Clamps both dates into [MinDate, MaxDate]. Comparisons with a null nullable date are
            // false, so a null value would pass through unchanged.
            if (vm.MinDate > newFromDate)
            {
                newFromDate = vm.MinDate;
            }

            if (vm.MaxDate < newFromDate)
            {
                newFromDate = vm.MaxDate;
            }

            if (vm.MaxDate < newToDate)
            {
                newToDate = vm.MaxDate;
            }

            if (vm.MinDate > newToDate)
            {
                newToDate = vm.MinDate;
            }

            // The guard makes any selection call raised while the view model's dates are being
            // assigned return early. The single explicit SetCalendarSelection afterwards then
            // draws the final range once, with view reset enabled.
            _isInRangeSelection = true;
            vm.SelectedDateFrom = newFromDate;
            vm.SelectedDateTo = newToDate;
            _isInRangeSelection = false;
            SetCalendarSelection(vm.SelectedDateFrom, vm.SelectedDateTo, false, true);
        }

        /// <summary>
        /// Applies a selection pushed by the view model. FromMoving decides whether the pending
        /// two-click state survives.
        /// </summary>
        private void SetCalendarSelectionHandler(object sender, CalendarSelectionEventArgs e)
        {
            SetCalendarSelection(e.DateFrom, e.DateTo, e.FromMoving, true);
        }

        /// <summary>
        /// Shows [from, to] as the selected days on both range calendars. If fromMoving is false,
        /// it also ends any two-click selection in progress and, if asked, scrolls the calendars to
        /// the range.
        /// </summary>
        private void SetCalendarSelection(DateTime? from, DateTime? to, bool fromMoving,
          bool resetCalendarViews)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            // Skips calls made while the view itself is writing dates. This prevents recursive
            // updates.
            if (_isInRangeSelection)
            {
                return;
            }

            _isInRangeSelection = true;

            // Each calendar's ActiveDate is aligned with the month it displays before its
            // selection is replaced.
            MonthCalendarLeft.ActiveDate = MonthCalendarLeft.ReferenceDate;
            MonthCalendarRight.ActiveDate = MonthCalendarRight.ReferenceDate;

            MonthCalendarLeft.SelectedDates.Clear();

            // A lifted comparison: it is false when either date is null or when from is after to.
            // In those cases the calendar is simply left with nothing selected.
            if (@from <= to)
            {
                MonthCalendarLeft.SelectedDates.AddRange(@from ?? DateTime.Today, to ?? DateTime.Today, false);
            }

            MonthCalendarRight.SelectedDates.Clear();

            if (@from <= to)
            {
                MonthCalendarRight.SelectedDates.AddRange(@from ?? DateTime.Today, to ?? DateTime.Today, false);
            }

            // A hover preview passes true here, so _fromSelected stays set and the calendars do
            // not scroll while the mouse moves.
            if (!fromMoving)
            {
                _fromSelected = false;
                _moveSelectionDate = null;

                // The calendars are not scrolled while the user is clicking inside them. Otherwise
                // the view would jump under the cursor.
                if (resetCalendarViews && !_isInCalendarSelection)
                {
                    ResetCalendarViews(vm, @from, to);
                }
            }

            _isInRangeSelection = false;
        }

        /// <summary>
        /// Puts all three calendars into the view model's minimum mode and chooses reference dates
        /// so that the range is visible. After that it updates the indicators for a range running
        /// past the visible periods.
        /// </summary>
        private void ResetCalendarViews(DateSelectorViewModel vm, DateTime? from, DateTime? to)
        {
            if (MonthCalendarLeft.MinCalendarMode != vm.MinCalendarMode)
            {
                MonthCalendarLeft.MinCalendarMode = vm.MinCalendarMode;
            }

            if (MonthCalendarRight.MinCalendarMode != vm.MinCalendarMode)
            {
                MonthCalendarRight.MinCalendarMode = vm.MinCalendarMode;
            }

            if (MonthCalendarSingle.MinCalendarMode != vm.MinCalendarMode)
            {
                MonthCalendarSingle.MinCalendarMode = vm.MinCalendarMode;
            }

            // Leaves any zoomed-out view (such as years or decades) so that items at the selection
            // level are shown.
            MonthCalendarLeft.CurrentCalendarMode = MonthCalendarLeft.MinCalendarMode;
            MonthCalendarRight.CurrentCalendarMode = MonthCalendarRight.MinCalendarMode;
            MonthCalendarSingle.CurrentCalendarMode = MonthCalendarSingle.MinCalendarMode;

            // The single calendar works as a probe here. Its reference date is set first to From
            // and then to To, and the first date of its first group is read each time.
            MonthCalendarSingle.ActiveDate = from;
            MonthCalendarSingle.ReferenceDate = from;

            var at1 = MonthCalendarSingle.GetFirstCalendarGroup()?.FirstDateOfGroup;
            MonthCalendarSingle.ReferenceDate = to;
            var et1 = MonthCalendarSingle.GetFirstCalendarGroup()?.FirstDateOfGroup;

            // Equal group starts mean From and To fall into the same visible period, for example
            // the same month in Days mode. That period is shown on one calendar and the
            // neighbouring period on the other. If it ends before today, it goes left and the
            // following period is shown right. Otherwise it goes right and the previous period is
            // shown left.
            if (at1 == et1)
            {
                et1 = MonthCalendarSingle.GetFirstCalendarGroup()?.LastDateOfGroup;

                if (et1 < DateTime.Today)
                {
                    ValidateReferenceDateForceLeft(from, to);
                }
                else
                {
                    ValidateReferenceDateForceRight(from, to);
                }
            }
            else if (to > from)
            {
                // The range spans periods, so the left calendar starts at From and the right
                // calendar at To. If To is not after From, the reference dates stay as they are.
                MonthCalendarLeft.ReferenceDate = from;
                MonthCalendarRight.ReferenceDate = to;
            }

            // Runs on every path so the overflow indicators match the newly chosen views.
            SetPrePostIndicatorVisibilities(vm);
        }

        /// <summary>
        /// Keeps the left calendar on leftDate and puts the right calendar exactly one period after
        /// it. It acts only when the left calendar is at its minimum mode, both dates are set, and
        /// the calendars overlap or the left calendar is not on leftDate.
        /// </summary>
        private void ValidateReferenceDateForceLeft(DateTime? leftDate, DateTime? rightDate)
        {
            if (!(ViewModel is DateSelectorViewModel))
            {
                return;
            }

            if (MonthCalendarLeft.CurrentCalendarMode == MonthCalendarLeft.MinCalendarMode &&
                leftDate.HasValue && rightDate.HasValue)
            {
                if (leftDate >= rightDate || MonthCalendarLeft.ReferenceDate != leftDate)
                {
                    MonthCalendarRight.CurrentCalendarMode = MonthCalendarRight.MinCalendarMode;

                    if (MonthCalendarLeft.ReferenceDate != leftDate)
                    {
                        MonthCalendarLeft.ReferenceDate = leftDate;
                    }

                    MonthCalendarLeft.ActiveDate = MonthCalendarLeft.ReferenceDate;

                    // The step follows the left calendar's minimum mode. Days adds 1 month, Months
                    // adds 1 year, Years adds 10, Decades adds 100 and Centuries adds 1000 years.
                    // Example: a left reference of 2024-03-01 in Days mode puts the right calendar
                    // on 2024-04-01.
                    switch (MonthCalendarLeft.MinCalendarMode)
                    {
                        case CalendarMode.Days:
                            MonthCalendarRight.ReferenceDate = MonthCalendarLeft.ReferenceDate?.AddMonths(1);
                            break;

                        case CalendarMode.Months:
                            MonthCalendarRight.ReferenceDate = MonthCalendarLeft.ReferenceDate?.AddYears(1);
                            break;

                        case CalendarMode.Years:
                            MonthCalendarRight.ReferenceDate = MonthCalendarLeft.ReferenceDate?.AddYears(10);
                            break;

                        case CalendarMode.Decades:
                            MonthCalendarRight.ReferenceDate = MonthCalendarLeft.ReferenceDate?.AddYears(100);
                            break;

                        case CalendarMode.Centuries:
                            MonthCalendarRight.ReferenceDate = MonthCalendarLeft.ReferenceDate?.AddYears(1000);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    MonthCalendarRight.ActiveDate = MonthCalendarRight.ReferenceDate;
                }
            }
        }

        /// <summary>
        /// Mirror of ValidateReferenceDateForceLeft. The right calendar keeps rightDate and the
        /// left calendar is set one period earlier.
        /// </summary>
        private void ValidateReferenceDateForceRight(DateTime? leftDate, DateTime? rightDate)
        {
            if (!(ViewModel is DateSelectorViewModel))
            {
                return;
            }

            if (MonthCalendarRight.CurrentCalendarMode == MonthCalendarRight.MinCalendarMode &&
                leftDate.HasValue && rightDate.HasValue)
            {
                if (leftDate >= rightDate || MonthCalendarRight.ReferenceDate != rightDate)
                {
                    MonthCalendarLeft.CurrentCalendarMode = MonthCalendarLeft.MinCalendarMode;

                    if (MonthCalendarRight.ReferenceDate != rightDate)
                    {
                        MonthCalendarRight.ReferenceDate = rightDate;
                    }

                    MonthCalendarRight.ActiveDate = MonthCalendarRight.ReferenceDate;

                    // The step again follows the left calendar's minimum mode. Example: a right
                    // reference of 2024-03-01 in Days mode puts the left calendar on 2024-02-01.
                    switch (MonthCalendarLeft.MinCalendarMode)
                    {
                        case CalendarMode.Days:
                            MonthCalendarLeft.ReferenceDate = MonthCalendarRight.ReferenceDate?.AddMonths(-1);
                            break;

                        case CalendarMode.Months:
                            MonthCalendarLeft.ReferenceDate = MonthCalendarRight.ReferenceDate?.AddYears(-1);
                            break;

                        case CalendarMode.Years:
                            MonthCalendarLeft.ReferenceDate = MonthCalendarRight.ReferenceDate?.AddYears(-10);
                            break;

                        case CalendarMode.Decades:
                            MonthCalendarLeft.ReferenceDate = MonthCalendarRight.ReferenceDate?.AddYears(-100);
                            break;

                        case CalendarMode.Centuries:
                            MonthCalendarLeft.ReferenceDate = MonthCalendarRight.ReferenceDate?.AddYears(-1000);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    MonthCalendarLeft.ActiveDate = MonthCalendarLeft.ReferenceDate;
                }
            }
        }

        /// <summary>
        /// Decides which arrow-style indicators the view model shows. One marks a selection
        /// starting before the left calendar. One marks a gap between the calendars that the
        /// selection spans. One marks a selection ending after the right calendar. A calendar that
        /// is not at its minimum mode contributes no flags.
        /// </summary>
        private void SetPrePostIndicatorVisibilities(DateSelectorViewModel vm)
        {
            bool pre = false;
            bool betw = false;
            bool post = false;
            bool preRight = false;

            if (MonthCalendarLeft.CurrentCalendarMode == MonthCalendarLeft.MinCalendarMode)
            {
                if (MonthCalendarLeft.ReferenceDate.HasValue)
                {
                    DateTime dateModeFromLeft = MonthCalendarLeft.ReferenceDate.Value;

                    // Chooses the left calendar's last visible date according to the right
                    // calendar's minimum mode. After ResetCalendarViews all calendars share the
                    // same mode. In Months mode the left calendar shows a whole year, so its end
                    // becomes December 31.
                    switch (MonthCalendarRight.MinCalendarMode)
                    {
                        case CalendarMode.Days:
                            break;

                        case CalendarMode.Months:
                            dateModeFromLeft = new DateTime(dateModeFromLeft.Year, 12, 31);
                            break;

                        case CalendarMode.Years:
                            break;

                        case CalendarMode.Decades:
                            break;

                        case CalendarMode.Centuries:
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    var daysInMonthVisibleLeftCal = vm.Calendar.GetDaysInMonth(dateModeFromLeft.Year, dateModeFromLeft.Month);

                    // The selection starts before the left calendar's reference date.
                    if (vm.SelectedDateFrom < MonthCalendarLeft.ReferenceDate.Value)
                    {
                        pre = true;
                    }

                    // The selection runs past the end of the left calendar's visible month.
                    // Example in Days mode: a reference of 2024-02-01 gives 29 days, so any To
                    // after 2024-02-29 sets post.
                    if (vm.SelectedDateTo > new DateTime(dateModeFromLeft.Year, dateModeFromLeft.Month, daysInMonthVisibleLeftCal))
                    {
                        post = true;
                    }
                }
            }

            if (MonthCalendarRight.CurrentCalendarMode == MonthCalendarRight.MinCalendarMode)
            {
                if (MonthCalendarRight.ReferenceDate.HasValue)
                {
                    DateTime dateFromModeRight = MonthCalendarRight.ReferenceDate.Value;
                    DateTime dateToModeRight = MonthCalendarRight.ReferenceDate.Value;

                    switch (MonthCalendarRight.MinCalendarMode)
                    {
                        case CalendarMode.Days:
                            break;

                        case CalendarMode.Months:
                            dateFromModeRight = new DateTime(dateToModeRight.Year, 1, 1);
                            dateToModeRight = new DateTime(dateToModeRight.Year, 12, 31);
                            break;

                        case CalendarMode.Years:
                            break;

                        case CalendarMode.Decades:
                            break;

                        case CalendarMode.Centuries:
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    var daysInMonthToVisibleRightCal = vm.Calendar.GetDaysInMonth(dateToModeRight.Year, dateToModeRight.Month);

                    // The selection starts before the right calendar's first visible date. In
                    // Months mode that date is January 1 of the right calendar's year.
                    if (vm.SelectedDateFrom < dateFromModeRight)
                    {
                        betw = true;
                    }

                    // The selection ends after the end of the right calendar's last visible month.
                    // In Months mode that is December 31.
                    if (vm.SelectedDateTo > new DateTime(dateToModeRight.Year, dateToModeRight.Month, daysInMonthToVisibleRightCal))
                    {
                        preRight = true;
                    }
                }
            }

            vm.PreLeftCalendarVisibility = pre ? Visibility.Visible : Visibility.Collapsed;
            // The middle indicator appears only when the selection leaves the left calendar and
            // also starts before the right calendar begins. That means it spans the periods
            // between the two.
            vm.BetweenCalendarVisibility = betw && post ? Visibility.Visible : Visibility.Collapsed;
            vm.PostRightCalendarVisibility = preRight ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Keeps the single calendar from ever having no date: an emptied selection falls back to
        /// today. Any selection also returns the calendar to its minimum mode.
        /// </summary>
        private void MonthCalendarSingleOnSelectedDatesChanged(object sender, SelectedDatesChangedEventArgs e)
        {
            if (!MonthCalendarSingle.SelectedDate.HasValue)
            {
                MonthCalendarSingle.SelectedDate = DateTime.Today;
            }

            MonthCalendarSingle.CurrentCalendarMode = MonthCalendarSingle.MinCalendarMode;
        }

        /// <summary>
        /// Navigation commands on either range calendar re-pair both calendars, using the one that
        /// was used as the anchor. A calendar-week selection becomes a seven-day range.
        /// </summary>
        private void MonthCalendarOnExecutedCommand(object sender, ExecutedCommandEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            if (e.Command == MonthCalendarCommands.ZoomInCalendarMode ||
              e.Command == MonthCalendarCommands.ScrollNextGroups ||
              e.Command == MonthCalendarCommands.ScrollPreviousGroups ||
              e.Command == MonthCalendarCommands.ScrollNextGroup ||
              e.Command == MonthCalendarCommands.ScrollPreviousGroup ||
              e.Command == MonthCalendarCommands.NextGroup ||
              e.Command == MonthCalendarCommands.PreviousGroup ||
              e.Command == MonthCalendarCommands.NextItem ||
              e.Command == MonthCalendarCommands.PreviousItem ||
              e.Command == MonthCalendarCommands.NextItemRow ||
              e.Command == MonthCalendarCommands.PreviousItemRow)
            {
                // The calendar that received the command keeps its position and the other one is
                // moved next to it.
                if (sender.Equals(MonthCalendarLeft))
                {
                    ValidateReferenceDateForceLeft(MonthCalendarLeft.ReferenceDate, MonthCalendarRight.ReferenceDate);
                }
                else if (sender.Equals(MonthCalendarRight))
                {
                    ValidateReferenceDateForceRight(MonthCalendarLeft.ReferenceDate, MonthCalendarRight.ReferenceDate);
                }

                SetPrePostIndicatorVisibilities(vm);
            }
            else if (e.Command == MonthCalendarCommands.SelectCalendarWeek)
            {
                if (e.Parameter is DateTime parameter)
                {
                    // Only the From assignment is guarded. The To assignment runs unguarded, so
                    // the selection update it may trigger is applied to the calendars. Example: a
                    // week starting Monday 2024-05-13 gives 2024-05-13 to 2024-05-19.
                    _isInRangeSelection = true;
                    vm.SelectedDateFrom = parameter;
                    _isInRangeSelection = false;
                    vm.SelectedDateTo = parameter.AddDays(6);
                }
            }
        }

        /// <summary>
        /// Marks mouse moves with the left button held as handled. The bubbling MouseMove then does
        /// not reach the calendars. Selection comes only from the click handling in this view.
        /// </summary>
        private void MonthCalendarLeftRight_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Two-click range selection. The first click, or any click before the current From, starts
        /// a new range at that date and clears To. The next click sets To. Example: clicking 5
        /// March, then 2 March, then 10 March gives 2 March to 10 March.
        /// </summary>
        private void MonthCalendarLeftRightOnDateSelected(DateTime newDate)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            if (_isInRangeSelection)
            {
                return;
            }

            // ExecuteAroundLifetime receives a setter and a clearer for _isInCalendarSelection,
            // and its scope ends with the using block. SetCalendarSelection checks the flag and
            // does not scroll the calendars.
            using (new ExecuteAroundLifetime(() => _isInCalendarSelection = true, () => _isInCalendarSelection = false))
            {
                // A click before the current From restarts the range. This keeps From at or before
                // To.
                if (!_fromSelected || vm.SelectedDateFrom > newDate)
                {
                    _isInRangeSelection = true;

                    vm.SelectedDateFrom = newDate;
                    vm.SelectedDateTo = null;

                    // Each calendar's reference date is saved and then restored around setting
                    // SelectedDate. The displayed periods therefore do not change when the first
                    // click is shown.
                    var dateLeftCal = MonthCalendarLeft.ReferenceDate;
                    MonthCalendarLeft.SelectedDates.Clear();
                    MonthCalendarLeft.SelectedDate = newDate;
                    MonthCalendarLeft.ReferenceDate = dateLeftCal;

                    var dateRightCal = MonthCalendarRight.ReferenceDate;
                    MonthCalendarRight.SelectedDates.Clear();
                    MonthCalendarRight.SelectedDate = newDate;
                    MonthCalendarRight.ReferenceDate = dateRightCal;

                    _fromSelected = true;
                    _isInRangeSelection = false;
                }
                else
                {
                    // To is cleared under the guard first. It is then set without the guard, so
                    // the selection update triggered by the final To value is applied.
                    _isInRangeSelection = true;
                    vm.SelectedDateTo = null;
                    _isInRangeSelection = false;
                    vm.SelectedDateTo = newDate;
                    _fromSelected = false;
                }
            }

            SetPrePostIndicatorVisibilities(vm);
        }

        /// <summary>
        /// While From is picked and To is pending, hovering over a day on or after From previews
        /// the range up to that day.
        /// </summary>
        private void MonthCalendarLeftRight_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            // Only applies when the calendar shows items at its minimum mode. A zoomed-out view
            // shows no selectable days.
            if (sender is XamMonthCalendar temp &&
              temp.CurrentCalendarMode != temp.MinCalendarMode)
            {
                return;
            }

            if (_fromSelected)
            {
                ProcessOnCalendarDayOrItem(sender, vm, e.GetPosition((IInputElement)sender), day =>
                {
                    // Redraws only when the hovered day changes. Days before From are ignored, so
                    // the preview never runs backwards.
                    if (day.EndDate != _moveSelectionDate)
                    {
                        if (day.EndDate >= vm.SelectedDateFrom)
                        {
                            _moveSelectionDate = day.EndDate;
                            SetCalendarSelection(vm.SelectedDateFrom, _moveSelectionDate, true, false);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// A left click on a day of either range calendar feeds the two-click selection. The event
        /// is marked handled, so the calendar does not apply its own selection.
        /// </summary>
        private void MonthCalendarLeftRight_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            if (sender is XamMonthCalendar temp &&
              temp.CurrentCalendarMode != temp.MinCalendarMode)
            {
                return;
            }

            ProcessOnCalendarDayOrItem(sender, vm, e.GetPosition((IInputElement)sender), day =>
            {
                MonthCalendarLeftRightOnDateSelected(day.EndDate);
                e.Handled = true;
            });
        }

        /// <summary>
        /// In Single mode, releasing the button on a day closes the dialog with that day's start
        /// date. Nothing happens while the calendar is zoomed out.
        /// </summary>
        private void MonthCalendarSingle_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            if (sender is XamMonthCalendar temp &&
              temp.CurrentCalendarMode != temp.MinCalendarMode)
            {
                return;
            }

            ProcessOnCalendarDayOrItem(sender, vm, e.GetPosition((IInputElement)sender), day =>
            {
                vm.CloseWithSingleSelection(day.StartDate);
            });
        }

        /// <summary>
        /// Hit tests the calendar at pos and calls toProcess for each visible calendar item whose
        /// Border was hit. In Days mode only CalendarDay items count.
        /// </summary>
        private void ProcessOnCalendarDayOrItem(object sender, DateSelectorViewModel vm, Point pos,
          Action<CalendarItem> toProcess)
        {
            VisualTreeHelper.HitTest(
              (Visual)sender,
              target =>
              {
                  // Hit testing stops descending below an item's Border. The Border itself is
                  // still reported, but nothing inside it is.
                  if (target.GetType() == typeof(Border))
                  {
                      var parent = VisualTreeHelper.GetParent(target);

                      if (vm.MinCalendarMode == CalendarMode.Days)
                      {
                          if (parent is CalendarDay dayItem && dayItem.IsVisible)
                          {
                              return HitTestFilterBehavior.ContinueSkipChildren;
                          }
                      }
                      else
                      {
                          if (parent is CalendarItem item && item.IsVisible)
                          {
                              return HitTestFilterBehavior.ContinueSkipChildren;
                          }
                      }
                  }

                  return HitTestFilterBehavior.Continue;
              },
              testResult =>
              {
                  // A hit counts only if it is a Border whose parent is a visible day or item.
                  // This is the same condition the filter uses. Testing continues after a match.
                  if (testResult.VisualHit.GetType() == typeof(Border))
                  {
                      var tempParent = VisualTreeHelper.GetParent(testResult.VisualHit);

                      if (vm.MinCalendarMode == CalendarMode.Days)
                      {
                          if (tempParent is CalendarDay day && day.IsVisible)
                          {
                              toProcess((CalendarItem)day);
                          }
                      }
                      else
                      {
                          if (tempParent is CalendarItem item && item.IsVisible)
                          {
                              toProcess(item);
                          }
                      }
                  }

                  return HitTestResultBehavior.Continue;
              },
              new PointHitTestParameters(pos));
        }

        /// <summary>
        /// Scrolls to today. The single calendar jumps to today. The range calendars are set so
        /// that the right one shows the current period and the left one the period before it.
        /// </summary>
        private void SelectCurrentMonthButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            switch (vm.Mode)
            {
                case DateSelectorMode.Single:
                    MonthCalendarSingle.CurrentCalendarMode = MonthCalendarSingle.MinCalendarMode;
                    MonthCalendarSingle.ReferenceDate = DateTime.Today;
                    break;

                case DateSelectorMode.Range:
                    MonthCalendarRight.CurrentCalendarMode = MonthCalendarRight.MinCalendarMode;
                    MonthCalendarLeft.CurrentCalendarMode = MonthCalendarLeft.MinCalendarMode;

                    switch (MonthCalendarLeft.MinCalendarMode)
                    {
                        // Example for Days mode on 2024-03-14: the left calendar gets 2024-02-29
                        // (the day before March 1) and the right calendar gets 2024-03-01.
                        case CalendarMode.Days:
                            MonthCalendarLeft.ReferenceDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
                            MonthCalendarRight.ReferenceDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                            break;

                        case CalendarMode.Months:
                            MonthCalendarLeft.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1).AddMonths(-1);
                            MonthCalendarRight.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1);
                            break;

                        case CalendarMode.Years:
                            MonthCalendarLeft.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1).AddYears(-1);
                            MonthCalendarRight.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1);
                            break;

                        case CalendarMode.Decades:
                            MonthCalendarLeft.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1).AddYears(-10);
                            MonthCalendarRight.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1);
                            break;

                        case CalendarMode.Centuries:
                            MonthCalendarLeft.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1).AddYears(-100);
                            MonthCalendarRight.ReferenceDate = new DateTime(DateTime.Today.Year, 1, 1);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }
                    break;

                default: throw new ArgumentOutOfRangeException();
            }

            SetPrePostIndicatorVisibilities(vm);
        }

        /// <summary>
        /// Scrolls back to the current selection. In Single mode that means today.
        /// </summary>
        private void SelectCurrentSelectionButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!(ViewModel is DateSelectorViewModel vm))
            {
                return;
            }

            switch (vm.Mode)
            {
                case DateSelectorMode.Single:
                    MonthCalendarSingle.CurrentCalendarMode = MonthCalendarSingle.MinCalendarMode;
                    MonthCalendarSingle.ReferenceDate = DateTime.Today;
                    break;

                case DateSelectorMode.Range:
                    ResetCalendarViews(vm, vm.SelectedDateFrom, vm.SelectedDateTo);
                    break;

                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Return in a date editor confirms the typed date in Single mode, provided it has a value.
        /// In Range mode Return moves focus to the next element instead of closing the dialog.
        /// </summary>
        private void DateEditorSingle_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is XamDateTimeEditor editor)
            {
                if (ViewModel is DateSelectorViewModel vm)
                {
                    if (vm.Mode == DateSelectorMode.Single)
                    {
                        if (e.Key == Key.Return)
                        {
                            if (editor.DateValue != null)
                            {
                                e.Handled = true;
                                vm.CloseWithSingleSelection(editor.DateValue.Value);
                            }
                        }
                    }
                    else
                    {
                        if (e.Key == Key.Return)
                        {
                            var request = new TraversalRequest(FocusNavigationDirection.Next);
                            (Keyboard.FocusedElement as UIElement)?.MoveFocus(request);
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return anywhere in the dialog that nothing handled earlier runs the view model's OK
        /// command.
        /// </summary>
        private void DateSelectorView_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (ViewModel is DateSelectorViewModel vm)
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    vm.CloseOkCommand.Execute();
                }
            }
        }

        /// <summary>
        /// In Single mode, typing a digit while the date editor is not focused moves focus to the
        /// editor and selects its text. The digit then replaces the previous date.
        /// </summary>
        private void DateSelectorView_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (ViewModel is DateSelectorViewModel vm)
            {
                if (vm.Mode == DateSelectorMode.Single)
                {
                    if (int.TryParse(e.Text, out _))
                    {
                        if (!DateSingle.IsKeyboardFocusWithin)
                        {
                            DateSingle.Focus();
                            DateSingle.SelectAll();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the whole content on focus, so typing overwrites the date.
        /// </summary>
        private void DateLeftRightSingle_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is XamDateTimeEditor editor)
            {
                editor.SelectAll();
            }
        }

        /// <summary>
        /// The range calendars ignore every key except Tab. Keyboard navigation does not change
        /// their selection or view, and Tab can still move focus away.
        /// </summary>
        private void MonthCalendarLeftRight_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }
    }
}
