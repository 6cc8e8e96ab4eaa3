/*
 * Recalculates a domestic retail price from a foreign gross price: it strips the foreign VAT, adds
 * a per-unit import-service amount and applies the domestic VAT rate. OnLoadContent seeds the
 * backing fields from an AvpKalkulationNotification, may derive the import service from the passed
 * surcharges, and runs the full calculation once. After that, changing a rate or the import
 * service reruns only the steps from that input onward, while a manual edit of AvpInland only
 * updates Differenz against the last calculated value. OnSave writes the rates, import service and
 * domestic price back and marks the notification confirmed.
 */
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Services;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class AvpKalkulationViewModel : EditWindowViewModel<AvpKalkulationNotification>, INavigationAware
    {
        ObservableCollection<AlphascheinPositionZuschlagVM> _zuschlaege;

        ICurrencyService _currencyService;

        decimal _importService;
        decimal _ustAusland;
        decimal _ustAuslandSteuersatz;
        decimal _ustInland;
        decimal _ustInlandSteuersatz;
        decimal _menge;
        decimal _nettoPreis;
        decimal _avp;
        decimal _avpAusland;
        decimal _avpInland;
        decimal _differenz;

        /// <summary>
        /// Holds AvpInland as last produced by a calculation; Differenz is measured against it when
        /// the user overrides AvpInland.
        /// </summary>
        decimal _firstCalculatedAvpInland;

        bool _clearEnabled;

        public List<Steuersatz> Steuersaetze { get; set; }
        public ICommand KalkulationCommand { get; }

        public AvpKalkulationViewModel(ICurrencyService currencyService)
        {
            _currencyService = currencyService;
            KalkulationCommand = new DelegateCommand(ExecuteKalkulation);

            // Rates for the selection list are given in percent (10 means 10%), matching the
            // division by 100 in the calculations.
            Steuersaetze = new List<Steuersatz>()
            {
                new Steuersatz(){ TaxPercentage = decimal.Zero, SteuerSatzText = "0%"},
                new Steuersatz(){ TaxPercentage = 10, SteuerSatzText = "10%"},
                new Steuersatz(){ TaxPercentage = 13, SteuerSatzText = "13%"},
                new Steuersatz(){ TaxPercentage = 20, SteuerSatzText = "20%"},
            };
        }

        public decimal ImportService
        {
            get { return _importService; }
            set
            {
                // Recalculates only when SetProperty reports a change of the value.
                if (SetProperty(ref _importService, value))
                {
                    ExecuteKalkulationImportService();
                }
            }
        }
        public decimal UstAusland
        {
            get { return _ustAusland; }
            set { SetProperty(ref _ustAusland, value); }
        }
        public decimal UstAuslandSteuersatz
        {
            get { return _ustAuslandSteuersatz; }
            set
            {
                if (SetProperty(ref _ustAuslandSteuersatz, value))
                {
                    ExecuteKalkulationUstAusland();
                }
            }
        }
        public decimal UstInland
        {
            get { return _ustInland; }
            set { SetProperty(ref _ustInland, value); }
        }
        public decimal UstInlandSteuersatz
        {
            get { return _ustInlandSteuersatz; }
            set
            {
                if (SetProperty(ref _ustInlandSteuersatz, value))
                {
                    ExecuteKalkulationUstInland();
                }
            }
        }
        public decimal Menge
        {
            get { return _menge; }
            set { SetProperty(ref _menge, value); }
        }
        public decimal NettoPreis
        {
            get { return _nettoPreis; }
            set { SetProperty(ref _nettoPreis, value); }
        }
        public decimal Avp
        {
            get { return _avp; }
            set 
            { 
                if(SetProperty(ref _avp, value))
                {
                    ExecuteKalkulation();
                }
            }
        }
        public decimal AvpAusland
        {
            get { return _avpAusland; }
            set { SetProperty(ref _avpAusland, value); }
        }
        public decimal AvpInland
        {
            get { return _avpInland; }
            set
            {
                // A manual change here only updates Differenz; the calculation methods write
                // _avpInland directly and so never reach this branch.
                if (SetProperty(ref _avpInland, value))
                {
                    ExecuteKalkulationDifferenz();
                }
            }
        }

        public decimal Differenz
        {
            get { return _differenz; }
            set { SetProperty(ref _differenz, value); }
        }

        public bool ClearEnabled
        {
            get { return _clearEnabled; }
            set { SetProperty(ref _clearEnabled, value); }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            
            ExitBehavior = ExitBehavior.OKCancel;
            ParentExitBehavior = ExitBehavior.OKCancel;

            // Writes the backing fields instead of the properties so their setters do not start
            // partial recalculations on half-loaded data. Missing values default to 9.5% foreign
            // VAT, 10% domestic VAT and zero for the amounts.
            _ustAuslandSteuersatz = NotificationTyped.UstAusland ?? 9.5m;
            _ustInlandSteuersatz = NotificationTyped.UStInland ?? 10;
            _importService = NotificationTyped.ImportService ?? decimal.Zero;
            _menge = NotificationTyped.Menge;
            _avp = NotificationTyped.Avp ?? decimal.Zero;
            _avpAusland = NotificationTyped.AvpAusland ?? decimal.Zero;
            _zuschlaege = NotificationTyped.Zuschlaege;

            //wenn Zuschlaege übergeben wurden, berechne Import-Service aus den Zuschlaegen
            if (_zuschlaege != null && _importService == decimal.Zero)
            {
                // The surcharges yield a total, which the next line divides by Menge to get a
                // per-unit amount; Menge must therefore be nonzero on this path.
                CalculateImportService();
                _importService = _currencyService.Round(_importService / _menge);
            }

            // Runs once after all inputs are set, filling UstAusland, NettoPreis, UstInland and
            // AvpInland and resetting Differenz to zero.
            ExecuteKalkulation();

            if (_avp != decimal.Zero)
            {
                // Goes through the property setter, so Differenz shows how far Avp lies from the
                // calculated price. For example, a calculated 112.20 and an Avp of 115.00 give a
                // Differenz of 2.80.
                AvpInland = _avp;
            }
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();
        }

        protected override async Task<ValidationError> OnValidate()
        {
            return null;
        }

        protected override void OnSave()
        {
            // Only these four values go back to the caller; NettoPreis, the VAT amounts and
            // Differenz are not stored.
            NotificationTyped.AvpInland = _avpInland;
            NotificationTyped.UStInland = _ustInlandSteuersatz;
            NotificationTyped.UstAusland = _ustAuslandSteuersatz;
            NotificationTyped.ImportService = _importService;

            NotificationTyped.Confirmed = true;
        }

        protected override bool IsSaveRequiredImpl()
        {
            return true;
        }
        protected override void OnCancel()
        {
        }

        /// <summary>
        /// Picks the smaller of the summed Import surcharges and the lowest Logistik surcharge.
        /// minImportService starts at decimal.MaxValue, so without any Logistik entry the Import
        /// sum wins. Example: Import surcharges of 3 and 2 sum to 5, and Logistik surcharges of 4
        /// and 7 give a minimum of 4, so the result is 4.
        /// </summary>
        private void CalculateImportService()
        {
            decimal minImportService = decimal.MaxValue;
            decimal Verpackung = decimal.Zero;

            foreach (var z in _zuschlaege)
            {
                if (z.TypZuschlag == ZuschlagTyp.Import)
                {
                    Verpackung += z.NettoWert;
                }
                else if (z.TypZuschlag == ZuschlagTyp.Logistik && minImportService > z.NettoWert)
                {
                    minImportService = z.NettoWert;
                }
            }

            if (Verpackung > minImportService)
            {
                _importService = minImportService;
            }
            else
            {
                _importService = Verpackung;
            }
        }

        /// <summary>
        /// Each step feeds the next, so the order matters. Example with already exact results:
        /// AvpAusland 109.50 at 9.5% gives 109.50 / 1.095 = 100.00 net and UstAusland 9.50; an
        /// import service of 2.00 makes NettoPreis 102.00; at 10%, UstInland is 10.20 and AvpInland
        /// 112.20. Fields are set directly and change notifications are raised by hand, which keeps
        /// the AvpInland setter from recomputing Differenz.
        /// </summary>
        private void ExecuteKalkulation()
        {
            _ustAusland = _currencyService.Round(_avpAusland - (_avpAusland / (_ustAuslandSteuersatz / 100 + 1)));
            _nettoPreis = _currencyService.Round(_avpAusland - _ustAusland + _importService);
            _ustInland = _currencyService.Round(_nettoPreis * _ustInlandSteuersatz / 100);
            _avpInland = _currencyService.Round(_nettoPreis + _ustInland);

            // The new result becomes the reference for later manual edits, and Differenz starts
            // again at zero.
            _firstCalculatedAvpInland = AvpInland;
            _differenz = decimal.Zero;

            RaisePropertyChanged("UstAusland");
            RaisePropertyChanged("NettoPreis");
            RaisePropertyChanged("UstInland");
            RaisePropertyChanged("AvpInland");
            RaisePropertyChanged("Differenz");
        }
        /// <summary>
        /// Runs the same steps as ExecuteKalkulation when the foreign VAT rate changes.
        /// </summary>
        private void ExecuteKalkulationUstAusland()
        {
            _ustAusland = _currencyService.Round(_avpAusland - (_avpAusland / (_ustAuslandSteuersatz / 100 + 1)));
            _nettoPreis = _currencyService.Round(_avpAusland - _ustAusland + _importService);
            _ustInland = _currencyService.Round(_nettoPreis * _ustInlandSteuersatz / 100);
            _avpInland = _currencyService.Round(_nettoPreis + _ustInland);

            _firstCalculatedAvpInland = AvpInland;
            _differenz = decimal.Zero;

            RaisePropertyChanged("UstAusland");
            RaisePropertyChanged("NettoPreis");
            RaisePropertyChanged("UstInland");
            RaisePropertyChanged("AvpInland");
            RaisePropertyChanged("Differenz");
        }
        /// <summary>
        /// Keeps the current UstAusland and recalculates from NettoPreis onward, since the import
        /// service enters only at that step.
        /// </summary>
        private void ExecuteKalkulationImportService()
        {
            _nettoPreis = _currencyService.Round(_avpAusland - _ustAusland + _importService);
            _ustInland = _currencyService.Round(_nettoPreis * _ustInlandSteuersatz / 100);
            _avpInland = _currencyService.Round(_nettoPreis + _ustInland);

            _firstCalculatedAvpInland = AvpInland;
            _differenz = decimal.Zero;

            RaisePropertyChanged("NettoPreis");
            RaisePropertyChanged("UstInland");
            RaisePropertyChanged("AvpInland");
            RaisePropertyChanged("Differenz");
        }
        /// <summary>
        /// Starts from the stored NettoPreis, which a change of the domestic rate does not affect.
        /// </summary>
        private void ExecuteKalkulationUstInland()
        {
            _ustInland = _currencyService.Round(_nettoPreis * _ustInlandSteuersatz / 100);
            _avpInland = _currencyService.Round(_nettoPreis + _ustInland);

            _firstCalculatedAvpInland = AvpInland;
            _differenz = decimal.Zero;

            RaisePropertyChanged("UstInland");
            RaisePropertyChanged("AvpInland");
            RaisePropertyChanged("Differenz");
        }

        /// <summary>
        /// Positive when the user set AvpInland above the last calculated value, negative when
        /// below it.
        /// </summary>
        private void ExecuteKalkulationDifferenz()
        {
            _differenz = _currencyService.Round(AvpInland - _firstCalculatedAvpInland);
            RaisePropertyChanged("Differenz");
        }

        public class Steuersatz
        {
            public string SteuerSatzText { get; set; }
            public decimal TaxPercentage { get; set; }
        }
    }

    /// <summary>
    /// Carries the inputs into the dialog and, after OnSave, the chosen values back; null values
    /// fall back to the defaults set in OnLoadContent.
    /// </summary>
    public class AvpKalkulationNotification : Confirmation
    {
        public decimal Menge { get; set; }
        public decimal? Avp { get; set; }
        public decimal? AvpAusland { get; set; }
        public decimal? AvpInland { get; set; }
        public decimal? UStInland { get; set; }
        public decimal? UstAusland { get; set; }
        public decimal? ImportService { get; set; }
        public ObservableCollection<AlphascheinPositionZuschlagVM> Zuschlaege { get; set; }
    }
}
