/*
 * Wraps a WareneingangPositionPoco for binding. Scalar properties read from the Poco and write
 * through to it, but only on a real change, after which UpdateCalcedFields runs and the property's
 * name is raised. Kopf is the only nested object. The constructor wraps it in a new WareneingangVM
 * held in _Kopf, and the private Kopf setter keeps Poco.Kopf pointing at the Poco of whichever
 * wrapper is assigned. Quantities, values and prices are decimals, so change detection compares
 * numeric value rather than scale.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    public class WareneingangPositionVM : BackedViewModel<WareneingangPositionPoco>
    {
        /// <summary>
        /// This is the wrapper of Poco.Kopf, or null when the Poco has none. It is the object the
        /// Kopf getter hands out.
        /// </summary>
        private WareneingangVM _Kopf;

        public WareneingangPositionVM()
            : this(new WareneingangPositionPoco())
        {
        }

        /// <summary>
        /// Each construction creates a new WareneingangVM for Poco.Kopf. That head wrapper builds
        /// new position wrappers for its own Positionen. As a result, the Kopf reached from a
        /// position is a different object from any WareneingangVM that lists this position, and
        /// reference comparisons between them are false.
        /// </summary>
        public WareneingangPositionVM(WareneingangPositionPoco poco)
            : base(poco)
        {
            // The field is assigned directly rather than through the property, so the setter's
            // callback does not run and Poco.Kopf stays as it came in.
            _Kopf = Poco.Kopf != null ? new WareneingangVM(Poco.Kopf) : null;
            // Runs once after the Kopf wrapper exists, since no setter in this body has triggered
            // it yet.
            UpdateCalcedFields();
        }

        public WareneingangVM Kopf
        {
            private set
            {
                // The callback passed to SetProperty points Poco.Kopf at the new wrapper's Poco,
                // or at null when null is assigned, and then calls UpdateCalcedFields. This keeps
                // the Poco and the wrapper in step.
                SetProperty(ref _Kopf, value,
                    () =>
                    {
                        Poco.Kopf = _Kopf?.Poco;
                        UpdateCalcedFields();
                    });
            }
            get
            {
                return _Kopf;
            }
        }

        /// <summary>
        /// Each scalar setter here checks for change with the default comparer. On a change, it
        /// writes the Poco first, then calls UpdateCalcedFields, then raises the name, so listeners
        /// see the new value.
        /// </summary>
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
        public int PosNr
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<int>.Default.Equals(Poco.PosNr, value))
                {
                    Poco.PosNr = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("PosNr");
                }
            }
            get
            {
                return Poco.PosNr;
            }
        }
        /// <summary>
        /// Decimal equality ignores scale. With Menge at 5.0, assigning 5.00 counts as no change,
        /// so the Poco keeps 5.0 and no notification is raised. The same holds for the other
        /// decimal properties.
        /// </summary>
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
        public decimal NaturalrabattMenge
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(Poco.NaturalrabattMenge, value))
                {
                    Poco.NaturalrabattMenge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("NaturalrabattMenge");
                }
            }
            get
            {
                return Poco.NaturalrabattMenge;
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
        public decimal WertAep
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(Poco.WertAep, value))
                {
                    Poco.WertAep = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("WertAep");
                }
            }
            get
            {
                return Poco.WertAep;
            }
        }
        public decimal WertKonditioniert
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(Poco.WertKonditioniert, value))
                {
                    Poco.WertKonditioniert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("WertKonditioniert");
                }
            }
            get
            {
                return Poco.WertKonditioniert;
            }
        }
        public int PZN
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<int>.Default.Equals(Poco.PZN, value))
                {
                    Poco.PZN = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("PZN");
                }
            }
            get
            {
                return Poco.PZN;
            }
        }
        public string Bezeichnung
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Bezeichnung, value))
                {
                    Poco.Bezeichnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Bezeichnung");
                }
            }
            get
            {
                return Poco.Bezeichnung;
            }
        }
        /// <summary>
        /// Ordinal, case-sensitive comparison applies here, as it does for Bezeichnung and
        /// FreigabeBemerkung. Null and the empty string differ, so replacing null with "" is a
        /// change.
        /// </summary>
        public string Charge
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.Charge, value))
                {
                    Poco.Charge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Charge");
                }
            }
            get
            {
                return Poco.Charge;
            }
        }
        public decimal NettoPreis
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(Poco.NettoPreis, value))
                {
                    Poco.NettoPreis = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("NettoPreis");
                }
            }
            get
            {
                return Poco.NettoPreis;
            }
        }
        /// <summary>
        /// Enum members are compared by their underlying value. Assigning the member already stored
        /// leaves the Poco untouched.
        /// </summary>
        public JALRINIX.Common.Model.MWStEnum MWSt
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<JALRINIX.Common.Model.MWStEnum>.Default.Equals(Poco.MWSt, value))
                {
                    Poco.MWSt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("MWSt");
                }
            }
            get
            {
                return Poco.MWSt;
            }
        }
        public string FreigabeBemerkung
        {
            set
            {
                if (!System.Collections.Generic.EqualityComparer<string>.Default.Equals(Poco.FreigabeBemerkung, value))
                {
                    Poco.FreigabeBemerkung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("FreigabeBemerkung");
                }
            }
            get
            {
                return Poco.FreigabeBemerkung;
            }
        }
    }
}
