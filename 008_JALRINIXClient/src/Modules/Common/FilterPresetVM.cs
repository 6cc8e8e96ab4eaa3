/*
 * Bindable wrapper around a FilterPresetPoco for one date preset: whether it is selected or
 * focused, how many periods it spans and whether the current period counts. Each setter writes to
 * the Poco, recalculates and notifies only on a real change, and each boolean also exposes a
 * derived Ja/Nein text.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
	public class FilterPresetVM: BackedViewModel<FilterPresetPoco>
	{
		public FilterPresetVM() : this(new FilterPresetPoco()) { }
		public FilterPresetVM(FilterPresetPoco poco) : base(poco) { }

		public bool IsChecked {
			get { return Poco.IsChecked;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.IsChecked, value)) {
					Poco.IsChecked = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(IsChecked));
					// Raised by name because the derived text has no setter of its own.
					RaisePropertyChanged("IsChecked_EnumText");
				}
			}
		}
		public string IsChecked_EnumText { get {
				if (!IsChecked) { return "Nein"; }
				return "Ja";
			}
		}


		public bool IsFocused {
			get { return Poco.IsFocused;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.IsFocused, value)) {
					Poco.IsFocused = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(IsFocused));
					RaisePropertyChanged("IsFocused_EnumText");
				}
			}
		}
		public string IsFocused_EnumText { get {
				if (!IsFocused) { return "Nein"; }
				return "Ja";
			}
		}


		/// <summary>
		/// Number of periods the preset spans. FilterVM.GetDateRange reads its Value, so a selected
		/// preset needs it set.
		/// </summary>
		public int? Period {
			get { return Poco.Period;	}
			set { 
				if (!EqualityComparer<int?>.Default.Equals(Poco.Period, value)) {
					Poco.Period = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Period));
				}
			}
		}

		public bool InklusivAktuellem {
			get { return Poco.InklusivAktuellem;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.InklusivAktuellem, value)) {
					Poco.InklusivAktuellem = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(InklusivAktuellem));
					RaisePropertyChanged("InklusivAktuellem_EnumText");
				}
			}
		}
		public string InklusivAktuellem_EnumText { get {
				if (!InklusivAktuellem) { return "Nein"; }
				return "Ja";
			}
		}


	}

}
