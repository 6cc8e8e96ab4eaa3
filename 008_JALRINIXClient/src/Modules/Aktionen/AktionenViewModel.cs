/*
 * Drives the Aktionen window. It builds commands for the other-Aktionen view, Datendienst export
 * and import, alternatives, favorites, Ekf settings and a model dump. Most of these are enabled
 * only while the session neither prohibits row changes nor loads positions. On the first load it
 * creates one BestellViewModel and two AktionContext objects, a list context and a detail context.
 * A row chosen in the list context is copied to the detail context and the BestellViewModel, and
 * held back while row changes are prohibited. The interaction requests the commands raise are
 * created in OnInitialize, and the session subscription is added on each load and removed on
 * unload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Services;
using JALRINIX.Common.Model;
using JALRINIX.Common.Services;
using JALRINIX.Client.Services.Impl;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.CommonViewModels;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AktionenViewModel : WindowViewModelWithMainMenu<AktionenNotification, AktionenTabViewModel>
    {
        /// <summary>
        /// ExportImportCommand tells the answer apart by comparing the returned button with these
        /// instances.
        /// </summary>
        private static readonly MessageBoxButton ButtonExport = new MessageBoxButton("Exportieren", 'E');
        private static readonly MessageBoxButton ButtonImport = new MessageBoxButton("Importieren", 'I');

        private static readonly List<MessageBoxButton> ButtonsExportImportCancel = new List<MessageBoxButton>
                                                                                   {
                                                                                       ButtonExport,
                                                                                       ButtonImport,
                                                                                       MessageBoxButton.ButtonCancel
                                                                                   };

        private readonly ILoginService _loginService;
        private readonly ILogger _logger;
        private readonly IServiceInteropHelperService _serviceInteropHelperService;
        private readonly IAlternativenService _alternativenService;
        private AktionContext _aktionenListeContext;
        private AktionContext _aktionDetailedContext;
        private BestellViewModel _bestellViewModel;
        public ViewInteractionRequest<AlleKonditionenNotification> AlleKonditionenViewRequest { get; private set; }
        /// <summary>
        /// ShowAndereAktionen as it was just before the other-Aktionen view opened; the view's
        /// Closed handler restores it.
        /// </summary>
        private bool _showAndereAktionenOld;
        private bool _showAndereAktionen;
        public DialogInteractionRequest<EinstellungenAktionenNotification> EinstellungenAktionenViewRequest { get; private set; }
        public DialogInteractionRequest<Confirmation> FavoritenListViewRequest { get; private set; }
        public DialogInteractionRequest<Confirmation> AlternativenListViewRequest { get; private set; }
        public ICommand FavoritenCommand { get; private set; }
        public AsyncDelegateCommand ShowAndereAktionenCommand { get; private set; }
        public ICommand ErfolgskoeffizientCommand { get; private set; }
        public ICommand AlternativenCommand { get; private set; }
        public ICommand ExportImportCommand { get; private set; }
        public ICommand DumpModelCommand { get; private set; }

        /// <summary>
        /// Set to false in OnInitialize and cleared whenever the other-Aktionen view is raised; the
        /// code here only ever sets it to false.
        /// </summary>
        private bool _showCloseAndereAktionen;
        /// <summary>
        /// The interop helper is built here from the logger rather than passed in.
        /// </summary>
        public AktionenViewModel(ILoginService loginService, ILogger logger, IAlternativenService alternativenService)
        {
            _loginService = loginService;
            _logger = logger;
            _serviceInteropHelperService = new ServiceInteropHelperService(_logger);
            _alternativenService = alternativenService;

            // Works as a toggle. If the other-Aktionen view is open, it hides the button flag and
            // closes the view. Otherwise it saves the flag, hides it, marks the session as having
            // the view open, and raises the view with the rows that GetKontraktZeilenWithKP
            // returns for the detail context's current row. Unlike the other commands, it has no
            // enabling condition.
            ShowAndereAktionenCommand = new AsyncDelegateCommand(async () =>
            {
                if (AlleKonditionenViewRequest.IsOpen)
                {
                    ShowAndereAktionen = false;
                    await CloseAndereAktionen();
                }
                else
                {
                    _showAndereAktionenOld = ShowAndereAktionen;
                    ShowAndereAktionen = false;
                    RegionContext.SessionViewModel.AndereAktionenOffen = true;
                    await AlleKonditionenViewRequest.Raise(new AlleKonditionenNotification(this)
                                                           {
                                                               Aktionen = RegionContext.SessionViewModel.GetKontraktZeilenWithKP(RegionContext.SessionViewModel.Kontrakte, AktionDetailedContext.CurrentKontraktZeile)
                                                           });
                }
            });

            // Export is refused while the alternatives service reports any warning: an error is
            // shown and the alternatives dialog opens instead. Import runs only when a file was
            // picked, and it hands over the session's ReloadDataAsyncFire. Cancel falls through
            // both branches and does nothing.
            ExportImportCommand = new AsyncDelegateCommand(async () =>
                                                {
                                                    try
                                                    {
                                                        var result = await ExportImportQuestion();
                                                        if (result == ButtonExport)
                                                        {
                                                            if (_alternativenService.CalculateWarnings().Any())
                                                            {
                                                                await this.ShowMessageBox("Bei den Alternativen sind Warnungen vorhanden.\nDer Export kann erst durchgeführt werden, wenn keine Warnungen mehr vorhanden sind!", MessageType.Error, "Obleza Digital", null, null, null);
                                                                await ShowAlternativen();
                                                            }
                                                            else
                                                            {
                                                                await _serviceInteropHelperService.ExportFavAlt(null, "Datendienst-Export", "both", new ImportParameter());
                                                            }
                                                        }
                                                        else if (result == ButtonImport)
                                                        {
                                                            // A cancelled dialog returns null, which skips the
                                                            // import.
                                                            string fileName = GetImportFileFromDialog();
                                                            if (!fileName.IsNullOrEmpty())
                                                            {
                                                                await _serviceInteropHelperService.ImportDatendienst(RegionContext.SessionViewModel.ReloadDataAsyncFire, "Datendienst-Import", new ImportParameter {datendienstPath = fileName});
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // Covers failures of the question, the warning
                                                        // check, the export and the import alike, with one
                                                        // message for all.
                                                        await this.ShowMessageBox("Beim Importieren/Exportieren des Datendienstes ist ein unerwarteter Fehler aufgetreten.\n", MessageType.Error, "Obleza Digital", null, null, null);
                                                    }
                                                }, () => RegionContext?.SessionViewModel.ProhibitZeileChange == false && RegionContext?.SessionViewModel.IsLoadingPositionen == false)
                            .ObservesProperty(() => RegionContext.SessionViewModel.ProhibitZeileChange)
                            .ObservesProperty(() => RegionContext.SessionViewModel.IsLoadingPositionen);

            // This condition also guards the export/import, favorites, Ekf and dump commands. When
            // RegionContext is null, the ?. yields null, and null == false is false, so the
            // command stays disabled. ObservesProperty re-queries the condition whenever either
            // session flag changes.
            AlternativenCommand = new AsyncDelegateCommand(async () => { await ShowAlternativen(); }
                                                         , () => RegionContext?.SessionViewModel.ProhibitZeileChange == false && RegionContext?.SessionViewModel.IsLoadingPositionen == false)
                .ObservesProperty(() => RegionContext.SessionViewModel.ProhibitZeileChange)
                .ObservesProperty(() => RegionContext.SessionViewModel.IsLoadingPositionen);

            // Positions are refreshed after the favorites dialog returns, whatever was done in it.
            FavoritenCommand = new AsyncDelegateCommand(async () =>
                                     {
                                         await FavoritenListViewRequest.Raise(new Confirmation());
                                         // danach Aktionen neu laden, evtl Favoriten wurden
                                         // geändert
                                         RegionContext.SessionViewModel.RefreshPositionenCommand.Execute();
                                     }, () => RegionContext?.SessionViewModel.ProhibitZeileChange == false && RegionContext?.SessionViewModel.IsLoadingPositionen == false)
                .ObservesProperty(() => RegionContext.SessionViewModel.ProhibitZeileChange)
                .ObservesProperty(() => RegionContext.SessionViewModel.IsLoadingPositionen);

            // Work happens only for a confirmed dialog with changed data, and the refresh starts
            // only after the Ekf recalculation has completed.
            ErfolgskoeffizientCommand = new AsyncDelegateCommand(async () =>
                                              {
                                                  var notification = await EinstellungenAktionenViewRequest.Raise(new EinstellungenAktionenNotification());
                                                  if (notification.Confirmed)
                                                  {
                                                      if (notification.DataChanged)
                                                      {
                                                          await RegionContext.SessionViewModel
                                                                             .RecalcEkfCommand.ExecuteAsync();
                                                          RegionContext.SessionViewModel.RefreshPositionenCommand.Execute();
                                                      }
                                                  }
                                              }, () => RegionContext?.SessionViewModel.ProhibitZeileChange == false && RegionContext?.SessionViewModel.IsLoadingPositionen == false)
                .ObservesProperty(() => RegionContext.SessionViewModel.ProhibitZeileChange)
                .ObservesProperty(() => RegionContext.SessionViewModel.IsLoadingPositionen);

            // The null-conditional chain makes this a no-op when RegionContext or its session is
            // missing.
            DumpModelCommand = new DelegateCommand(() =>
                                                   {
                                                       RegionContext?.SessionViewModel?.DumpModelToClipboard();
                                                   }, () => RegionContext?.SessionViewModel.ProhibitZeileChange == false && RegionContext?.SessionViewModel.IsLoadingPositionen == false)
                .ObservesProperty(() => RegionContext.SessionViewModel.ProhibitZeileChange)
                .ObservesProperty(() => RegionContext.SessionViewModel.IsLoadingPositionen);
        }

        /// <summary>
        /// Shared by AlternativenCommand and the refused-export path.
        /// </summary>
        private async Task ShowAlternativen()
        {
            await AlternativenListViewRequest.Raise(new Confirmation());
        }

        /// <summary>
        /// Any result other than ButtonExport or ButtonImport, including Cancel, leads to no action
        /// in ExportImportCommand.
        /// </summary>
        private async Task<MessageBoxButton> ExportImportQuestion()
        {
            return await this.ShowMessageBox("Datendienst-Daten exportieren oder importieren?", MessageType.Question, "Obleza Digital: Aktionen", ButtonsExportImportCancel, ButtonExport, MessageBoxButton.ButtonCancel);
        }

        /// <summary>
        /// Returns the path only when ShowDialog returns true; false or null gives null.
        /// CheckFileExists and CheckPathExists make the dialog reject paths that do not exist.
        /// </summary>
        private string GetImportFileFromDialog()
        {
            var dlg = new OpenFileDialog
                           {
                               Title = "JALRINIX-Datendienst Datei",
                               CheckFileExists = true,
                               CheckPathExists = true,
                               DefaultExt = "hdt",
                               Filter = "hdt files (*.hdt)|*.hdt",
                               FilterIndex = 2,
                               RestoreDirectory = true,
                               ReadOnlyChecked = true,
                               ShowReadOnly = true
                           };

            var result = dlg.ShowDialog();

            if (result == true)
            {
                return dlg.FileName;
            }

            return null;
        }

        public AktionContext AktionenListeContext
        {
            get => _aktionenListeContext;
            set => SetProperty(ref _aktionenListeContext, value);
        }

        public AktionContext AktionDetailedContext
        {
            get => _aktionDetailedContext;
            set => SetProperty(ref _aktionDetailedContext, value);
        }

        public BestellViewModel BestellViewModel
        {
            get => _bestellViewModel;
            set => SetProperty(ref _bestellViewModel, value);
        }

        public bool ShowAndereAktionen
        {
            get => _showAndereAktionen;
            set => SetProperty(ref _showAndereAktionen, value);
        }
        public bool ShowCloseAndereAktionen
        {
            get => _showCloseAndereAktionen;
            set => SetProperty(ref _showCloseAndereAktionen, value);
        }

        /// <summary>
        /// Any property change of the list context re-announces AktionDetailedContext, but the
        /// current row is copied only while the session allows row changes. A change that arrives
        /// while ProhibitZeileChange is true is applied later, when
        /// SessionViewModelOnPropertyChanged sees that flag turn false.
        /// </summary>
        private void AktionenListeContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(AktionDetailedContext));
            if (!RegionContext.SessionViewModel.ProhibitZeileChange)
            {
                UpdateAktioinenDetailsContext();
            }
        }

        /// <summary>
        /// Requires the objects created on the initial OnLoadContent. The other-Aktionen button is
        /// shown only if CanGetKontraktZeilenWithKP returns true for the new row.
        /// </summary>
        private void UpdateAktioinenDetailsContext()
        {
            BestellViewModel.CurrentKontraktZeile = AktionenListeContext.CurrentKontraktZeile;
            AktionDetailedContext.CurrentKontraktZeile = AktionenListeContext.CurrentKontraktZeile;
            ShowAndereAktionen = RegionContext.SessionViewModel.CanGetKontraktZeilenWithKP(RegionContext.SessionViewModel.Kontrakte, AktionenListeContext.CurrentKontraktZeile);
        }

        /// <summary>
        /// The edit-mode hint depends on AndereAktionenOffen and PlanungInExplicitEditMode, so a
        /// change of either re-announces it. When ProhibitZeileChange turns false, the held-back
        /// row copy is applied.
        /// </summary>
        private void SessionViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AktionenSessionViewModel.AndereAktionenOffen) ||
                e.PropertyName == nameof(AktionenSessionViewModel.PlanungInExplicitEditMode))
            {
                RaisePropertyChanged(nameof(GUIInExplicitEditModeHint));
            }
            else if (e.PropertyName == nameof(AktionenSessionViewModel.ProhibitZeileChange) &&
                     !RegionContext.SessionViewModel.ProhibitZeileChange)
            {
                UpdateAktioinenDetailsContext();
            }
        }

        /// <summary>
        /// Only the list context is watched; the detail context just receives rows. The session
        /// handler is added on every load and removed in OnUnloadContent, so loads and unloads must
        /// come in pairs to avoid duplicate handlers.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            if (initialLoad)
            {
                BestellViewModel = new BestellViewModel(RegionContext.SessionViewModel, _loginService.LoggedInUser);
                AktionenListeContext = new AktionContext(this, BestellViewModel);
                AktionenListeContext.PropertyChanged += AktionenListeContextOnPropertyChanged;
                AktionDetailedContext = new AktionContext(this, BestellViewModel);

                AktionenListeContext.RegionContext = RegionContext;
                AktionDetailedContext.RegionContext = RegionContext;
            }
            RegionContext.SessionViewModel.PropertyChanged += SessionViewModelOnPropertyChanged;
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();
            RegionContext.SessionViewModel.PropertyChanged -= SessionViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Closing the other-Aktionen view restores the saved button flag and clears
        /// AndereAktionenOffen. Favorites and alternatives use KeepOpenStrategy, and the other two
        /// requests use CloseViewStrategy.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _showCloseAndereAktionen = false;
            AlleKonditionenViewRequest = new ViewInteractionRequest<AlleKonditionenNotification>(new CloseViewStrategy());
            AlleKonditionenViewRequest.Closed += (sender, args) =>
                                                 {
                                                     ShowAndereAktionen = _showAndereAktionenOld;
                                                     RegionContext.SessionViewModel.AndereAktionenOffen = false;
                                                 };
            AlleKonditionenViewRequest.Raised += (sender, args) =>
                                                 {
                                                     if (ShowCloseAndereAktionen)
                                                     {
                                                         ShowCloseAndereAktionen = false;
                                                     }
                                                 };

            EinstellungenAktionenViewRequest = new DialogInteractionRequest<EinstellungenAktionenNotification>(new CloseViewStrategy());
            FavoritenListViewRequest = new DialogInteractionRequest<Confirmation>(new KeepOpenStrategy());
            AlternativenListViewRequest = new DialogInteractionRequest<Confirmation>(new KeepOpenStrategy());
        }

        /// <summary>
        /// Queried from the login service on each read; no change notification is raised for it.
        /// </summary>
        public bool CanOpenIsSuperuser
        {
            get => _loginService.GetIsBridalinUser();
        }

        /// <summary>
        /// The explicit-edit-mode message wins when both flags are set; with neither set, the hint
        /// is an empty string.
        /// </summary>
        public string GUIInExplicitEditModeHint
        {
            get
            {
                var currentSessionViewModel = RegionContext.SessionViewModel;
                var suffix = ",\nbevor Sie mit anderen Positionen fortfahren.";
                if (currentSessionViewModel.PlanungInExplicitEditMode)
                {
                    return "Bitte bestätigen Sie die eingegebene Menge mit OK" + suffix;
                }

                if (currentSessionViewModel.AndereAktionenOffen)
                {
                    return "Bitte schließen Sie \"Andere Aktionen\"" + suffix;
                }

                return "";
            }
        }

        /// <summary>
        /// Clears AndereAktionenOffen directly after closing, besides what the Closed handler does.
        /// </summary>
        public async Task CloseAndereAktionen()
        {
            await AlleKonditionenViewRequest.Close();
            RegionContext.SessionViewModel.AndereAktionenOffen = false;
        }
    }
}
