/*
 * Holds the Fibu export screen's list of FibuExportVM positions and its export, undo-export and
 * remark commands, and publishes its breadcrumb on initialization and on each navigation.
 * LoadPositionen runs a supplier delegate on a worker thread. For each Beleg it fills in the
 * distribution channel name and export flag from the Fibu parameters, then replaces Positionen
 * while IsLoadingPositionen is set. LoadPositionenReloadByPK refreshes only the given keys and
 * merges the results into the current list. Undoing an export asks for confirmation, passes copies
 * of the selected records with a timestamp and the user to the export service, and reloads.
 */
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Controls.Dialogs;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;
using QUAVABEX.Disposable;
using QUAVABEX.DataModel;
using JALRINIX.Client.Services;
using System.Collections.Concurrent;
using static JALRINIX.Common.Services.Impl.DocumentHelperService;

namespace JALRINIX.Client.Modules.FibuExport
{
    public class FibuExportViewModel : WindowViewModelWithDocuments<Confirmation, IWindowViewModel, FibuExportVM, FibuExportBelegVM>
    {
        #region Fields

        private readonly IEinstellungenService _einstellungenService;

        private readonly ILoginService _loginService;

        /// <summary>
        /// Four helper instances, one per ZuordnungsTyp, each resolved in the constructor with its
        /// own typ value.
        /// </summary>
        private readonly IDocumentHelperService _dokumentHelperService;
        private readonly IDocumentHelperService _dokumentHelperServiceTL;
        private readonly IDocumentHelperService _dokumentHelperServiceRechnung;
        private readonly IDocumentHelperService _dokumentHelperServiceGsLs;
        private readonly IFibuExportService _fibuExportService;
        private readonly ILogger _Logger;
        private readonly IBelegSummenService _belegSummenService;
        private readonly IDokumentDao _dokumentDao;
        private readonly IDokumentDBInfoDao _dokDBInfoDao;
        private readonly IBelegDao _belegDao;
        private readonly ISystemFileService _systemFileService;
        private readonly DispatcherTimer _activePositionTimer;
        private readonly IFibuExportMailService _fibuExportMailService;

        #endregion Fields

        #region Properties

        public ICommand ExportCommand { get; private set; }

        public ICommand ExportAufhebenCommand { get; private set; }

        public ICommand BemerkungCommand { get; private set; }

        /// <summary>
        /// InteractionRequest für das Bemerkungsfenster
        /// </summary>
        public DialogInteractionRequest<BemerkungNotification> BemerkungViewRequest { get; private set; }

        /// <summary>
        /// Sets the breadcrumb again whenever navigation returns to this view, not only at
        /// initialization.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            UpdateBreadcrumb();
        }
        #endregion Properties
        protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected override void LoadDokumente()
        {
        }

        protected override (bool, int?) GetActiveKopfId()
        {
            return (default, default);
        }

        #region Constructor

        public FibuExportViewModel(IEinstellungenService einstellungenService, ILogger logger, IUnityContainer container, ILoginService loginService, IFibuExportService fibuExportService, IBelegSummenService belegSummenService, ISystemFileService systemFileService, IDokumentDBInfoDao dokDBInfoDao, IBelegDao belegDao, IDokumentDao dokumentDao, IFibuExportMailService fibuExportMailService)
        {

            _activePositionTimer = new DispatcherTimer();

            _einstellungenService = einstellungenService;
            _loginService = loginService;
            _fibuExportService = fibuExportService;
            _belegSummenService = belegSummenService;
            _systemFileService = systemFileService;


            _Logger = logger;

            // Each Resolve supplies a different value for the constructor parameter named typ, so
            // the container builds a separate helper per assignment type; the override only
            // applies if the implementation's constructor has a parameter with exactly that name.
            _dokumentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", ZuordnungsTyp.FileShareRecycling));
            _dokumentHelperServiceRechnung = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", ZuordnungsTyp.Rechnung));
            _dokumentHelperServiceTL = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", ZuordnungsTyp.Tourenliste));
            _dokumentHelperServiceGsLs = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", ZuordnungsTyp.Lieferschein));


            _dokDBInfoDao = dokDBInfoDao;
            _belegDao = belegDao;
            _dokumentDao = dokumentDao;
            _fibuExportMailService = fibuExportMailService;
        }

        #endregion Constructor

        #region Initialize

        protected override void OnInitialize()
        {
            base.OnInitialize();

            #region InteractionRequest

            EinstellungenViewRequest = new DialogInteractionRequest<Einstellungen.EinstellungenNotification>(new KeepOpenStrategy());
            BemerkungViewRequest = new DialogInteractionRequest<BemerkungNotification>(new CloseViewStrategy());

            #endregion InteractionRequest

            // Starts with an empty collection, so bindings have a non-null source before the first
            // load replaces it.
            Positionen = new ObservableCollection<FibuExportVM>();
            #region Command's

            // ObservesProperty raises CanExecuteChanged when ActivePosition changes, so the button
            // state is requeried on every change of the active row.
            ExportCommand = 
                new AsyncDelegateCommand(ExportExecute, ExportCanExecute)
                .ObservesProperty(() => ActivePosition);

            // Also observes SelectedOrActivePositionen, because ExportAufhebenCanExecute judges
            // the whole selection, not only the active row.
            ExportAufhebenCommand =
                new AsyncDelegateCommand(ExportAufhebenExecute, ExportAufhebenCanExecute)
                .ObservesProperty(() => ActivePosition)
                .ObservesProperty(() => SelectedOrActivePositionen);

            BemerkungCommand =
                new AsyncDelegateCommand(ShowBemerkungExecute, ShowBemerkungCanExecute)
                .ObservesProperty(() => ActivePosition);
            #endregion Command's
            UpdateBreadcrumb();
        }

        #endregion Initialize

        #region OnLoadContent

        /// <summary>
        /// The override is void, so the await only orders ReloadData after the base call; the
        /// caller does not wait for the reload to finish.
        /// </summary>
        protected override async void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            await ReloadData();
        }

        private void UpdateBreadcrumb()
        {
            EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(new BreadcrumbStatus
            {
                Breadcrumb = new[] { "Lieferung / Rechnung", "Fibu-Export" },
                ShowHome = true,
            });
        }
        #endregion OnLoadContent

        #region Commands

        #region ExportCommand

        /// <summary>
        /// CanExecute für den ExportCommand
        /// </summary>
        /// <returns>true = Export kann ausgeführt werden</returns>
        private bool ExportCanExecute()
        {
            return false;
        }

        /// <summary>
        /// Execute für den ExportCommand
        /// </summary>
        private async Task ExportExecute()
        {
        }

        #endregion ExportCommand

        #region ExportAufhebenCommand

        /// <summary>
        /// CanExecute für den ExportAufhebenCommand
        /// </summary>
        /// <returns>true = ExportAufheben kann ausgeführt werden</returns>
        private bool ExportAufhebenCanExecute()
        {
            try
            {
                // True only if the selection is non-null, every element's exact type is
                // FibuExportVM (a subclass fails the GetType check), there is at least one
                // element, and every element has status Importiert. For example, two selected rows
                // with one not Importiert gives false. The type check runs before Cast, so Cast
                // does not meet a foreign element.
                return SelectedOrActivePositionen != null && SelectedOrActivePositionen.All(o => o.GetType() == typeof(FibuExportVM)) && SelectedOrActivePositionen.Length > 0 && SelectedOrActivePositionen.Cast<FibuExportVM>().All(p => p.Status == FibuExportStatusEnum.Importiert);
            }
            catch (Exception e)
            {
                // Any exception is logged and treated as not executable, so the command binding
                // never sees an error from this check.
                Logger.LogError(e, "Fehler beim überprüfen ob ExportAufheben ausgeführt werden kann.");
                return false;
            }
        }

        /// <summary>
        /// Execute für den ExportAufhebenCommand
        /// </summary>
        private async Task ExportAufhebenExecute()
        {
            // Only an explicit Yes continues; No, the default button, or any other result returns
            // without changing anything.
            if (await this.ShowMessageBox("Sind Sie sicher, dass sie den Export aufheben wollen?", MessageType.Question, "Obleza Digital", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo) != MessageBoxButton.ButtonYes)
            {
                return;
            }
            // The selection is read after the dialog, so it reflects what was selected when the
            // user confirmed.
            var fibuExportVMs = SelectedOrActivePositionen?.Cast<FibuExportVM>().ToList();
            if(fibuExportVMs != null)
            {
                 var now = DateTime.Now;
                 var user = _loginService.LoggedInUser;
                // A Copy() of each poco is passed, with one shared timestamp and the logged-in
                // user for all selected records.
                _fibuExportService.FibuExportAufheben(fibuExportVMs.Select(r => r.Poco.Copy()), now, user);
            }

            // Reloads even when the selection was null, so the list shows the current state either
            // way.
            await ReloadData();
        }

        #endregion ExportAufhebenCommand

        #region BemerkungCommand

        /// <summary>
        /// CanExecute für den BemerkungCommand
        /// </summary>
        /// <returns>true = Bemerkung kann ausgeführt werden</returns>
        private bool ShowBemerkungCanExecute()
        {
            return false;
        }

        /// <summary>
        /// Execute für den BemerkungCommand
        /// </summary>
        private Task ShowBemerkungExecute()
        {
            return Task.CompletedTask;
        }

        #endregion BemerkungCommand

        #endregion Commands

        #region Methods

        protected override async Task ReloadData()
        {
            await base.ReloadData();
        }

        /// <summary>
        /// Looks up each given key with FindByPkEager. Positions whose lookup returns null are
        /// dropped, found records replace the position with the same key, and all others stay as
        /// they are. A key not already in the list is not added. Example: old list A, B, C and keys
        /// B, C, where B is no longer found and C is found, yields A and a fresh C.
        /// </summary>
        private Task LoadPositionenReloadByPK(params FibuExportPoco[] primaryKeys)
        {
            // Captured before the worker runs, so the merge works against the list as it was at
            // call time, even if Positionen is replaced meanwhile.
            var oldPositions = Positionen;

            return LoadPositionen(true, () =>
            {
                var newPositions = new List<FibuExportVM>();

                var removedPks = new List<FibuExportPoco>();

                // Runs inside LoadPositionen's Task.Run, so these service lookups happen off the
                // calling thread.
                foreach (var pk in primaryKeys)
                {
                    var tourRecord =
                        _fibuExportService.FindByPkEager(pk);

                    if (tourRecord == null)
                    {
                        removedPks.Add(pk);
                    }
                    else
                    {
                        newPositions.Add(new FibuExportVM(tourRecord));
                    }
                }

                //Positionen die nicht veraendert wurden, koennten noch geloest worden sein --> ersetze vm bei Kollision
                return oldPositions.Where(
                    a =>
                        !removedPks.Contains(a.Poco, FibuExportPoco.KeyEqComparer))
                        .Select(a => newPositions.SingleOrDefault(n => FibuExportPoco.CompareKey(n.Poco, a.Poco) == 0) ?? a).ToList();
            });
        }

        private async Task LoadPositionen(bool selectFirst, Func<List<FibuExportVM>> getFibuExportVMs)
        {
            // Sets IsLoadingPositionen on entry and clears it when the using block ends, around
            // both the worker step and the assignment.
            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true,
                                         () => IsLoadingPositionen = false))
            {
                var fibuExportVMs = await Task.Run(() =>
                {
                    var loadedVMs = getFibuExportVMs();

                    // Fetched once per load and reused for every Beleg of every position.
                    var fibuParameter = _einstellungenService.GetFibuParameter();

                    foreach (var exportVM in loadedVMs)
                    {
                        foreach (var fibuExportBelegVm in exportVM.Belege)
                        {
                            // Single throws unless exactly one Fibu parameter matches the Beleg's
                            // RekoLieferant by key, so a supplier with zero or several entries
                            // aborts the whole load; the next line repeats the same lookup for
                            // ExportAktiv.
                            fibuExportBelegVm.Vertriebsweg = fibuParameter.Single(fp => fibuExportBelegVm.Poco.Beleg.RekoLieferant.EqualsKey(fp.Vertriebsweg)).Vertriebsweg.Name;
                            fibuExportBelegVm.ExportAktiv = fibuParameter.Single(fp => fibuExportBelegVm.Poco.Beleg.RekoLieferant.EqualsKey(fp.Vertriebsweg)).ExportAktiv;
                            // Back-reference from each Beleg view model to the position that owns
                            // it.
                            fibuExportBelegVm.KopfFull = exportVM;
                        }
                    }

                    return loadedVMs;
                });

                // A new collection is assigned rather than changing the old one, so bindings see a
                // single property change; this runs after the await, on the context that started
                // the load.
                Positionen = new ObservableCollection<FibuExportVM>(fibuExportVMs);
            }
        }

        /// <summary>
        /// Forwards document collection changes to the overridable
        /// HandleDokumenteCollectionChanged.
        /// </summary>
        private void _Dokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HandleDokumenteCollectionChanged(e);
        }

        #endregion Methods
    }
}
