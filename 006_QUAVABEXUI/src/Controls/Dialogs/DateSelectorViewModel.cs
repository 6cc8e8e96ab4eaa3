using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using Infragistics.Windows.Editors;
using Prism.Commands;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.ViewModels;

namespace QUAVABEX.UI.Controls.Dialogs
{
	public enum DateSelectorMode
	{
		Single,
		Range
	}

	/// <summary>
	/// Einheit einer Schnellauswahl bzw. einer Verschiebung des Bereichs.
	/// </summary>
	public enum DateSelectorQuickSelectionType
	{
		Day,
		Week,
		Month,
		Quarter,
		Year
	}

	public enum DateSelectorFocusRequestType
	{
		FromField,
		ToField
	}

	/// <summary>
	/// ViewModel der DateSelectorView: hält Modus, Grenzen und Auswahl. Jede Änderung der Auswahl wird der View über
	/// SetCalendarSelectionHandler gemeldet; Schnellauswahl und Verschiebung rechnet die View (sie kennt die Kalender).
	/// </summary>
	public class DateSelectorViewModel : WindowViewModel<DateSelectorNotification>
	{
		private DateSelectorMode _mode;
		private CalendarMode _minCalendarMode;
		private DateTime _minDate = DateTime.MinValue;
		private DateTime _maxDate = DateTime.MaxValue.Date;
		private DateTime? _selectedDateFrom;
		private DateTime? _selectedDateTo;
		private int _selectionMultiplier = 1;
		private Visibility _preLeftCalendarVisibility = Visibility.Collapsed;
		private Visibility _betweenCalendarVisibility = Visibility.Collapsed;
		private Visibility _postRightCalendarVisibility = Visibility.Collapsed;

		public event EventHandler<CalendarSelectionEventArgs> SetCalendarSelectionHandler;
		public event EventHandler<CalendarQuickSelectionEventArgs> SetCalendarQuickSelectionHandler;
		public event EventHandler<CalendarMoveSelectionEventArgs> CalendarMoveSelectionHandler;
		public event EventHandler SetCalendarsViewSelectionHandler;
		public event EventHandler<DateSelectorFocusRequestType> RequestFocusEventHandler;

		public DelegateCommand CloseOkCommand { get; private set; }

		/// <summary>
		/// Kalender, nach dem Monatslängen gerechnet werden.
		/// </summary>
		public Calendar Calendar => CultureInfo.CurrentCulture.Calendar;

		/// <summary>
		/// Die Notification mit dem Ergebnis; Confirmed ist gesetzt, wenn mit einer Auswahl geschlossen wurde.
		/// </summary>
		public DateSelectorNotification Result => NotificationTyped;

		public DateSelectorMode Mode
		{
			get { return _mode; }
			set { SetProperty(ref _mode, value); }
		}

		public CalendarMode MinCalendarMode
		{
			get { return _minCalendarMode; }
			set { SetProperty(ref _minCalendarMode, value); }
		}

		public DateTime MinDate
		{
			get { return _minDate; }
			set { SetProperty(ref _minDate, value); }
		}

		public DateTime MaxDate
		{
			get { return _maxDate; }
			set { SetProperty(ref _maxDate, value); }
		}

		public DateTime? SelectedDateFrom
		{
			get { return _selectedDateFrom; }
			set
			{
				if (SetProperty(ref _selectedDateFrom, value))
					SetCalendarSelectionHandler?.Invoke(this, new CalendarSelectionEventArgs(_selectedDateFrom, _selectedDateTo, false));
			}
		}

		public DateTime? SelectedDateTo
		{
			get { return _selectedDateTo; }
			set
			{
				if (SetProperty(ref _selectedDateTo, value))
					SetCalendarSelectionHandler?.Invoke(this, new CalendarSelectionEventArgs(_selectedDateFrom, _selectedDateTo, false));
			}
		}

		/// <summary>
		/// Anzahl der Einheiten einer Schnellauswahl (z. B. 3 Monate).
		/// </summary>
		public int SelectionMultiplier
		{
			get { return _selectionMultiplier; }
			set { SetProperty(ref _selectionMultiplier, value); }
		}

		public Visibility PreLeftCalendarVisibility
		{
			get { return _preLeftCalendarVisibility; }
			set { SetProperty(ref _preLeftCalendarVisibility, value); }
		}

		public Visibility BetweenCalendarVisibility
		{
			get { return _betweenCalendarVisibility; }
			set { SetProperty(ref _betweenCalendarVisibility, value); }
		}

		public Visibility PostRightCalendarVisibility
		{
			get { return _postRightCalendarVisibility; }
			set { SetProperty(ref _postRightCalendarVisibility, value); }
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			CloseOkCommand = new DelegateCommand(CloseOk);
		}

		/// <summary>
		/// Übernimmt Modus, Grenzen und Vorauswahl aus der Notification.
		/// </summary>
		protected override void OnLoadContent(bool initialLoad)
		{
			var notification = NotificationTyped;
			if (notification == null)
				return;
			Mode = notification.SelectorMode;
			MinCalendarMode = notification.MinCalendarMode;
			MinDate = notification.MinDate ?? DateTime.MinValue;
			MaxDate = notification.MaxDate ?? DateTime.MaxValue.Date;
			if (Mode == DateSelectorMode.Single)
			{
				SelectedDateFrom = notification.SelectionSingle;
				SelectedDateTo = notification.SelectionSingle;
			}
			else
			{
				SelectedDateFrom = notification.SelectionFrom;
				SelectedDateTo = notification.SelectionTo;
			}
			SetCalendarsViewSelectionHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Schnellauswahl: die View wählt den laufenden Tag, Woche, Monat, Quartal oder Jahr (mal SelectionMultiplier).
		/// </summary>
		public void QuickSelect(DateSelectorQuickSelectionType type)
		{
			SetCalendarQuickSelectionHandler?.Invoke(this, new CalendarQuickSelectionEventArgs(type, SelectionMultiplier));
		}

		/// <summary>
		/// Verschiebt den gewählten Bereich um quantity Einheiten.
		/// </summary>
		public void MoveSelection(DateSelectorQuickSelectionType type, int quantity)
		{
			CalendarMoveSelectionHandler?.Invoke(this, new CalendarMoveSelectionEventArgs(type, quantity));
		}

		public void RequestFocus(DateSelectorFocusRequestType type)
		{
			RequestFocusEventHandler?.Invoke(this, type);
		}

		/// <summary>
		/// Schließt mit einem einzelnen Datum als Ergebnis.
		/// </summary>
		public void CloseWithSingleSelection(DateTime date)
		{
			Result?.SetResult(date);
			TaskTools.FireAndLogException(CloseView(), Logger);
		}

		/// <summary>
		/// OK: Einzelmodus übernimmt das gewählte Datum; im Bereichsmodus braucht es beide Enden, sonst wird das
		/// fehlende Feld fokussiert.
		/// </summary>
		private void CloseOk()
		{
			if (Mode == DateSelectorMode.Single)
			{
				if (SelectedDateFrom.HasValue)
					CloseWithSingleSelection(SelectedDateFrom.Value);
				return;
			}
			if (!SelectedDateFrom.HasValue)
			{
				RequestFocus(DateSelectorFocusRequestType.FromField);
				return;
			}
			if (!SelectedDateTo.HasValue)
			{
				RequestFocus(DateSelectorFocusRequestType.ToField);
				return;
			}
			Result?.SetResult(SelectedDateFrom, SelectedDateTo);
			TaskTools.FireAndLogException(CloseView(), Logger);
		}
	}
}
