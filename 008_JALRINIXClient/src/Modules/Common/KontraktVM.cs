/*
 * Presents a contract poco as a bindable view model. Most properties read and write straight
 * through to the wrapped KontraktPoco, and each effective change calls UpdateCalcedFields and then
 * raises a change notification. The three-argument constructor builds child view models for mixing
 * groups and contract positions. It passes itself as their parent and gives each position a
 * hotline key looked up by PZN in the supplied dictionary. The child lists are kept as immutable
 * lists in fields, and paired methods replace them either together with the poco's lists or in the
 * view model only.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Wraps one KontraktPoco. Scalar values live only in the poco, while the session and both
    /// child lists are also held here as view models.
    /// </summary>
    public class KontraktVM : BackedViewModel<KontraktPoco>
    {
        /// <summary>
        /// The session view model this contract belongs to. Its Poco is what the private setter
        /// mirrors into Poco.ZuAktionenSession.
        /// </summary>
        private AktionenSessionVM _ZuAktionenSession;
        /// <summary>
        /// Immutable, so a change must hand over a whole new list through one of the two
        /// Mischgruppen setter methods below.
        /// </summary>
        private ImmutableList<MischgruppeVM> _Mischgruppen;
        /// <summary>
        /// Position view models in the same order as Poco.KontraktPositionen at construction time.
        /// </summary>
        private ImmutableList<KontraktPositionVM> _KontraktPositionen;

        /// <summary>
        /// Benötigt für das WPF-Designer ohne Daten.
        /// </summary>
        public KontraktVM() : this(new KontraktPoco())
        {
        }

        /// <summary>
        /// Benötigt für direktes Laden aus Poco ohne weitere Kindobjekte.
        /// </summary>
        public KontraktVM(KontraktPoco poco) : base(poco)
        {
            throw new InvalidOperationException("Dieser Konstruktor führt zu StackOverflow wenn das Datenmodell komplett ist.");
        }

        /// <summary>
        /// Overload mit fertigen ViewModels für Sessions, Mischgruppen und KontraktPositionen
        /// </summary>
        public KontraktVM(KontraktPoco poco, AktionenSessionVM session, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco alternativePoco, List<AktionenAlternativeInSessionPoco> allAlternativenPocos)> alternativenDict) : base(poco)
        {
            // Assigned to the field directly rather than through the private setter, so
            // Poco.ZuAktionenSession keeps whatever value the poco was loaded with.
            _ZuAktionenSession = session;
            // Each mixing group poco gets its own view model, with this contract passed in as its
            // owner.
            _Mischgruppen = Poco.Mischgruppen.Select(x => new MischgruppeVM(x, this)).ToImmutableList();
            // Builds one position view model per poco position, keeping the poco order.
            _KontraktPositionen = Poco.KontraktPositionen.Select(x =>
            {
                // Stays null when the dictionary has no entry for the position's PZN.
                int? abrufKennungHotline = null;
                // For example, if the dictionary holds an entry under the position's PZN whose
                // alternativePoco has Gruppe 3, the position is created with 3. Otherwise it is
                // created with null.
                if (alternativenDict.TryGetValue(x.PZN, out var entry))
                    abrufKennungHotline = entry.alternativePoco.Gruppe;
                return new KontraktPositionVM(x, this, abrufKennungHotline);
            }).ToImmutableList();
            // Runs once both child lists are assigned, so the calculation sees the complete
            // contract.
            UpdateCalcedFields();
        }
        #region für alle
        /// <summary>
        /// Automatisch vergebene interne Id
        /// </summary>
        public int Id
        {
            get => Poco.Id;
            // This guarded pattern is repeated by every writable scalar property in this class.
            // Equals compares old and new values, so assigning an equal value writes nothing and
            // raises no notification. On a real change, the poco is updated first, then
            // UpdateCalcedFields runs, and only then is the notification raised, so listeners read
            // the new state.
            set
            {
                if (!Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public AktionenSessionVM ZuAktionenSession
        {
            get => _ZuAktionenSession;
            // The callback passed to SetProperty copies the session's poco into the contract poco,
            // or null when the new session is null, and then recalculates.
            private set => SetProperty(ref _ZuAktionenSession, value, () =>
                  {
                      Poco.ZuAktionenSession = _ZuAktionenSession?.Poco;
                      UpdateCalcedFields();
                  });
        }

        public string SAPId
        {
            get => Poco.SAPId;
            set
            {
                // The static object.Equals also handles null, so changing between null and an
                // empty string counts as a change.
                if (!Equals(Poco.SAPId, value))
                {
                    Poco.SAPId = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(SAPId));
                }
            }
        }

        public string Bezeichnung
        {
            get => Poco.Bezeichnung;
            set
            {
                if (!Equals(Poco.Bezeichnung, value))
                {
                    Poco.Bezeichnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Bezeichnung));
                }
            }
        }

        public DateTime GueltigVon
        {
            get => Poco.GueltigVon;
            set
            {
                if (!Equals(Poco.GueltigVon, value))
                {
                    Poco.GueltigVon = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(GueltigVon));
                }
            }
        }

        public DateTime? GueltigBis
        {
            get => Poco.GueltigBis;
            set
            {
                // For a nullable date, going from null to a value or back counts as a change,
                // while two equal dates do not.
                if (!Equals(Poco.GueltigBis, value))
                {
                    Poco.GueltigBis = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(GueltigBis));
                }
            }
        }

        public KontraktPeriodeEnum Periode
        {
            get => Poco.Periode;
            set
            {
                if (!Equals(Poco.Periode, value))
                {
                    Poco.Periode = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Periode));
                }
            }
        }

        public int AbruferMaximaldauer
        {
            get => Poco.AbruferMaximaldauer;
            set
            {
                if (!Equals(Poco.AbruferMaximaldauer, value))
                {
                    Poco.AbruferMaximaldauer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(AbruferMaximaldauer));
                }
            }
        }

        public DateTime? AbruferEinschreibungBis
        {
            get => Poco.AbruferEinschreibungBis;
            set
            {
                if (!Equals(Poco.AbruferEinschreibungBis, value))
                {
                    Poco.AbruferEinschreibungBis = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(AbruferEinschreibungBis));
                }
            }
        }

        public int AbruferWiederholungen
        {
            get => Poco.AbruferWiederholungen;
            set
            {
                if (!Equals(Poco.AbruferWiederholungen, value))
                {
                    Poco.AbruferWiederholungen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(AbruferWiederholungen));
                }
            }
        }

        public AbruferZielmengenBerechnungEnum? AbruferZielmengenBerechnung
        {
            get => Poco.AbruferZielmengenBerechnung;
            set
            {
                if (!Equals(Poco.AbruferZielmengenBerechnung, value))
                {
                    Poco.AbruferZielmengenBerechnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(AbruferZielmengenBerechnung));
                }
            }
        }

        public decimal Mindestwert
        {
            get => Poco.Mindestwert;
            set
            {
                // Decimal equality ignores scale, so setting 10.00 when 10.0 is stored writes
                // nothing and raises no notification.
                if (!Equals(Poco.Mindestwert, value))
                {
                    Poco.Mindestwert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Mindestwert));
                }
            }
        }

        public KontraktUeberweiserEnum Ueberweiser
        {
            get => Poco.Ueberweiser;
            set
            {
                if (!Equals(Poco.Ueberweiser, value))
                {
                    Poco.Ueberweiser = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Ueberweiser));
                }
            }
        }

        public KontraktAuszahlungEnum Auszahlung
        {
            get => Poco.Auszahlung;
            set
            {
                if (!Equals(Poco.Auszahlung, value))
                {
                    Poco.Auszahlung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Auszahlung));
                }
            }
        }

        public KontraktUeberschneidungEnum Ueberschneidung
        {
            get => Poco.Ueberschneidung;
            set
            {
                if (!Equals(Poco.Ueberschneidung, value))
                {
                    Poco.Ueberschneidung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Ueberschneidung));
                }
            }
        }

        public string Text
        {
            get => Poco.Text;
            set
            {
                if (!Equals(Poco.Text, value))
                {
                    Poco.Text = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Text));
                }
            }
        }

        public DateTime NaechsteEndabrechnung
        {
            get => Poco.NaechsteEndabrechnung;
            set
            {
                if (!Equals(Poco.NaechsteEndabrechnung, value))
                {
                    Poco.NaechsteEndabrechnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(NaechsteEndabrechnung));
                }
            }
        }

        public ImmutableList<MischgruppeVM> Mischgruppen => _Mischgruppen;
        /// <summary>
        /// Rebuilds Poco.Mischgruppen from the Poco of each given view model, so the poco list
        /// follows the view model list in the same order.
        /// </summary>
        public void MischgruppenSetUpdatePoco(ImmutableList<MischgruppeVM> value) => SetProperty(ref _Mischgruppen, value,
            () => { Poco.Mischgruppen = _Mischgruppen.Select(x => x.Poco).ToImmutableList(); UpdateCalcedFields(); });
        /// <summary>
        /// Replaces only the view model list and leaves Poco.Mischgruppen as it was, so the two
        /// lists can differ until the poco is set by other means.
        /// </summary>
        public void MischgruppenSetOnlyVm(ImmutableList<MischgruppeVM> value) =>
            SetProperty(ref _Mischgruppen, value, () => { UpdateCalcedFields(); });

        public ImmutableList<KontraktPositionVM> KontraktPositionen => _KontraktPositionen;
        /// <summary>
        /// Rebuilds Poco.KontraktPositionen from each position view model's Poco, keeping the list
        /// order.
        /// </summary>
        public void KontraktPositionenSetUpdatePoco(ImmutableList<KontraktPositionVM> value) => SetProperty(ref _KontraktPositionen, value,
            () => { Poco.KontraktPositionen = _KontraktPositionen.Select(x => x.Poco).ToImmutableList(); UpdateCalcedFields(); });
        /// <summary>
        /// Swaps only the view model list. Poco.KontraktPositionen is not changed here.
        /// </summary>
        public void KontraktPositionenSetOnlyVm(ImmutableList<KontraktPositionVM> value) =>
            SetProperty(ref _KontraktPositionen, value, () => { UpdateCalcedFields(); });
        #endregion
        #region Edit
        public decimal EinkaufWert
        {
            get => Poco.EinkaufWert;
            set
            {
                if (!Equals(Poco.EinkaufWert, value))
                {
                    Poco.EinkaufWert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EinkaufWert));
                }
            }
        }

        public decimal EinkaufRabatt
        {
            get => Poco.EinkaufRabatt;
            set
            {
                if (!Equals(Poco.EinkaufRabatt, value))
                {
                    Poco.EinkaufRabatt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EinkaufRabatt));
                }
            }
        }

        public decimal EinkaufWertUeberweiser
        {
            get => Poco.EinkaufWertUeberweiser;
            set
            {
                if (!Equals(Poco.EinkaufWertUeberweiser, value))
                {
                    Poco.EinkaufWertUeberweiser = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EinkaufWertUeberweiser));
                }
            }
        }

        public decimal EinkaufWertOhneUeberweiser
        {
            get => Poco.EinkaufWertOhneUeberweiser;
            set
            {
                if (!Equals(Poco.EinkaufWertOhneUeberweiser, value))
                {
                    Poco.EinkaufWertOhneUeberweiser = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EinkaufWertOhneUeberweiser));
                }
            }
        }

        /// <summary>
        /// A read-only pass-through with no setter, so this class raises no notification for it.
        /// </summary>
        public bool GueltigBisWiderruf => Poco.GueltigBisWiderruf;
        #endregion
        /// <summary>
        /// The "d" format uses the current culture's short date pattern. This is a computed getter,
        /// and nothing in this class raises a notification for it by name.
        /// </summary>
        public string EndabrechnungText => $"Die nächste Endabrechnung erfolgt am {NaechsteEndabrechnung:d}.";
    }
}
