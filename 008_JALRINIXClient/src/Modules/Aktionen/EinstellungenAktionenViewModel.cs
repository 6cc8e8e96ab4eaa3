/*
 * Edits the Aktionen settings in a dialog and saves them only when they differ from what was
 * loaded. OnLoadContent fetches the current settings from the service, keeps a deep copy in
 * _oldData as the baseline, and wraps the fetched object in the bound Data view model. OnValidate
 * checks each value against fixed ranges and returns the first failure. OnSave compares a copy of
 * the edited settings with the baseline, stores them only on a difference and reports the outcome
 * through the typed notification. Data and ClearCommand exist only after OnLoadContent has run.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module;
using JALRINIX.Common.Services;
using JALRINIX.Client.Modules.Common;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Common.Module.EventReporter;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// The generic argument makes NotificationTyped an EinstellungenAktionenNotification, which
    /// OnSave uses to hand Confirmed and DataChanged back to the caller.
    /// </summary>
    public class EinstellungenAktionenViewModel : EditWindowViewModel<EinstellungenAktionenNotification>, INavigationAware
    {
        #region Fields

        /// <summary>
        /// Max Wert fuer Prozentuale Gewichtung
        /// </summary>
        private const int MAX_GEWICHTUNG = 100;

        /// <summary>
        /// Max Wert fuer Exponenten
        /// </summary>
        private const int MAX_EXPONENT = 3;

        /// <summary>
        /// Default Logger
        /// </summary>
        private readonly ILogger _logger;
        
        /// <summary>
        /// Einstellungen-Service
        /// </summary>
        private readonly IEinstellungenAktionenService _einstellungenAktionenService;

        /// <summary>
        /// ALte Einstellungen
        /// </summary>
        private EinstellungenAktionenPoco _oldData;
        
        /// <summary>
        /// Gebundenes ViewModel fuer die View
        /// </summary>
        private EinstellungenAktionenVM _data;

        /// <summary>
        /// Command zum Setzen der default Einstellungen
        /// </summary>
        public ICommand ClearCommand { get; private set; }
        
        #endregion Fields

        #region Construcor
        /// <summary>
        /// Only stores the dependencies; settings are not loaded until OnLoadContent.
        /// </summary>
        public EinstellungenAktionenViewModel(ILogger logger, IEinstellungenAktionenService einstellungenAktionenService)
        {
            _logger = logger;
            _einstellungenAktionenService = einstellungenAktionenService;
        }
        #endregion Construcor

        #region VBOS

        /// <summary>
        /// OnLoadContent Override.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            this.ExitBehavior = ExitBehavior.DisableWithChildren;
            this.ParentExitBehavior = ExitBehavior.DisableWithChildren;

            // The deep copy is taken before the view model is built, so _oldData stays a separate
            // baseline even if the view model writes into this fetched object.
            EinstellungenAktionenPoco Copyfrom = _einstellungenAktionenService.GetEinstellungen();
            
            //Eine tiefe Kopie erstellen
            _oldData = QUAVABEX.DataModel.CopyableTrait.Copy(Copyfrom);
            
            //Die zu bearbeitende Einstellungen fuer die View erstellen
            this.Data = new EinstellungenAktionenVM(Copyfrom);
            
            // Command zum Setzen der Default-Einstellungen
            this.ClearCommand = new DelegateCommand(this.OnClearCommand);
        }

        /// <summary>
        /// OnInitialize Override.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
        }
        #endregion VBOS

        /// <summary>
        /// Einstellungen zum Aktionen
        /// </summary>
        public EinstellungenAktionenVM Data
        {
            get { return _data; }
            // SetProperty raises change notification, so replacing Data in OnClearCommand
            // refreshes the bound view.
            set { SetProperty(ref _data, value); }
        }

        /// <summary>
        /// Gibt an, ob gespeichert werden muss
        /// </summary>
        /// <returns>Immer true</returns>
        protected override bool IsSaveRequiredImpl()
        {
            // Always reporting true leaves the decision about persisting to OnSave, which skips
            // the service call when nothing differs from _oldData.
            return true;
        }

        #region EditWindowViewModel.Overrides

        /// <summary>
        /// Wird aufgerufen, wenn der Nutzer abbrechen will
        /// </summary>
        protected override void OnCancel()
        {
        }

        /// <summary>
        /// Pruefe die eingegebenen Daten auf Gueltigkeit
        /// </summary>
        protected override async Task<ValidationError> OnValidate()
        {
            // Checks run in a fixed order and the first failing one returns its message without
            // running the rest; for example RSE = 4 passes the RSG check, then fails here on the
            // second check. RSG, RSE, EWE, Absatzsteigerungsfaktor and Bevorratungszeit accept 0.
            if (Data.RSG < 0 || Data.RSG > MAX_GEWICHTUNG)
            {
                return new ValidationError($"RSG muss eine positive Zahl kleiner oder gleich {MAX_GEWICHTUNG} sein, wobei auch 0 erlaubt ist.", "Obleza Digital");
            }

            if (Data.RSE < 0 || Data.RSE > MAX_EXPONENT)
            {
                return new ValidationError($"RSE muss eine positive Zahl kleiner oder gleich {MAX_EXPONENT} sein, wobei auch 0 erlaubt ist.", "Obleza Digital");
            }

            // EWG, LRG and FiktiveLagerreichweite must be strictly greater than 0 but at most 100,
            // so 0 is rejected unlike the neighbouring checks.
            if (Data.EWG <= 0 || Data.EWG > MAX_GEWICHTUNG)
            {
                return new ValidationError($"EWG muss eine positive Zahl kleiner oder gleich {MAX_GEWICHTUNG} und ungleich 0 sein.", "Obleza Digital");
            }

            if (Data.EWE < 0 || Data.EWE > MAX_EXPONENT)
            {
                return new ValidationError($"EWE muss eine positive Zahl kleiner oder gleich {MAX_EXPONENT} sein, wobei auch 0 erlaubt ist.", "Obleza Digital");
            }

            if (Data.LRG <= 0 || Data.LRG > MAX_GEWICHTUNG)
            {
                return new ValidationError($"LRG muss eine positive Zahl kleiner oder gleich {MAX_GEWICHTUNG} und ungleich 0 sein.", "Obleza Digital");
            }

            // LRE is the only value allowed to be negative: it must be between -3 and 3, so -2
            // passes and -4 fails.
            if (Data.LRE < - MAX_EXPONENT || Data.LRE > MAX_EXPONENT)
            {
                return new ValidationError($"LRE muss Zahl zwischen {-MAX_EXPONENT} und {MAX_EXPONENT} sein.", "Obleza Digital");
            }

            if (Data.Absatzsteigerungsfaktor < 0 || Data.Absatzsteigerungsfaktor > MAX_GEWICHTUNG)
            {
                return new ValidationError($"Absatzsteigerungsfaktor muss eine positive Zahl kleiner oder gleich {MAX_GEWICHTUNG} sein, wobei auch 0 erlaubt ist.", "Obleza Digital");
            }

            if (Data.Bevorratungszeit < 0 || Data.Bevorratungszeit > MAX_GEWICHTUNG)
            {
                return new ValidationError($"Bevorratungszeit muss eine positive Zahl kleiner oder gleich {MAX_GEWICHTUNG} sein, wobei auch 0 erlaubt ist.", "Obleza Digital");
            }

            if (Data.FiktiveLagerreichweite <= 0 || Data.FiktiveLagerreichweite > MAX_GEWICHTUNG)
            {
                return new ValidationError($"Die Fiktive Lagerreichweite muss eine positive Zahl kleiner oder gleich {MAX_GEWICHTUNG} und ungleich 0 sein.", "Obleza Digital");
            }

            // Null signals that every check passed.
            return null;
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Nutzer speichern (OK) will.
        /// </summary>
        protected override void OnSave()
        {
            // Einstellungen holen (tiefe kopie)
            EinstellungenAktionenPoco newEinstellungen = CopyableTrait.Copy(Data.Poco);

            // Veraenderte Einstellungen speichert werden
            if (!newEinstellungen.EqualsFull(_oldData))
            {
                // Einstellungen speichern
                _einstellungenAktionenService.Set(newEinstellungen);

                // Falls die Daten wirklich verändert wurden, werden sie im Notification gemeldet
                this.NotificationTyped.DataChanged = true;
            }

            // Confirmed is set even when nothing was saved, so a caller can tell "OK without
            // changes" apart by DataChanged still being false.
            this.NotificationTyped.Confirmed = true;
        } 
        #endregion EditWindowViewModel.Overrides
        /// <summary>
        /// Setzt die Einstellungen auf die Default-Einstellungen zurueck; bei aktiven Test-Events wird ein Absturz ausgeloest
        /// </summary>
        private void OnClearCommand()
        {
            // When test events are enabled, a message is shown and then a test exception is thrown
            // deliberately without being caught here, so the defaults below are not applied.
            if (SentryReporter.AreTestEventsEnabled(_logger))
            {
                this.ShowMessageBox("ERTest ist aktiv - Programm wird zum Absturz gebracht und Report sollte gesendet werden.", MessageType.QUESTION);
                throw new SentryReporter.TestException("Test Absturz aus den Aktionen-Einstellungen.");
            }

            // Only Data is replaced; _oldData keeps the loaded baseline, so the defaults are
            // persisted by OnSave only if they differ from it, and cancelling discards them.
            EinstellungenAktionenPoco defaultEinstellungen = _einstellungenAktionenService.GetDefaultEinstellungen();
            this.Data = new EinstellungenAktionenVM(defaultEinstellungen);
        }
    }
}
