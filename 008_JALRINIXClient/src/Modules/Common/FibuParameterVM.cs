/*
 * Wraps a FibuParameterPoco as a bindable view model. Every public property reads straight from
 * the wrapped Poco. On a real change, each setter writes the value back, calls UpdateCalcedFields
 * and raises a change notification, so the Poco holds the current edits. The nested Vertriebsweg
 * object is wrapped once, in the constructor, and its setter copies the child's Poco back into the
 * parent.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
	public class FibuParameterVM: BackedViewModel<FibuParameterPoco>
	{
		/// <summary>
		/// Cached wrapper around Poco.Vertriebsweg. It is null when the Poco had no Vertriebsweg at
		/// construction, or after it is set to null.
		/// </summary>
		private VertriebswegVM _Vertriebsweg;
		/// <summary>
		/// The parameterless form starts from a fresh FibuParameterPoco, so a new record can be
		/// edited before any data exists.
		/// </summary>
		public FibuParameterVM() : this(new FibuParameterPoco()) { }
		public FibuParameterVM(FibuParameterPoco poco) : base(poco) {
			// The child wrapper is built before UpdateCalcedFields runs, so that call already sees
			// it. A null child stays null instead of getting an empty wrapper.
			_Vertriebsweg = Poco.Vertriebsweg != null ? new VertriebswegVM(Poco.Vertriebsweg) : null;
			UpdateCalcedFields();
		}

		public int Id {
			get { return Poco.Id;	}
			set { 
				// Assigning the current value returns early, with no Poco write, no recalculation
				// and no notification. Every setter below follows this check, write, recalculate,
				// notify order.
				if (!EqualityComparer<int>.Default.Equals(Poco.Id, value)) {
					Poco.Id = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Id));
				}
			}
		}

		public VertriebswegVM Vertriebsweg {
			get { return _Vertriebsweg;	}
			// Only this class can swap the child. The callback given to SetProperty copies the new
			// wrapper's Poco, or null, into the parent Poco, keeping both object graphs aligned.
			private set { SetProperty(ref _Vertriebsweg, value, () => { 
					Poco.Vertriebsweg = _Vertriebsweg?.Poco;
					UpdateCalcedFields();
				}, nameof(Vertriebsweg));
			}
		}

		public bool ExportAktiv {
			get { return Poco.ExportAktiv;	}
			set { 
				if (!EqualityComparer<bool>.Default.Equals(Poco.ExportAktiv, value)) {
					Poco.ExportAktiv = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ExportAktiv));
					// The derived text has no setter, so its notification is raised here by string
					// name. Renaming either property means updating this literal too.
					RaisePropertyChanged("ExportAktiv_EnumText");
				}
			}
		}
		/// <summary>
		/// Computed on every read: false gives "Nein" and true gives "Ja".
		/// </summary>
		public string ExportAktiv_EnumText { get {
				if (!ExportAktiv) { return "Nein"; }
				return "Ja";
			}
		}


		public string Kreditor {
			get { return Poco.Kreditor;	}
			set { 
				// The default string comparer is ordinal and case-sensitive and treats two nulls
				// as equal, so changing only the letter case still counts as a change.
				if (!EqualityComparer<string>.Default.Equals(Poco.Kreditor, value)) {
					Poco.Kreditor = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Kreditor));
				}
			}
		}

		public string SammelkontoKreditor {
			get { return Poco.SammelkontoKreditor;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.SammelkontoKreditor, value)) {
					Poco.SammelkontoKreditor = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(SammelkontoKreditor));
				}
			}
		}

		/// <summary>
		/// The Skontoerloes and Aufwandskonto properties differ only in the Poco field they map to.
		/// Each keeps its account as a plain string with no validation here.
		/// </summary>
		public string Skontoerloes0 {
			get { return Poco.Skontoerloes0;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Skontoerloes0, value)) {
					Poco.Skontoerloes0 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Skontoerloes0));
				}
			}
		}

		public string Skontoerloes10 {
			get { return Poco.Skontoerloes10;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Skontoerloes10, value)) {
					Poco.Skontoerloes10 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Skontoerloes10));
				}
			}
		}

		public string Skontoerloes13 {
			get { return Poco.Skontoerloes13;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Skontoerloes13, value)) {
					Poco.Skontoerloes13 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Skontoerloes13));
				}
			}
		}

		public string Skontoerloes20 {
			get { return Poco.Skontoerloes20;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Skontoerloes20, value)) {
					Poco.Skontoerloes20 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Skontoerloes20));
				}
			}
		}

		public string Aufwandskonto0 {
			get { return Poco.Aufwandskonto0;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Aufwandskonto0, value)) {
					Poco.Aufwandskonto0 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Aufwandskonto0));
				}
			}
		}

		public string Aufwandskonto10 {
			get { return Poco.Aufwandskonto10;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Aufwandskonto10, value)) {
					Poco.Aufwandskonto10 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Aufwandskonto10));
				}
			}
		}

		public string Aufwandskonto13 {
			get { return Poco.Aufwandskonto13;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Aufwandskonto13, value)) {
					Poco.Aufwandskonto13 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Aufwandskonto13));
				}
			}
		}

		public string Aufwandskonto20 {
			get { return Poco.Aufwandskonto20;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Aufwandskonto20, value)) {
					Poco.Aufwandskonto20 = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Aufwandskonto20));
				}
			}
		}

		public string Vorsteuerkonto {
			get { return Poco.Vorsteuerkonto;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.Vorsteuerkonto, value)) {
					Poco.Vorsteuerkonto = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Vorsteuerkonto));
				}
			}
		}

		public string VorsteuerminderungSkontoerloes {
			get { return Poco.VorsteuerminderungSkontoerloes;	}
			set { 
				if (!EqualityComparer<string>.Default.Equals(Poco.VorsteuerminderungSkontoerloes, value)) {
					Poco.VorsteuerminderungSkontoerloes = value;

					UpdateCalcedFields();
					RaisePropertyChanged(nameof(VorsteuerminderungSkontoerloes));
				}
			}
		}

	}

}
