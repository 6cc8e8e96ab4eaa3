/*
 * Exposes the fields of an EinstellungenAktionenPoco for binding, one property per poco field.
 * Each setter compares against the stored value and writes the poco only when they differ, then
 * calls UpdateCalcedFields and raises PropertyChanged for its own name. The getters read the poco
 * directly, so this view model keeps no separate copy of the values.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// ViewModel zum Bearbeiten der EinstellungenPoco
    /// der gleichzeitigen Einstellungen
    /// </summary>
    public class EinstellungenAktionenVM : BackedViewModel<EinstellungenAktionenPoco>
    {
        /// <summary>
        /// Starts from a new poco instead of one supplied by the caller.
        /// </summary>
        public EinstellungenAktionenVM() : this(new EinstellungenAktionenPoco())
        {
        }

        public EinstellungenAktionenVM(EinstellungenAktionenPoco poco) : base(poco)
        {
        }

        /// <summary>
        /// Assigning the current Id does nothing: no poco write, no recalculation and no
        /// notification.
        /// </summary>
        public int Id
        {
            get
            {
                return Poco.Id;
            }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// EqualityComparer&lt;decimal&gt; compares numeric value and ignores scale, so replacing
        /// 1.0 with 1.00 counts as equal and the poco keeps 1.0. Changing 1.0 to 1.5 is written and
        /// notified.
        /// </summary>
        public decimal RSG
        {
            get { return Poco.RSG; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.RSG, value))
                {
                    Poco.RSG = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public decimal RSE
        {
            get { return Poco.RSE; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.RSE, value))
                {
                    Poco.RSE = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public decimal EWG
        {
            get { return Poco.EWG; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.EWG, value))
                {
                    Poco.EWG = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public decimal EWE
        {
            get { return Poco.EWE; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.EWE, value))
                {
                    Poco.EWE = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public decimal LRG
        {
            get { return Poco.LRG; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.LRG, value))
                {
                    Poco.LRG = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        public decimal LRE
        {
            get { return Poco.LRE; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.LRE, value))
                {
                    Poco.LRE = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Poco is updated before UpdateCalcedFields and the notification, so both read the new
        /// factor.
        /// </summary>
        public decimal Absatzsteigerungsfaktor
        {
            get { return Poco.Absatzsteigerungsfaktor; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.Absatzsteigerungsfaktor, value))
                {
                    Poco.Absatzsteigerungsfaktor = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// No range is enforced here, so zero and negative values are written like any other value.
        /// </summary>
        public decimal Bevorratungszeit
        {
            get { return Poco.Bevorratungszeit; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.Bevorratungszeit, value))
                {
                    Poco.Bevorratungszeit = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Like every property here, it notifies only under its own name; no other property is
        /// raised again.
        /// </summary>
        public decimal FiktiveLagerreichweite
        {
            get { return Poco.FiktiveLagerreichweite; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.FiktiveLagerreichweite, value))
                {
                    Poco.FiktiveLagerreichweite = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }
    }
}
