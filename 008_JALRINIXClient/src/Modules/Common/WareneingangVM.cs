/*
 * Wraps a WareneingangPoco for binding, together with its nested RekoLieferant node and its
 * positions. Scalar properties read from the Poco and write through to it on a real change,
 * followed by UpdateCalcedFields and a notification. Positions are exposed as an
 * ObservableCollection of WareneingangPositionVM built from Poco.Positionen. A CollectionChanged
 * handler rebuilds Poco.Positionen from that collection, so adding, removing or reordering view
 * models in the collection is what changes the Poco's list. RekoLieferant is kept in step through
 * the callback of its private setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace JALRINIX.Client.Modules.Common
{
    public class WareneingangVM : BackedViewModel<WareneingangPoco>
    {
        /// <summary>
        /// This is the wrapper of Poco.RekoLieferant, or null when the Poco has none.
        /// </summary>
        private ArchiveNodeVM _RekoLieferant;
        /// <summary>
        /// This is the collection handed out by Positionen. Poco.Positionen is rebuilt from it,
        /// never the other way round.
        /// </summary>
        private ObservableCollection<WareneingangPositionVM> _Positionen;

        public WareneingangVM()
            : this(new WareneingangPoco())
        {
        }

        public WareneingangVM(WareneingangPoco poco)
            : base(poco)
        {
            // Assigned to the field directly, so Poco.RekoLieferant is left as passed in.
            _RekoLieferant = Poco.RekoLieferant != null ? new ArchiveNodeVM(Poco.RekoLieferant) : null;
            // Goes through the private setter rather than the field, so the collection handler is
            // attached and Poco.Positionen is filled from the new wrappers straight away. When
            // Poco.Positionen is null, the property is set to null and no wrappers are made.
            Positionen = Poco.Positionen != null ? new ObservableCollection<WareneingangPositionVM>(Poco.Positionen.Select(x => new WareneingangPositionVM(x))) : null;
            UpdateCalcedFields();
        }

        public int Id
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
            get
            {
                return Poco.Id;
            }
        }
        public decimal Menge
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(Poco.Menge, value))
                {
                    Poco.Menge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Menge");
                }
            }
            get
            {
                return Poco.Menge;
            }
        }
        public decimal Wert
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(Poco.Wert, value))
                {
                    Poco.Wert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Wert");
                }
            }
            get
            {
                return Poco.Wert;
            }
        }
        public string Vorgangsnummer
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Vorgangsnummer, value))
                {
                    Poco.Vorgangsnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Vorgangsnummer");
                }
            }
            get
            {
                return Poco.Vorgangsnummer;
            }
        }
        /// <summary>
        /// DateTime equality compares ticks only. Assigning a value with the same ticks but a
        /// different Kind counts as no change and leaves the stored Kind as it was.
        /// </summary>
        public DateTime DatumErstellt
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<DateTime>.Default.Equals(Poco.DatumErstellt, value))
                {
                    Poco.DatumErstellt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("DatumErstellt");
                }
            }
            get
            {
                return Poco.DatumErstellt;
            }
        }
        public string LieferantenName
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.LieferantenName, value))
                {
                    Poco.LieferantenName = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("LieferantenName");
                }
            }
            get
            {
                return Poco.LieferantenName;
            }
        }
        public string IDF
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.IDF, value))
                {
                    Poco.IDF = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IDF");
                }
            }
            get
            {
                return Poco.IDF;
            }
        }
        public string GHKennung
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.GHKennung, value))
                {
                    Poco.GHKennung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("GHKennung");
                }
            }
            get
            {
                return Poco.GHKennung;
            }
        }
        public ArchiveNodeVM RekoLieferant
        {
            private set
            {
                // The callback points Poco.RekoLieferant at the new node's Poco, or at null, and
                // then calls UpdateCalcedFields.
                SetProperty(ref _RekoLieferant, value,
                    () =>
                    {
                        Poco.RekoLieferant = _RekoLieferant?.Poco;
                        UpdateCalcedFields();
                    });
            }
            get
            {
                return _RekoLieferant;
            }
        }
        public bool IstDirektbestellung
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<bool>.Default.Equals(Poco.IstDirektbestellung, value))
                {
                    Poco.IstDirektbestellung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IstDirektbestellung");
                    RaisePropertyChanged("IstDirektbestellung_EnumText");
                }
            }
            get
            {
                return Poco.IstDirektbestellung;
            }
        }
        /// <summary>
        /// Yields "Nein" for false and "Ja" for true. It is raised together with
        /// IstDirektbestellung.
        /// </summary>
        public string IstDirektbestellung_EnumText { get { return (IstDirektbestellung == false ? "Nein" : "Ja"); } }

        public ObservableCollection<WareneingangPositionVM> Positionen
        {
            private set
            {
                // Captured before SetProperty replaces the field, because afterwards only the new
                // collection is reachable through _Positionen.
                var oldObservable = _Positionen;
                SetProperty(ref _Positionen, value,
                    () =>
                    {
                        // Rebuilds Poco.Positionen in full on any change. For example, with three
                        // positions and one added, the list is cleared and refilled with all four
                        // Pocos in collection order. The refill reads from the wrappers in
                        // _Positionen, not from Poco.Positionen, so clearing first loses nothing.
                        // Sender and args are ignored, which allows the direct call with nulls
                        // below.
                        NotifyCollectionChangedEventHandler positionChanged = (sender, args) =>
                        {
                            Poco.Positionen.Clear();
                            Poco.Positionen.AddRange(_Positionen.Select(x => x.Poco));

                            UpdateCalcedFields();
    };
                        if (oldObservable != null)
                            oldObservable.CollectionChanged -= positionChanged;
                        // Attaching to the new collection is what lets later Add, Remove, Move or
                        // Replace calls on it reach the Poco.
                        _Positionen.CollectionChanged += positionChanged;
                        // Runs once right away, so Poco.Positionen matches the new collection
                        // before that collection ever changes.
                        positionChanged.Invoke(null, null);
                    });
            }
            get
            {
                return _Positionen;
            }
        }

        public string Auftragsnummer
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Auftragsnummer, value))
                {
                    Poco.Auftragsnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Auftragsnummer");
                }
            }
            get
            {
                return Poco.Auftragsnummer;
            }
        }
    }
}
