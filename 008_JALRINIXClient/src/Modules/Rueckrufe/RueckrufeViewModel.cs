/*
 * Shows the recall list with its attached documents. It loads the list on a background task, lets
 * the user mark recalls as done or undo that, edit a remark, start a return and export a PDF check
 * list. The active row can be a recall or one of its charge rows, and most handlers resolve a
 * charge row to its parent recall before acting. Two fields carry state between calls:
 * _calledFromErledigen tells the next ReloadData not to force a document reload, and _lieferanten
 * caches the supplier list across return dialogs. OnInitialize must create Positionen and the
 * commands before OnLoadContent triggers the first reload.
 */
using QUAVABEX.Disposable;
using QUAVABEX.Logging;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Filter;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Unity;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    using System.Windows.Input;
    using global::JALRINIX.Client.App_.Events;
    using global::QUAVABEX.Logging;
    using global::QUAVABEX.UI.Base.Interactions;
    using global::QUAVABEX.UI.Controls.Dialogs;
    using global::JALRINIX.Client.Modules.Rechnungskontrolle;
    using global::JALRINIX.Contracts.ERP.Data;
    using global::JALRINIX.Contracts.SyncService.Data;

    public class RueckrufeViewModel : WindowViewModelWithDocuments<
        Prism.Interactivity.InteractionRequest.Confirmation, QUAVABEX.UI.Base.ViewModels.IWindowViewModel, global::JALRINIX.Client.Modules.Common.RueckrufVM, JALRINIX.Client.Modules.Common.IIdentifyVM>
    {
        #region Fields

        private readonly global::JALRINIX.Common.Services.IEinstellungenService _einstellungenService;
        private readonly global::JALRINIX.Common.Services.ILoginService _loginService;
        private readonly global::JALRINIX.Common.Services.IRueckrufService _rueckrufService;
        private readonly global::JALRINIX.Common.Services.IDocumentHelperService _dokumentHelperService;
        private readonly global::JALRINIX.Common.Services.IRetoureService _retoureService;
        private readonly global::JALRINIX.Common.Services.IAgendaService _agendaService;

        private readonly Clients.SyncService.ISideInfoServiceClient _sideInfoService;
        private readonly Clients.SyncService.IStatusServiceClient _statusServiceClient;

        private readonly DispatcherTimer _activePositionTimer;

        /// <summary>
        /// Set to true only by the done and undo handlers just before they reload; ReloadData reads
        /// it and resets it, so it affects exactly one reload.
        /// </summary>
        private bool _calledFromErledigen;
        /// <summary>
        /// Supplier cache filled by the first successful fetch in ExecuteRetoureCommand and reused
        /// afterwards; while it is null, every return attempt fetches the suppliers again.
        /// </summary>
        private List<global::JALRINIX.Common.Model.Poco.LieferantPoco> _lieferanten;
        private string _ladeStatus;
        private bool _isPrintOptionAll;
        /// <summary>
        /// Moment the last reload finished; the print header shows it as the report time.
        /// </summary>
        private DateTime _queryTimeRueckrufe;

        #endregion

        #region CommandProperties

        public ICommand ErledigenCommand { get; private set; }

        public ICommand ErledigenAufhebenCommand { get; private set; }

        public ICommand RetoureCommand { get; private set; }

        public ICommand BemerkungCommand { get; private set; }

        public AsyncDelegateCommand OpenPrintOptionsCommand { get; private set; }

        #endregion
        #region ViewRequests

        /// <summary>
        /// RetoureViewRequest and BemerkungViewRequest are created in the constructor, while
        /// RueckrufePrintOptionsViewRequest is only created in OnInitialize.
        /// </summary>
        public DialogInteractionRequest<RetoureNotification> RetoureViewRequest { get; private set; }

        public DialogInteractionRequest<RueckrufePrintOptionsConfimation> RueckrufePrintOptionsViewRequest { get; private set; }

        public DialogInteractionRequest<global::JALRINIX.Client.Modules.Rechnungskontrolle.BemerkungNotification> BemerkungViewRequest { get; private set; }

        #endregion
        #region Override

        /// <summary>
        /// Adds whatever CheckAddDocument returns for this change to EigeneDokumente of the recall
        /// that owns the active row. For a charge row that is its parent recall (Kopf). With no
        /// active row nothing is updated.
        /// </summary>
        protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.ActivePosition != null)
            {
                if (this.ActivePosition is RueckrufVM rueckruf)
                {
                    rueckruf.EigeneDokumente +=
                        this._dokumentHelperService.CheckAddDocument(e, rueckruf.Poco);
                }
                else if (this.ActivePosition is RueckrufChargeVM charge)
                {
                    charge.Kopf.EigeneDokumente +=
                        this._dokumentHelperService.CheckAddDocument(e, charge.Kopf.Poco);
                }
            }
        }

        /// <summary>
        /// The recall's Poco is the document owner. For a charge row it is the parent's Poco, or
        /// null when the charge has no Kopf. Any other active row, or none, loads with a null
        /// owner.
        /// </summary>
        protected override void LoadDokumente()
        {
            if (this.ActivePosition is RueckrufVM rueckruf)
            {
                this._dokumentHelperService.LoadDokumente(this.Dokumente, rueckruf.Poco);
            }
            else if (this.ActivePosition is RueckrufChargeVM charge)
            {
                this._dokumentHelperService.LoadDokumente(this.Dokumente, charge.Kopf?.Poco);
            }
            else if (this.ActivePosition == null)
            {
                this._dokumentHelperService.LoadDokumente(this.Dokumente, null);
            }
            else
            {
                this._dokumentHelperService.LoadDokumente(this.Dokumente, null);
            }
        }

        /// <inheritdoc />
        protected override (bool, int?) GetActiveKopfId()
        {
            // The id is the active recall's own id or the parent id of an active charge row. It
            // stays null when neither applies. The flag returned alongside it is always true.
            int? id = null;
            if (this.ActivePosition is RueckrufChargeVM charge)
            {
                id = charge.Kopf?.Id;
            }
            if (this.ActivePosition is RueckrufVM rueckruf)
            {
                id = rueckruf.Id;
            }

            return (true, id);
        }

        /// <summary>
        /// The text for the disabled date filter matches ReloadData, which calls FindAktuelle
        /// instead of a date-range query when no filter is applied.
        /// </summary>
        protected override FilterNotification CreateFilterNotification()
        {
            return new FilterNotification
            {
                CustomFilter1Enabled = false,
                DateFilterDisabledText = "nur offene Rückrufe anzeigen"
            };
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Bound status text: ReloadData sets a loading message, and ExecuteRetoureCommand sets a
        /// single space when it starts.
        /// </summary>
        public string LadeStatus
        {
            get => this._ladeStatus;
            set => this.SetProperty(ref this._ladeStatus, value);
        }

        /// <summary>
        /// Set from the print dialog's choice; an option other than All or NotAll leaves the
        /// previous value in place.
        /// </summary>
        public bool IsPrintOptionAll
        {
            get => this._isPrintOptionAll;
            set => this.SetProperty(ref this._isPrintOptionAll, value);
        }

        public DateTime QueryTimeRueckrufe
        {
            get => this._queryTimeRueckrufe;
            set => this.SetProperty(ref this._queryTimeRueckrufe, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The document helper is resolved from the container with the "typ" parameter overridden
        /// to the recall assignment type. The other services come in directly. Commands are not
        /// created here but in OnInitialize.
        /// </summary>
        public RueckrufeViewModel
        (
            global::JALRINIX.Common.Services.IEinstellungenService einstellungenService,
            global::JALRINIX.Common.Services.IRueckrufService rueckrufService,
            IUnityContainer container,
            global::JALRINIX.Common.Services.ILoginService loginService,
            global::JALRINIX.Common.Services.IRetoureService retoureService,
            global::JALRINIX.Common.Services.IAgendaService agendaService,
            Clients.SyncService.ISideInfoServiceClient sideInfoService,
            Clients.SyncService.IStatusServiceClient statusServiceClient
        )
        {
            this._activePositionTimer = new();

            this._einstellungenService = einstellungenService;
            this._loginService = loginService;
            this._rueckrufService = rueckrufService;
            this._dokumentHelperService =
                container.Resolve<global::JALRINIX.Common.Services.IDocumentHelperService>(
                    new global::Unity.Resolution.ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Rueckrufe));
            this._retoureService = retoureService;
            this._agendaService = agendaService;
            this._sideInfoService = sideInfoService;
            this._statusServiceClient = statusServiceClient;

            this.RetoureViewRequest = new(new CloseViewStrategy());
            this.BemerkungViewRequest = new(new CloseViewStrategy());
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Positionen starts empty so bindings have a collection before the first load. Each
        /// command except the print one re-evaluates CanExecute whenever ActivePosition or
        /// SelectedPositionen changes. The print command is always executable, so it observes
        /// nothing.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.Positionen = new ObservableCollection<RueckrufVM>();

            this.RueckrufePrintOptionsViewRequest = new(new CloseViewStrategy());

            this.ErledigenCommand = new AsyncDelegateCommand(this.ExecuteErledigen, this.CanExecuteErledigen)
                .ObservesProperty(() => this.ActivePosition)
                .ObservesProperty(() => this.SelectedPositionen);
            this.ErledigenAufhebenCommand = new AsyncDelegateCommand(this.ExecuteErledigenAufheben, this.CanExecuteErledigenAufheben)
                .ObservesProperty(() => this.ActivePosition)
                .ObservesProperty(() => this.SelectedPositionen);
            this.RetoureCommand = new AsyncDelegateCommand(this.ExecuteRetoureCommand, this.CanExecuteRetoureCommand)
                .ObservesProperty(() => this.ActivePosition)
                .ObservesProperty(() => this.SelectedPositionen);
            this.OpenPrintOptionsCommand = new AsyncDelegateCommand(this.ShowPrueflistePrintOptionsExecute, this.ShowPrueflistePrintOptionsCanExecute);
            this.BemerkungCommand = new AsyncDelegateCommand(this.ExecuteShowBemerkung, this.CanExecuteShowBemerkung)
                .ObservesProperty(() => this.ActivePosition)
                .ObservesProperty(() => this.SelectedPositionen);
            this.UpdateBreadcrumb();
        }

        /// <summary>
        /// The breadcrumb is republished on every navigation, because another view may have
        /// replaced it in between.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            this.UpdateBreadcrumb();
        }

        /// <summary>
        /// This override returns void, so any exception escaping ReloadData is not observed by a
        /// caller here.
        /// </summary>
        protected override async void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            await this.ReloadData();
        }

        #endregion
        #region Private Methods

        private void UpdateBreadcrumb()
        {
            // Publishes the path Info › Rückrufe with the home button shown.
            this.EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(new BreadcrumbStatus
            {
                Breadcrumb = new[] { "Info", "Rückrufe" },
                ShowHome = true
            });
        }

        /// <summary>
        /// Only the first selected item decides: it must be a recall with no ErledigtDurch. A
        /// selection of a charge row followed by an open recall leaves the command disabled.
        /// </summary>
        private bool CanExecuteErledigen()
        {
            return this.SelectedPositionen?.FirstOrDefault() is RueckrufVM rueckruf && rueckruf.ErledigtDurch == null;
        }

        /// <summary>
        /// Every selected recall row is marked done with the same timestamp and the logged-in user,
        /// in one synchronous service call. The list is then reloaded without forcing documents.
        /// </summary>
        private async Task ExecuteErledigen()
        {
            if (this.SelectedPositionen?.FirstOrDefault() is RueckrufVM)
            {
                // Only recall items are taken; charge rows in the selection are skipped.
                var ruckrufe = this.SelectedPositionen?.OfType<RueckrufVM>().ToList();

                if (ruckrufe != null)
                {
                    var zeitpunkt = DateTime.Now;
                    var user = this._loginService.LoggedInUser;
                    this._rueckrufService.RueckrufErledigen(ruckrufe.Select(r => r.Poco), zeitpunkt, user);
                    this._calledFromErledigen = true;
                    await this.ReloadData();
                }
            }
        }

        /// <summary>
        /// Mirror of CanExecuteErledigen: the first selected item must be a recall that already has
        /// ErledigtDurch set.
        /// </summary>
        private bool CanExecuteErledigenAufheben()
        {
            return this.SelectedPositionen?.FirstOrDefault() is RueckrufVM rueckruf && rueckruf.ErledigtDurch != null;
        }

        /// <summary>
        /// Only recall items are taken; charge rows in the selection are skipped. The reload
        /// happens even when nothing is selected.
        /// </summary>
        private async Task ExecuteErledigenAufheben()
        {
            var rueckrufe = this.SelectedPositionen?.OfType<RueckrufVM>().ToList();
            if (rueckrufe != null)
            {
                this._rueckrufService.RueckrufAufheben(rueckrufe.Select(r => r.Poco));
            }

            // Setting the flag just before the reload keeps that reload from setting
            // ForceLoadDocuments.
            this._calledFromErledigen = true;
            await this.ReloadData();
        }

        private bool CanExecuteRetoureCommand()
        {
            // Any active row enables the command, including a charge row, which is resolved to its
            // parent below.
            return this.ActivePosition != null;
        }

        private async Task ExecuteRetoureCommand()
        {
            this.LadeStatus = " ";

            // A charge row is replaced by its parent recall, found in Positionen by key. Selection
            // and active row both move to it, so the dialog receives a recall.
            if (this.ActivePosition is RueckrufChargeVM charge)
            {
                var ruckruf = this.Positionen.FirstOrDefault(k => k.Poco.EqualsKey(charge.Kopf.Poco));
                this.SelectedPositionen = new object[] { ruckruf };
                this.ActivePosition = ruckruf;
            }

            if (this._lieferanten == null)
            {
                SyncActionSupportEnum support;
                List<LieferantDtoV1> lieferantenDtos;
                try
                {
                    // The loading indicator is switched on for the fetch and switched off when the
                    // scope is disposed, even if the call throws.
                    using (new ExecuteAroundLifetime(() => this.IsLoadingPositionen = true, () => this.IsLoadingPositionen = false))
                    {
                        (support, lieferantenDtos) = await this._sideInfoService.ReadAllGHLieferantenAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Communication, timeout and endpoint failures get the message that the data
                    // service is not running; any other exception gets the generic error message.
                    // Both are logged and end the command without opening the dialog.
                    switch (ex)
                    {
                        case global::JALRINIX.Common.Services.Exceptions.CommunicationWithServerException _:
                        case TimeoutException _:
                        case EndpointNotFoundException _:
                            this.Logger.LogError(ex, "");
                            await this.ShowMessageBox("Das HDDataService läuft nicht, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                            break;
                        default:
                            this.Logger.LogError(ex, "Beim Abrufen der Lieferanten vom ERP System ist ein Fehler aufgetreten");
                            // Should never be called. But so cannot fail silently.
                            await this.ShowMessageBox("Es ist ein unerwarteter Fehler aufgetreten.\n" +
                                                 "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                            break;
                    }

                    return;
                }

                switch (support)
                {
                    case SyncActionSupportEnum.Yes:
                        // Suppliers with a blank IDF or GHKennung are dropped. A supplier with an
                        // IDF but an empty GHKennung therefore never shows up in the return
                        // dialog.
                        this._lieferanten = lieferantenDtos
                            .Where(l => !string.IsNullOrWhiteSpace(l.IDF) && !string.IsNullOrWhiteSpace(l.GHKennung))
                            .Select(l => new global::JALRINIX.Common.Model.Poco.LieferantPoco
                            {
                                GHKennung = l.GHKennung,
                                IDF = l.IDF,
                                LieferantName = l.Name
                            })
                            .ToList();
                        break;
                    // When the service reports the action as not possible, the cache stays null
                    // and the return dialog still opens, with no supplier list.
                    case var _ when support.IsNoNotPossible():
                        this._lieferanten = null;
                        break;
                    // The night-mode flag and configuration refusals each show their own message
                    // and abort before the dialog opens.
                    case SyncActionSupportEnum.FlagPrevents:
                        await this.ShowMessageBox("Im Nachtmodus ist das Erstellen von Retouren nicht möglich.");
                        return;
                    case SyncActionSupportEnum.ConfigurationPrevents:
                        await this.ShowMessageBox("Aufgrund der konfigurierten Einstellungen ist das Erstellen von Retouren nicht möglich.");
                        return;
                    // Unavailable results and any enum value not handled above show the generic
                    // error and abort.
                    case var _ when support.IsUnavailable(): // Catch for all others invalid cases.
                    default:
                        await this.ShowMessageBox("Es ist ein unerwarteter Fehler aufgetreten.\n" +
                                             "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                        return;
                }
            }


            var ruckrufVm = this.ActivePosition as global::JALRINIX.Client.Modules.Common.RueckrufVM;
            // The dialog gets the active recall and a fresh LieferantVM list built from the cache,
            // or null for the list when the cache is empty.
            var notification = await this.RetoureViewRequest.Raise(
                new global::JALRINIX.Client.Modules.Rueckrufe.RetoureNotification
                {
                    Rueckruf = ruckrufVm,
                    Lieferanten = this._lieferanten?
                        .Select(l => new global::JALRINIX.Client.Modules.Common.LieferantVM(l))
                        .ToList()
                });

            // On confirmation only the recall's Poco from the dialog is persisted. The list is not
            // reloaded here, and save errors are logged and shown instead of being rethrown.
            if (notification.Confirmed)
            {
                try
                {
                    this._rueckrufService.UpdateRueckruf(notification.Rueckruf.Poco);
                }
                catch (Exception ex)
                {
                    this.Logger.LogError(ex, "");
                    await this.ShowMessageBox("Beim anlegen der Retoure ist ein unerwarteter Fehler aufgetreten.\n" +
                                                      "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                }
            }
        }

        private bool ShowPrueflistePrintOptionsCanExecute()
        {
            return true;
        }

        private async Task ShowPrueflistePrintOptionsExecute()
        {
            // The header reads "Bericht vom <query date>, <query time> - Druck um <current time>
            // (<login name>)". It combines the last reload time with the print time.
            var einstellungen = this._einstellungenService.GetEinstellungen();
            var loginName = this._loginService.LoggedInUser.LoginName;
            var druckbericht = $"Bericht vom {this.QueryTimeRueckrufe:dd.MM.yyyy}, " +
                               $"{this.QueryTimeRueckrufe:t} - Druck um {DateTime.Now:t} ({loginName})";
            var nameApotheke = "";

            // The address block is only built when a pharmacy name is set: the name on the first
            // line, then street and town separated by a comma.
            if (einstellungen.ApothekenName != string.Empty)
            {
                nameApotheke = einstellungen.ApothekenName + "\n" + einstellungen.Strasse + ", " + einstellungen.Ort;
            }

            // Cancelling the options dialog ends the command without exporting anything.
            var noti =
                await this.RueckrufePrintOptionsViewRequest.Raise(new RueckrufePrintOptionsConfimation());
            if (!noti.Confirmed)
            {
                return;
            }

            if (noti.Option == global::JALRINIX.Common.Model.PrintOption.All)
            {
                this.IsPrintOptionAll = true;
            }
            else if (noti.Option == global::JALRINIX.Common.Model.PrintOption.NotAll)
            {
                this.IsPrintOptionAll = false;
            }

            var rueckrufeToPrint =
                this.Positionen as IEnumerable<RueckrufVM>;
            // With the NotAll choice only recalls whose status has a warning level are exported;
            // otherwise the whole current list is exported.
            if (!this.IsPrintOptionAll)
            {
                rueckrufeToPrint =
                    rueckrufeToPrint.Where(r => r.Status.HasWarningLevel);
            }

            // The exporter writes into a fixed directory with the base name "pruefliste", and the
            // header texts built above are passed to it.
            var pdfExport =
                new DataGridPDFExporter(@"C:\temp\",
                    "pruefliste", 8, false, nameApotheke,
                    druckbericht);

            // The selection is materialized into a list of Pocos before the asynchronous export
            // starts.
            await pdfExport.ExportRueckrufe(rueckrufeToPrint.Select(r => r.Poco).ToList());
        }

        protected bool CanExecuteShowBemerkung()
        {
            // Remarks belong to recalls, so a charge row leaves this command disabled.
            return this.ActivePosition is RueckrufVM;
        }

        protected async Task ExecuteShowBemerkung()
        {
            if (this.ActivePosition is RueckrufVM rueckruf)
            {
                // The dialog opens editable and prefilled with the recall's current remark.
                var notification = await this.BemerkungViewRequest.Raise(new global::JALRINIX.Client.Modules.Rechnungskontrolle.BemerkungNotification
                {
                    Bemerkung = rueckruf.Bemerkung,
                    IsReadonly = false
                });

                if (notification.Confirmed)
                {
                    // The confirmed remark is written into the Poco and persisted. The reload that
                    // follows forces documents, because the done flag is false here.
                    rueckruf.Poco.Bemerkung = notification.Bemerkung;
                    this._rueckrufService.UpdateRueckruf(rueckruf.Poco);
                    await this.ReloadData();
                }
            }

            // Focus goes back to the grid in every case, including a cancelled dialog or a
            // non-recall active row.
            this.IsDataGridFocused = true;
        }

        protected override async Task ReloadData()
        {
            // Documents are force-loaded unless the reload follows a done or undo action. The flag
            // is cleared each time, so it affects only the one reload.
            if (!this._calledFromErledigen)
            {
                this.ForceLoadDocuments = true;
            }

            this._calledFromErledigen = false;
            this.LadeStatus = "Lade Rückrufe ...";

            using (new ExecuteAroundLifetime(() => this.IsLoadingPositionen = true, () => this.IsLoadingPositionen = false))
            {
                // IsFiltered is captured on the UI thread before the background task starts;
                // FilterApplied is still read inside the task.
                var isFiltered = this.IsFiltered;
                var result =
                    await Task.Run(() =>
                    {
                        var rueckrufe = isFiltered
                            ? this._rueckrufService.FindFiltered(this.FilterApplied.VonDatum, this.FilterApplied.BisDatum)
                            : this._rueckrufService.FindAktuelle();

                        foreach (var rueckruf in rueckrufe.Where(x => x.Chargen != null))
                        {
                            // Charges with a blank Bezeichnung and no expiry date for display are
                            // removed. A RueckrufChargeVM is built only to evaluate
                            // VerfalldatumDisplay. If none remain, Chargen becomes null, so that
                            // recall has no charge rows.
                            rueckruf.Chargen.RemoveAll(x =>
                                string.IsNullOrWhiteSpace(x.Bezeichnung) &&
                                !new RueckrufChargeVM(x).VerfalldatumDisplay.HasValue);

                            if (!rueckruf.Chargen.Any())
                            {
                                rueckruf.Chargen = null;
                            }
                        }

                        // Select is deferred, so the RueckrufVM objects are created when the new
                        // ObservableCollection enumerates the result on the UI thread, not inside
                        // the task.
                        return rueckrufe.Select(p => new RueckrufVM(p));
                    });

                // The timestamp is taken after the query has finished, so the print header reports
                // the actual load time.
                this.QueryTimeRueckrufe = DateTime.Now;
                // The collection is replaced instead of being cleared, so bindings receive a new
                // instance with all rows at once.
                this.Positionen = new ObservableCollection<RueckrufVM>(result);
            }
        }

        #endregion
    }
}
