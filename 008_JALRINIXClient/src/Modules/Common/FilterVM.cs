/*
 * Holds a date filter as a bindable view model backed by one FilterPoco. It has five
 * FilterPresetVM wrappers (Tage, Wochen, Monate, Quartale, Jahre), three toggles and an explicit
 * from/to date pair. GetSelectedPreset picks the first checked preset in that fixed order.
 * GetDateRange uses the same order to turn that preset's Period and InklusivAktuellem into
 * VonDatum and BisDatum relative to today, writing them through the setters so bindings update.
 * Weeks start on Monday via StartOfWeek, and quarters come from GetQuarter.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
	public class FilterVM: BackedViewModel<FilterPoco>
	{
		private FilterPresetVM _Tage;
		private FilterPresetVM _Wochen;
		private FilterPresetVM _Monate;
		private FilterPresetVM _Quartale;
		private FilterPresetVM _Jahre;
		public FilterVM() : this(new FilterPoco()) { }
		/// <summary>
		/// A preset wrapper is created only when the Poco carries that preset. Missing ones stay
		/// null.
		/// </summary>
		public FilterVM(FilterPoco poco) : base(poco) {
			_Tage = Poco.Tage != null ? new FilterPresetVM(Poco.Tage) : null;
			_Wochen = Poco.Wochen != null ? new FilterPresetVM(Poco.Wochen) : null;
			_Monate = Poco.Monate != null ? new FilterPresetVM(Poco.Monate) : null;
			_Quartale = Poco.Quartale != null ? new FilterPresetVM(Poco.Quartale) : null;
			_Jahre = Poco.Jahre != null ? new FilterPresetVM(Poco.Jahre) : null;
			UpdateCalcedFields();
		}

		public bool DateFilterDisabledIsChecked {
			get { return Poco.DateFilterDisabledIsChecked;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.DateFilterDisabledIsChecked, value)) {
					Poco.DateFilterDisabledIsChecked = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(DateFilterDisabledIsChecked));
					RaisePropertyChanged("DateFilterDisabledIsChecked_EnumText");
				}
			}
		}
		public string DateFilterDisabledIsChecked_EnumText { get {
				if (!DateFilterDisabledIsChecked) { return "Nein"; }
				return "Ja";
			}
		}


		public bool CustomFilter1IsChecked {
			get { return Poco.CustomFilter1IsChecked;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.CustomFilter1IsChecked, value)) {
					Poco.CustomFilter1IsChecked = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(CustomFilter1IsChecked));
					RaisePropertyChanged("CustomFilter1IsChecked_EnumText");
				}
			}
		}
		public string CustomFilter1IsChecked_EnumText { get {
				if (!CustomFilter1IsChecked) { return "Nein"; }
				return "Ja";
			}
		}


		public bool CustomFilter2IsChecked {
			get { return Poco.CustomFilter2IsChecked;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.CustomFilter2IsChecked, value)) {
					Poco.CustomFilter2IsChecked = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(CustomFilter2IsChecked));
					RaisePropertyChanged("CustomFilter2IsChecked_EnumText");
				}
			}
		}
		public string CustomFilter2IsChecked_EnumText { get {
				if (!CustomFilter2IsChecked) { return "Nein"; }
				return "Ja";
			}
		}


		public DateTime? VonDatum {
			get { return Poco.VonDatum;	}
			set { 
				if (!EqualityComparer<DateTime?>.Default.Equals(Poco.VonDatum, value)) {
					Poco.VonDatum = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(VonDatum));
				}
			}
		}

		public DateTime? BisDatum {
			get { return Poco.BisDatum;	}
			set { 
				if (!EqualityComparer<DateTime?>.Default.Equals(Poco.BisDatum, value)) {
					Poco.BisDatum = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(BisDatum));
				}
			}
		}

		public FilterPresetVM Tage {
			get { return _Tage;	}
			// The callback copies the wrapper's Poco into the parent. Wochen through Jahre follow
			// the same pattern.
			private set { SetProperty(ref _Tage, value, () => { 
					Poco.Tage = _Tage?.Poco;
					UpdateCalcedFields();
				}, nameof(Tage));
			}
		}

		public FilterPresetVM Wochen {
			get { return _Wochen;	}
			private set { SetProperty(ref _Wochen, value, () => { 
					Poco.Wochen = _Wochen?.Poco;
					UpdateCalcedFields();
				}, nameof(Wochen));
			}
		}

		public FilterPresetVM Monate {
			get { return _Monate;	}
			private set { SetProperty(ref _Monate, value, () => { 
					Poco.Monate = _Monate?.Poco;
					UpdateCalcedFields();
				}, nameof(Monate));
			}
		}

		public FilterPresetVM Quartale {
			get { return _Quartale;	}
			private set { SetProperty(ref _Quartale, value, () => { 
					Poco.Quartale = _Quartale?.Poco;
					UpdateCalcedFields();
				}, nameof(Quartale));
			}
		}

		public FilterPresetVM Jahre {
			get { return _Jahre;	}
			private set { SetProperty(ref _Jahre, value, () => { 
					Poco.Jahre = _Jahre?.Poco;
					UpdateCalcedFields();
				}, nameof(Jahre));
			}
		}

		/// <summary>
		/// Based on DateTime.Today, so results are midnight-aligned local dates, and a call after
		/// midnight gives a different range.
		/// </summary>
		public (DateTime? Von, DateTime? Bis) GetDateRange() {
			
			DateTime currentDate = DateTime.Today;

			// Uses the same precedence as the if-chain below, so the Period read here belongs to
			// the branch that runs.
			FilterPresetVM preset = GetSelectedPreset();
			int? period = preset.Period;
			// Wenn aktueller Datum mit einbezogen werden soll, dann beginnt die Berechnung am heutigen Datum
			int inklusivAktuellem = ((bool)(preset?.InklusivAktuellem)) ? 1 : 0;

			// Tage
			if (Tage.IsChecked) {

				// Example with Period 7: if today is included, the offsets run from -6 to 0, the
				// last seven days up to today. If excluded, they run from -7 to -1, the seven days
				// ending yesterday.
				double numberOfDaysFromDate = inklusivAktuellem - period.Value;
				double numberOfDaysToDate = (inklusivAktuellem - 1);

				VonDatum = currentDate.AddDays(numberOfDaysFromDate);
				BisDatum = currentDate.AddDays(numberOfDaysToDate);

			// Wochen
			} else if (Wochen.IsChecked) {

				// Kalenderwochen starten immer am Montag
				double numberOfDaysFromDate = inklusivAktuellem == 1 ? (period.Value - 1) * -7 : period.Value * -7;
				double numberOfDaysToDate = inklusivAktuellem == 1 ? 0 : -7;

				// Example with Period 2: if included, the range starts at last week's Monday and
				// ends at this week's Sunday. If excluded, it starts 14 days before this Monday
				// and ends at last Sunday, covering the two full weeks before this one.
				DateTime currentStartOfWeek = StartOfWeek(currentDate, DayOfWeek.Monday);
				DateTime currentEndOfWeek = currentStartOfWeek.AddDays(6);

				VonDatum = currentStartOfWeek.AddDays(numberOfDaysFromDate);
				BisDatum = currentEndOfWeek.AddDays(numberOfDaysToDate);
			
			// Monate
			} else if (Monate.IsChecked) {

				// Example in month 5 with Period 3: if included, the range covers months 3 to 5.
				// If excluded, it covers months 2 to 4.
				DateTime firstDayOfTheMonth = new DateTime(currentDate.Year, currentDate.Month, 1);
				DateTime lastDayOfTheMonth = firstDayOfTheMonth.AddMonths(1).AddDays(-1);

				int numberOfMonthsFromDate = inklusivAktuellem == 1 ? -(period.Value - 1) : -period.Value;
				int numberOfMonthsToDate = inklusivAktuellem == 1 ? 0 : -1;

				VonDatum = firstDayOfTheMonth.AddMonths(numberOfMonthsFromDate);
				BisDatum = lastDayOfTheMonth.AddMonths(numberOfMonthsToDate);

			// Quartal
			} else if (Quartale.IsChecked) {

				int currentQuarter = GetQuarter(currentDate);
				// Quarter q starts in month 3q-2, so quarter 2 starts in month 4. Offsets move in
				// steps of three months, so Period 2 excluded spans the two quarters before the
				// current one.
				DateTime firstDayOfTheQuarter = new DateTime(currentDate.Year, (currentQuarter * 3) - 2, 1);
				DateTime lastDayOfTheQuarter = firstDayOfTheQuarter.AddMonths(3).AddDays(-1);

				int numberOfMonthsFromDate = inklusivAktuellem == 1 ? -(period.Value - 1) * 3 : -period.Value * 3;
				int numberOfMonthsToDate = inklusivAktuellem == 1 ? 0 : -3;

				VonDatum = firstDayOfTheQuarter.AddMonths(numberOfMonthsFromDate);
				BisDatum = lastDayOfTheQuarter.AddMonths(numberOfMonthsToDate);

			// Jahr
			} else if (Jahre.IsChecked) {

				// Period 1 included gives the current calendar year. Excluded gives the previous
				// year.
				DateTime firstDayOfTheYear = new DateTime(currentDate.Year, 1, 1);
				DateTime lastDayOfTheYear = firstDayOfTheYear.AddYears(1).AddDays(-1);

				int numberOfYearsFromDate = inklusivAktuellem == 1 ? -(period.Value - 1) : -period.Value;
				int numberOfYearsToDate = inklusivAktuellem == 1 ? 0 : -1;

				VonDatum = firstDayOfTheYear.AddYears(numberOfYearsFromDate);
				BisDatum = lastDayOfTheYear.AddYears(numberOfYearsToDate);
			}

			// The returned values went through the setters, so the Poco is updated and
			// notifications have fired.
			return (VonDatum, BisDatum);
		}

		/// <summary>
		/// When several presets are checked, the earlier one wins, so Tage beats Monate. Returns
		/// null when none is checked.
		/// </summary>
		public FilterPresetVM GetSelectedPreset() {
			FilterPresetVM appliedFilter = null;

			if (Tage.IsChecked) {
				appliedFilter = Tage;
			} else if (Wochen.IsChecked) {
				appliedFilter = Wochen;
			} else if (Monate.IsChecked) {
				appliedFilter = Monate;
			} else if (Quartale.IsChecked) {
				appliedFilter = Quartale;
			} else if (Jahre.IsChecked) {
				appliedFilter = Jahre;
			}

			return appliedFilter;
		}

		private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek) {
			// Adding 7 before the modulo keeps the result non-negative. Sunday (0) minus Monday
			// (1) gives 6, so Sunday maps back six days and Wednesday maps back two. Date then
			// drops any time part.
			int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;

			return dt.AddDays(-1 * diff).Date;
		}

		/// <summary>
		/// Months 1-3, 4-6 and 7-9 map to quarters 1-3. Any other month falls through to 4.
		/// </summary>
		public  int GetQuarter(DateTime date) {
			if (date.Month >= 1 && date.Month <= 3) {
				return 1;
			} 
			if (date.Month >= 4 && date.Month <= 6) {
				return 2;
			}
			if (date.Month >= 7 && date.Month <= 9) {
				return 3;
			}
		
			return 4;
		}

		public IEnumerable<FilterPresetVM> GetAllPresets() {
			// Builds a new list on each call, in the same order used for selection. An entry is
			// null where the Poco had no preset.
			return new List<FilterPresetVM>() { Tage, Wochen, Monate, Quartale, Jahre };
		}

	}

}
