// Stand-in for Infragistics WPF (XamMonthCalendar and its commands/events), written for this
// project from its callers: a plain WPF control that shows one group of days, months, years,
// decades or centuries around ReferenceDate, selects dates and zooms between the levels.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Controls.Events;

[assembly: XmlnsDefinition("http://infragistics.com/Editors", "Infragistics.Windows.Editors")]
[assembly: XmlnsPrefix("http://infragistics.com/Editors", "igEditors")]

namespace Infragistics.Windows.Controls.Events
{
    public class ExecutedCommandEventArgs : RoutedEventArgs
    {
        public ExecutedCommandEventArgs(RoutedCommand command, object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        public RoutedCommand Command { get; private set; }

        public object Parameter { get; private set; }
    }
}

namespace Infragistics.Windows.Editors.Events
{
    public class SelectedDatesChangedEventArgs : RoutedEventArgs
    {
        public SelectedDatesChangedEventArgs(IList<DateTime> removedDates, IList<DateTime> addedDates)
        {
            RemovedDates = removedDates;
            AddedDates = addedDates;
        }

        public IList<DateTime> RemovedDates { get; private set; }

        public IList<DateTime> AddedDates { get; private set; }
    }
}

namespace Infragistics.Windows.Editors
{
    using Infragistics.Windows.Editors.Events;

    /// <summary>Levels of the calendar, from single days up to centuries.</summary>
    public enum CalendarMode
    {
        Days,
        Months,
        Years,
        Decades,
        Centuries
    }

    public enum CalendarSelectionType
    {
        None,
        Single,
        Extended,
        Range,
        Week
    }

    public static class MonthCalendarCommands
    {
        public static readonly RoutedCommand NextGroup = new RoutedCommand("NextGroup", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand PreviousGroup = new RoutedCommand("PreviousGroup", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand NextItem = new RoutedCommand("NextItem", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand PreviousItem = new RoutedCommand("PreviousItem", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand NextItemRow = new RoutedCommand("NextItemRow", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand PreviousItemRow = new RoutedCommand("PreviousItemRow", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand ScrollNextGroup = new RoutedCommand("ScrollNextGroup", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand ScrollPreviousGroup = new RoutedCommand("ScrollPreviousGroup", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand ScrollNextGroups = new RoutedCommand("ScrollNextGroups", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand ScrollPreviousGroups = new RoutedCommand("ScrollPreviousGroups", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand ZoomInCalendarMode = new RoutedCommand("ZoomInCalendarMode", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand ZoomOutCalendarMode = new RoutedCommand("ZoomOutCalendarMode", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand SelectCalendarWeek = new RoutedCommand("SelectCalendarWeek", typeof(MonthCalendarCommands));
        public static readonly RoutedCommand Today = new RoutedCommand("Today", typeof(MonthCalendarCommands));

        internal static readonly RoutedCommand[] All =
        {
            NextGroup, PreviousGroup, NextItem, PreviousItem, NextItemRow, PreviousItemRow, ScrollNextGroup,
            ScrollPreviousGroup, ScrollNextGroups, ScrollPreviousGroups, ZoomInCalendarMode, ZoomOutCalendarMode,
            SelectCalendarWeek, Today
        };
    }

    /// <summary>One cell of the calendar, covering StartDate to EndDate. Its only visual child is a Border.</summary>
    public class CalendarItem : Decorator
    {
        internal CalendarItem(DateTime start, DateTime end, string text, bool isSelected, bool isEnabled, bool isOutside)
        {
            StartDate = start;
            EndDate = end;
            IsSelected = isSelected;
            IsEnabled = isEnabled;
            Child = new Border
            {
                Background = isSelected ? SystemColors.HighlightBrush : Brushes.Transparent,
                BorderBrush = start <= DateTime.Today && DateTime.Today <= end ? Brushes.DarkRed : Brushes.Transparent,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(2),
                Child = new TextBlock
                {
                    Text = text,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = !isEnabled || isOutside ? Brushes.Gray : isSelected ? SystemColors.HighlightTextBrush : Brushes.Black
                }
            };
        }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public bool IsSelected { get; private set; }
    }

    /// <summary>A cell standing for one day.</summary>
    public class CalendarDay : CalendarItem
    {
        internal CalendarDay(DateTime date, bool isSelected, bool isEnabled, bool isOutside)
            : base(date, date, date.Day.ToString(CultureInfo.CurrentCulture), isSelected, isEnabled, isOutside)
        {
        }
    }

    /// <summary>The dates one page of the calendar covers.</summary>
    public class CalendarItemGroup
    {
        internal CalendarItemGroup(DateTime first, DateTime last)
        {
            FirstDateOfGroup = first;
            LastDateOfGroup = last;
        }

        public DateTime? FirstDateOfGroup { get; private set; }

        public DateTime? LastDateOfGroup { get; private set; }
    }

    /// <summary>The selected dates of a calendar.</summary>
    public class SelectedDateCollection : ObservableCollection<DateTime>
    {
        /// <summary>Adds every day from start to end; clearExisting first empties the selection.</summary>
        public void AddRange(DateTime start, DateTime end, bool clearExisting = false)
        {
            if (clearExisting)
                Clear();
            for (var d = start.Date; d <= end.Date; d = d.AddDays(1))
                if (!Contains(d))
                    Add(d);
        }
    }

    public class XamMonthCalendar : Control
    {
        public static readonly DependencyProperty MinDateProperty =
            DependencyProperty.Register("MinDate", typeof(DateTime), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(new DateTime(1, 1, 1), OnLayoutPropertyChanged));

        public static readonly DependencyProperty MaxDateProperty =
            DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(new DateTime(9999, 12, 31), OnLayoutPropertyChanged));

        public static readonly DependencyProperty ReferenceDateProperty =
            DependencyProperty.Register("ReferenceDate", typeof(DateTime?), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(DateTime.Today, OnLayoutPropertyChanged, CoerceDate));

        public static readonly DependencyProperty ActiveDateProperty =
            DependencyProperty.Register("ActiveDate", typeof(DateTime?), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(null, OnLayoutPropertyChanged));

        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

        public static readonly DependencyProperty MinCalendarModeProperty =
            DependencyProperty.Register("MinCalendarMode", typeof(CalendarMode), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(CalendarMode.Days, OnMinCalendarModeChanged));

        public static readonly DependencyProperty CurrentCalendarModeProperty =
            DependencyProperty.Register("CurrentCalendarMode", typeof(CalendarMode), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(CalendarMode.Days, OnLayoutPropertyChanged, CoerceCurrentCalendarMode));

        public static readonly DependencyProperty SelectionTypeProperty =
            DependencyProperty.Register("SelectionType", typeof(CalendarSelectionType), typeof(XamMonthCalendar), new FrameworkPropertyMetadata(CalendarSelectionType.Single));

        private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        private readonly UniformGrid _items = new UniformGrid();
        private bool _inSelectionUpdate;
        private int _yearAdjustment;

        public XamMonthCalendar()
        {
            SelectedDates = new SelectedDateCollection();
            SelectedDates.CollectionChanged += SelectedDates_CollectionChanged;

            var previous = new Button { Content = "◄", Command = MonthCalendarCommands.ScrollPreviousGroup, Focusable = false };
            var next = new Button { Content = "►", Command = MonthCalendarCommands.ScrollNextGroup, Focusable = false };
            var zoomOut = new Button { Content = _title, Command = MonthCalendarCommands.ZoomOutCalendarMode, Focusable = false, Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            var header = new DockPanel();
            DockPanel.SetDock(previous, Dock.Left);
            DockPanel.SetDock(next, Dock.Right);
            header.Children.Add(previous);
            header.Children.Add(next);
            header.Children.Add(zoomOut);
            var root = new DockPanel { Background = Brushes.White };
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(_items);
            AddVisualChild(root);
            _root = root;

            foreach (var command in MonthCalendarCommands.All)
                CommandBindings.Add(new CommandBinding(command, (s, e) => ExecuteCommand((RoutedCommand)e.Command, e.Parameter), (s, e) => e.CanExecute = true));

            Focusable = true;
            BuildItems();
        }

        private readonly DockPanel _root;

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _root;

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public event EventHandler<SelectedDatesChangedEventArgs> SelectedDatesChanged;

        public event EventHandler<ExecutedCommandEventArgs> ExecutedCommand;

        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        /// <summary>The date whose page is shown; null shows today's page.</summary>
        public DateTime? ReferenceDate
        {
            get { return (DateTime?)GetValue(ReferenceDateProperty); }
            set { SetValue(ReferenceDateProperty, value); }
        }

        public DateTime? ActiveDate
        {
            get { return (DateTime?)GetValue(ActiveDateProperty); }
            set { SetValue(ActiveDateProperty, value); }
        }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public SelectedDateCollection SelectedDates { get; private set; }

        public CalendarMode MinCalendarMode
        {
            get { return (CalendarMode)GetValue(MinCalendarModeProperty); }
            set { SetValue(MinCalendarModeProperty, value); }
        }

        public CalendarMode CurrentCalendarMode
        {
            get { return (CalendarMode)GetValue(CurrentCalendarModeProperty); }
            set { SetValue(CurrentCalendarModeProperty, value); }
        }

        public CalendarSelectionType SelectionType
        {
            get { return (CalendarSelectionType)GetValue(SelectionTypeProperty); }
            set { SetValue(SelectionTypeProperty, value); }
        }

        /// <summary>
        /// Shifts the ten-year pages of the Years level by this many years, e.g. so that a page ends
        /// with the current year.
        /// </summary>
        public void SetYearAdjustment(int yearAdjustment)
        {
            _yearAdjustment = yearAdjustment;
            BuildItems();
        }

        /// <summary>The dates of the page shown now.</summary>
        public CalendarItemGroup GetFirstCalendarGroup()
        {
            var (first, last) = GetGroupRange(ShownDate, CurrentCalendarMode);
            return new CalendarItemGroup(first, last);
        }

        private DateTime ShownDate => ReferenceDate ?? DateTime.Today;

        /// <summary>First and last date of the page holding date at the given level.</summary>
        internal (DateTime first, DateTime last) GetGroupRange(DateTime date, CalendarMode mode)
        {
            switch (mode)
            {
                case CalendarMode.Days:
                    var firstOfMonth = new DateTime(date.Year, date.Month, 1);
                    return (firstOfMonth, firstOfMonth.AddMonths(1).AddDays(-1));
                case CalendarMode.Months:
                    return (new DateTime(date.Year, 1, 1), new DateTime(date.Year, 12, 31));
                case CalendarMode.Years:
                    int startYear = date.Year - Mod(date.Year + _yearAdjustment, 10);
                    return (SafeDate(startYear, 1, 1), SafeDate(startYear + 9, 12, 31));
                case CalendarMode.Decades:
                    int startDecade = date.Year - Mod(date.Year, 100);
                    return (SafeDate(startDecade, 1, 1), SafeDate(startDecade + 99, 12, 31));
                default:
                    int startCentury = date.Year - Mod(date.Year, 1000);
                    return (SafeDate(startCentury, 1, 1), SafeDate(startCentury + 999, 12, 31));
            }
        }

        private static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;

        private static DateTime SafeDate(int year, int month, int day)
        {
            if (year < 1)
                return DateTime.MinValue.Date;
            if (year > 9999)
                return DateTime.MaxValue.Date;
            return new DateTime(year, month, day);
        }

        /// <summary>Runs a calendar command and reports it through ExecutedCommand.</summary>
        public bool ExecuteCommand(RoutedCommand command, object parameter = null)
        {
            var mode = CurrentCalendarMode;
            if (command == MonthCalendarCommands.ScrollNextGroup || command == MonthCalendarCommands.NextGroup || command == MonthCalendarCommands.ScrollNextGroups)
                ReferenceDate = Step(ShownDate, mode, 1);
            else if (command == MonthCalendarCommands.ScrollPreviousGroup || command == MonthCalendarCommands.PreviousGroup || command == MonthCalendarCommands.ScrollPreviousGroups)
                ReferenceDate = Step(ShownDate, mode, -1);
            else if (command == MonthCalendarCommands.NextItem)
                MoveActive(mode == CalendarMode.Days ? 1 : 0, mode == CalendarMode.Days ? 0 : 1);
            else if (command == MonthCalendarCommands.PreviousItem)
                MoveActive(mode == CalendarMode.Days ? -1 : 0, mode == CalendarMode.Days ? 0 : -1);
            else if (command == MonthCalendarCommands.NextItemRow)
                MoveActive(mode == CalendarMode.Days ? 7 : 0, mode == CalendarMode.Days ? 0 : 4);
            else if (command == MonthCalendarCommands.PreviousItemRow)
                MoveActive(mode == CalendarMode.Days ? -7 : 0, mode == CalendarMode.Days ? 0 : -4);
            else if (command == MonthCalendarCommands.ZoomInCalendarMode)
            {
                if (mode <= MinCalendarMode)
                    return false;
                if (parameter is DateTime target)
                    ReferenceDate = target;
                CurrentCalendarMode = mode - 1;
            }
            else if (command == MonthCalendarCommands.ZoomOutCalendarMode)
            {
                if (mode == CalendarMode.Centuries)
                    return false;
                CurrentCalendarMode = mode + 1;
            }
            else if (command == MonthCalendarCommands.SelectCalendarWeek)
            {
                if (parameter is DateTime weekStart)
                {
                    SelectedDates.Clear();
                    SelectedDates.AddRange(weekStart, weekStart.AddDays(6));
                }
            }
            else if (command == MonthCalendarCommands.Today)
            {
                ReferenceDate = DateTime.Today;
                ActiveDate = DateTime.Today;
            }
            ExecutedCommand?.Invoke(this, new ExecutedCommandEventArgs(command, parameter));
            return true;
        }

        private void MoveActive(int days, int items)
        {
            var active = ActiveDate ?? ShownDate;
            var moved = days != 0 ? active.AddDays(days) : Step(active, CurrentCalendarMode - 1 < 0 ? CalendarMode.Days : CurrentCalendarMode - 1, items);
            if (moved < MinDate || moved > MaxDate)
                return;
            ActiveDate = moved;
            ReferenceDate = moved;
        }

        /// <summary>Moves date by count pages of the given level.</summary>
        private static DateTime Step(DateTime date, CalendarMode mode, int count)
        {
            try
            {
                switch (mode)
                {
                    case CalendarMode.Days: return date.AddMonths(count);
                    case CalendarMode.Months: return date.AddYears(count);
                    case CalendarMode.Years: return date.AddYears(10 * count);
                    case CalendarMode.Decades: return date.AddYears(100 * count);
                    default: return date.AddYears(1000 * count);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return date;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            RoutedCommand command = null;
            switch (e.Key)
            {
                case Key.Right: command = MonthCalendarCommands.NextItem; break;
                case Key.Left: command = MonthCalendarCommands.PreviousItem; break;
                case Key.Down: command = MonthCalendarCommands.NextItemRow; break;
                case Key.Up: command = MonthCalendarCommands.PreviousItemRow; break;
                case Key.PageDown: command = MonthCalendarCommands.NextGroup; break;
                case Key.PageUp: command = MonthCalendarCommands.PreviousGroup; break;
                case Key.Space:
                case Key.Enter:
                    if (CurrentCalendarMode > MinCalendarMode)
                        command = MonthCalendarCommands.ZoomInCalendarMode;
                    else if (ActiveDate.HasValue)
                    {
                        SelectedDate = ActiveDate;
                        e.Handled = true;
                    }
                    break;
            }
            if (command != null)
                e.Handled = ExecuteCommand(command, ActiveDate);
        }

        /// <summary>A click on a cell zooms in on it, or selects it on the lowest level.</summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.Handled)
                return;
            var item = FindItem(e.OriginalSource as DependencyObject);
            if (item == null || !item.IsEnabled)
                return;
            if (CurrentCalendarMode > MinCalendarMode)
            {
                ExecuteCommand(MonthCalendarCommands.ZoomInCalendarMode, item.StartDate);
            }
            else if (SelectionType != CalendarSelectionType.None)
            {
                ActiveDate = item.StartDate;
                _inSelectionUpdate = true;
                SelectedDates.Clear();
                SelectedDates.AddRange(item.StartDate, item.EndDate);
                _inSelectionUpdate = false;
                SelectedDate = item.StartDate;
                BuildItems();
            }
            e.Handled = true;
        }

        private static CalendarItem FindItem(DependencyObject source)
        {
            while (source != null && !(source is CalendarItem))
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return source as CalendarItem;
        }

        private static object CoerceDate(DependencyObject d, object value)
        {
            var calendar = (XamMonthCalendar)d;
            if (value == null)
                return null;
            var date = ((DateTime)value).Date;
            if (date < calendar.MinDate) return calendar.MinDate.Date;
            if (date > calendar.MaxDate) return calendar.MaxDate.Date;
            return date;
        }

        private static object CoerceCurrentCalendarMode(DependencyObject d, object value)
        {
            var calendar = (XamMonthCalendar)d;
            var mode = (CalendarMode)value;
            return mode < calendar.MinCalendarMode ? calendar.MinCalendarMode : mode;
        }

        private static void OnMinCalendarModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(CurrentCalendarModeProperty);
            ((XamMonthCalendar)d).BuildItems();
        }

        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == MinDateProperty || e.Property == MaxDateProperty)
                d.CoerceValue(ReferenceDateProperty);
            ((XamMonthCalendar)d).BuildItems();
        }

        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = (XamMonthCalendar)d;
            if (calendar._inSelectionUpdate)
                return;
            calendar._inSelectionUpdate = true;
            var newDate = (DateTime?)e.NewValue;
            calendar.SelectedDates.Clear();
            if (newDate.HasValue)
            {
                calendar.SelectedDates.Add(newDate.Value.Date);
                calendar.ReferenceDate = newDate.Value.Date;
            }
            calendar._inSelectionUpdate = false;
            calendar.BuildItems();
        }

        private void SelectedDates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var removed = e.OldItems?.Cast<DateTime>().ToList() ?? new List<DateTime>();
            var added = e.NewItems?.Cast<DateTime>().ToList() ?? new List<DateTime>();
            if (!_inSelectionUpdate)
            {
                _inSelectionUpdate = true;
                SelectedDate = SelectedDates.Count > 0 ? SelectedDates.Min() : (DateTime?)null;
                _inSelectionUpdate = false;
                BuildItems();
            }
            SelectedDatesChanged?.Invoke(this, new SelectedDatesChangedEventArgs(removed, added));
        }

        /// <summary>Builds the cells of the page around ReferenceDate at the current level.</summary>
        private void BuildItems()
        {
            if (SelectedDates == null)
                return;
            _items.Children.Clear();
            var mode = CurrentCalendarMode;
            var (first, last) = GetGroupRange(ShownDate, mode);
            var culture = CultureInfo.CurrentCulture;
            switch (mode)
            {
                case CalendarMode.Days:
                    _title.Text = first.ToString("MMMM yyyy", culture);
                    _items.Columns = 7;
                    _items.Rows = 7;
                    var firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
                    for (int i = 0; i < 7; i++)
                        _items.Children.Add(new TextBlock { Text = culture.DateTimeFormat.GetShortestDayName((DayOfWeek)(((int)firstDayOfWeek + i) % 7)), HorizontalAlignment = HorizontalAlignment.Center });
                    int offset = ((int)first.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
                    var start = first.AddDays(-offset);
                    for (int i = 0; i < 42; i++)
                    {
                        var day = start.AddDays(i);
                        _items.Children.Add(new CalendarDay(day, SelectedDates.Contains(day), day >= MinDate.Date && day <= MaxDate.Date, day < first || day > last));
                    }
                    break;
                case CalendarMode.Months:
                    _title.Text = first.Year.ToString(culture);
                    _items.Columns = 4;
                    _items.Rows = 3;
                    for (int m = 0; m < 12; m++)
                    {
                        var monthStart = first.AddMonths(m);
                        AddRangeItem(monthStart, monthStart.AddMonths(1).AddDays(-1), culture.DateTimeFormat.GetAbbreviatedMonthName(m + 1), false);
                    }
                    break;
                default:
                    int span = mode == CalendarMode.Years ? 1 : mode == CalendarMode.Decades ? 10 : 100;
                    _title.Text = first.Year + " - " + last.Year;
                    _items.Columns = 4;
                    _items.Rows = 3;
                    for (int i = -1; i < 11; i++)
                    {
                        int year = first.Year + i * span;
                        if (year < 1 || year + span - 1 > 9999)
                            continue;
                        var itemStart = new DateTime(year, 1, 1);
                        var itemEnd = new DateTime(year + span - 1, 12, 31);
                        AddRangeItem(itemStart, itemEnd, span == 1 ? year.ToString(culture) : year + "-" + (year + span - 1), i < 0 || i > 9);
                    }
                    break;
            }
        }

        private void AddRangeItem(DateTime start, DateTime end, string text, bool isOutside)
        {
            bool selected = SelectedDates.Any(d => d >= start && d <= end);
            bool enabled = end >= MinDate.Date && start <= MaxDate.Date;
            _items.Children.Add(new CalendarItem(start, end, text, selected, enabled, isOutside));
        }
    }
}
