/*
 * Drives the start page: an agenda list of AgendaVM rows with commands to create, edit, delete,
 * close and reopen entries or run their attached actions, plus module buttons that show counts and
 * warnings for other areas. ReloadData fetches the full agenda and then, in parallel, the button
 * counts, while LoadPositionenReloadByPK refreshes only the rows an action touched, one call at a
 * time behind a semaphore. Running actions groups the selected rows by ActionName and sends each
 * group through a name-keyed handler table in ExecuteAgendaInternal, whose message pairs
 * AgendaDurchfuehrenCommandExecute merges into one error box. Demo data import and reset react to
 * aggregator events, and the reset command imports eight numbered scenarios from a fixed
 * directory. OnInitialize must run before any command or interaction request exists, and
 * OnDeinitialize removes what it subscribed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.Text;
using QUAVABEX.Collections;
using QUAVABEX.Disposable;
using QUAVABEX.DataModel;
using QUAVABEX.Logging;
using QUAVABEX.Threading;
using QUAVABEX.Tools;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Aktionen;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Filter;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Client.Services;
using JALRINIX.Client.Services.Impl;
using JALRINIX.Client.App_;
using JALRINIX.Client.App_.Events;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Services;
using Microsoft.Extensions.Logging;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using ScanDAL;
using Unity;
using Unity.Interception.Utilities;
using Unity.Resolution;

namespace JALRINIX.Client.Modules.StartPage
{
	/// <summary>
	/// ActivePosition, SelectedPositionen, IsLoadingPositionen, IsFiltered, FilterApplied,
	/// Dokumente, EventAggregator, CurrentDispatcher and ShowMessageBox are used here but not
	/// declared in this class, so they come from the base type.
	/// </summary>
	public class StartPageViewModel : WindowViewModelWithDocuments<Confirmation, IWindowViewModel, AgendaVM, IIdentifyVM>
	{
		/// <summary>
		/// Injected services. _dokumentHelperService and _serviceInteropHelperService are not
		/// passed in; the constructor creates them.
		/// </summary>
		private readonly IEinstellungenService _einstellungenService;
		private readonly IAgendaService _agendaService;
		private readonly IDocumentHelperService _dokumentHelperService;
		private readonly IServiceInteropHelperService _serviceInteropHelperService;
		private readonly ILoginService _loginService;
		private readonly IRetoureService _retoureService;
		private readonly IEvidenzMailService _evidenzMailService;
		private readonly IFeatureService _featureService;
		private readonly IRueckrufService _rueckrufeService;
		private readonly IRueckstandService _rueckstandService;
		private readonly IRechnungskontrolleService _rechnungskontrolleService;
		private readonly IFibuExportService _fibuExportService;
		private readonly IFibuExportMailService _fibuExportMailService;
		private readonly IEvidenzService _evidenzService;
		private readonly IAktionenService _aktionenService;
		private readonly ISystemFileService _systemFileService;

		public ICommand AgendaEintragErstellenCommand { get; private set; }

		public ICommand AgendaEintragBearbeitenCommand { get; private set; }

		public ICommand AgendaEintragLoeschenCommand { get; private set; }

		public ICommand AgendaEintragErledigenCommand { get; private set; }

		public ICommand AgendaEintragErledigenAufhebenCommand { get; private set; }

		public ICommand AgendaEintragExecForPosCommand { get; private set; }

		public ICommand AgendaDurchfuehrenCommand { get; private set; }

		public ICommand ResetTestdatenCommand { get; private set; }

		/// <summary>
		/// Freigabe and Erledigen return the same command objects, so binding either name runs the
		/// same handler with the same CanExecute.
		/// </summary>
		public ICommand FreigabeCommand => AgendaEintragErledigenCommand;

		public ICommand FreigabeAufhebenCommand => AgendaEintragErledigenAufhebenCommand;

		public ICommand FreigabeOrAufhebenCommand => null;

		/// <summary>
		/// The interaction requests below stay null until OnInitialize assigns them; the module
		/// button actions built in the constructor read them only when a button is clicked.
		/// </summary>
		public ViewInteractionRequest<RechnungskontrolleNotification> RechnungskontrolleViewRequest { get; private set; }

		public ViewInteractionRequest<Confirmation> ArchiveViewRequest { get; private set; }

		public ViewInteractionRequest<Confirmation> FibuExportViewRequest { get; private set; }

		public ViewInteractionRequest<Confirmation> OffeneLieferungenViewRequest { get; private set; }

		public ViewInteractionRequest<AktionenNotification> AktionenViewRequest { get; private set; }

		public ViewInteractionRequest<Confirmation> RueckrufeViewRequest { get; private set; }

		public DialogInteractionRequest<AgendaNotification> AgendaErstellenViewRequest { get; private set; }

		public DialogInteractionRequest<AgendaNotification> AgendaBearbeitenViewRequest { get; private set; }

		/// <summary>
		/// Backing list for Agenda. Code that changes rows assigns a new List so SetProperty sees a
		/// new reference and raises change notification; changing this list in place alone does not
		/// notify.
		/// </summary>
		private List<AgendaVM> _agenda;
		/// <summary>
		/// Read once in OnInitialize from Fixwerte and never re-read, so its value holds for the
		/// life of this instance.
		/// </summary>
		private bool _canResetTestdata;
		private int _statusAgendaFilter;

		public List<AgendaVM> Agenda
		{
			get => _agenda;
			set => SetProperty(ref _agenda, value);
		}

		public bool IsDialog => false;

		public ModulButtonViewModel Rechnungskontrolle { get; }

		public ModulButtonViewModel Archive { get; }

		public ModulButtonViewModel FibuExport { get; }

		public ModulButtonViewModel OffeneLieferungen { get; }

		/// <summary>
		/// OnLoadContent walks RekoModules, ServiceModules and InfoModules to give each button the
		/// logged-in user, so a button that is in none of them never gets a user.
		/// </summary>
		public ImmutableList<ModulButtonViewModel> RekoModules { get; }

		public ModulButtonViewModel Aktionen { get; }

		public ImmutableList<ModulButtonViewModel> ServiceModules { get; }

		public ModulButtonViewModel Rueckrufe { get; }

		public ImmutableList<ModulButtonViewModel> InfoModules { get; }

		/// <summary>
		/// Last error list from LoadFibuExport; only whether it is empty is used, to set the
		/// FibuExport warning flag.
		/// </summary>
		private List<string> _fibuParameterErrorList;

		/// <summary>
		/// Lets only one LoadPositionenReloadByPK run at a time, so two fire-and-forget refreshes
		/// cannot start from the same old list and overwrite each other's rows.
		/// </summary>
		private readonly SemaphoreSlim _reloadByPkLock = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Folder for the scenario 1 to 8 imports in DemoDataChange; BrowseToData replaces it with
		/// the folder of a chosen file, which later imports in this instance then use.
		/// </summary>
		private string _filePath = @"C:\Temp\HD.Demodaten";

		public StartPageViewModel(
			IEinstellungenService einstellungenService,
			IAgendaService agendaService,
			ILoginService loginService,
			IRetoureService retoureService,
			IEvidenzMailService evidenzMailService,
			IUnityContainer container,
			IFeatureService featureService,
			IRueckrufService rueckrufeService,
			IRueckstandService rueckstandService,
			IRechnungskontrolleService rechnungskontrolleService,
			IFibuExportService fibuExportService,
			IFibuExportMailService fibuExportMailService,
			IEvidenzService evidenzService,
			IAktionenService aktionenService,
			ISystemFileService systemFileService)
		{
			_einstellungenService = einstellungenService;
			_agendaService = agendaService;
			_loginService = loginService;
			_retoureService = retoureService;
			_evidenzMailService = evidenzMailService;
			_featureService = featureService;
			_rueckrufeService = rueckrufeService;
			_rueckstandService = rueckstandService;
			_rechnungskontrolleService = rechnungskontrolleService;
			_fibuExportService = fibuExportService;
			_fibuExportMailService = fibuExportMailService;
			_evidenzService = evidenzService;
			_aktionenService = aktionenService;
			_systemFileService = systemFileService;
			// Resolved with a parameter override so the helper is built for the Agenda assignment
			// type.
			_dokumentHelperService = container.Resolve<IDocumentHelperService>(new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Agenda));
			// Built with the Logger available at this point; it gets its event aggregator only
			// later, in OnInitialize.
			_serviceInteropHelperService = new ServiceInteropHelperService(Logger);

			// The returned model is discarded here; LoadRechnungskontrolle calls the same method
			// again and uses its result.
			_einstellungenService.GetArchiveTreeModel(false);

			// Each button receives the action run on click. IsFeatureEnabled is computed once in
			// this constructor; SettingsChanged only reloads data, so a later change to a feature
			// flag or setting does not update it.
			Rechnungskontrolle = new ModulButtonViewModel(() => RechnungskontrolleViewRequest.Raise(new RechnungskontrolleNotification { RekoLieferant = null }))
			{
				IsFeatureEnabled = true,
				Bezeichnung = "Rechnungskontrolle",
				AutomationId = "RechnungskontrolleButton",
				HasAccessFunc = u => u.HasAccessRechnungskontrolle,
				HasWarnings = null
			};

			Archive = new ModulButtonViewModel(() => ArchiveViewRequest.Raise(new Confirmation()))
			{
				IsFeatureEnabled = _featureService.IsEnabled(FeatureFlag.DocArchive),
				Bezeichnung = "Archiv",
				AutomationId = "ArchiveButton",
				HasAccessFunc = u => u.HasAccessArchive,
			};

			FibuExport = new ModulButtonViewModel(() => FibuExportViewRequest.Raise(new Confirmation()))
			{
				// Needs both the feature flag and the FibuExportAktiv setting; ReloadData loads
				// the Fibu count only when this is true.
				IsFeatureEnabled = _featureService.IsEnabled(FeatureFlag.FibuExport) && _einstellungenService.GetEinstellungen().FibuExportAktiv,
				Bezeichnung = "Fibu-Export",
				AutomationId = "FibuExportButton",
				HasAccessFunc = u => u.HasAccessRechnungskontrolle,
			};

			OffeneLieferungen = new ModulButtonViewModel(() => OffeneLieferungenViewRequest.Raise(new Confirmation()))
			{
				IsFeatureEnabled = _featureService.IsEnabled(FeatureFlag.OffeneLieferungen),
				Bezeichnung = "Offene Lieferungen",
				AutomationId = "OffeneLieferungenButton",
				HasAccessFunc = u => u.HasAccessRueckstaende,
			};

			// Order of this list is the order OnLoadContent visits the buttons.
			RekoModules = new List<ModulButtonViewModel>
			{
				Rechnungskontrolle,
				Archive,
				FibuExport,
				OffeneLieferungen,
			}.ToImmutableList();

			Aktionen = new ModulButtonViewModel(() => AktionenViewRequest.Raise(new AktionenNotification()))
			{
				// Enabled when the feature is on and either the setting is active or the logged-in
				// user is a Bridalin user.
				IsFeatureEnabled = _featureService.IsEnabled(FeatureFlag.Aktionen) && (_einstellungenService.GetEinstellungen().AktionenAktiv || _loginService.GetIsBridalinUser()),
				Bezeichnung = "Aktionen",
				AutomationId = "AktionenButton",
				HasAccessFunc = u => u.HasAccessAktionen,
			};

			ServiceModules = new List<ModulButtonViewModel>
			{
				Aktionen,
			}.ToImmutableList();

			Rueckrufe = new ModulButtonViewModel(() => RueckrufeViewRequest.Raise(new Confirmation()))
			{
				IsFeatureEnabled = _featureService.IsEnabled(FeatureFlag.Rueckrufe),
				Bezeichnung = "Rückrufe",
				AutomationId = "RueckrufeButton",
				HasAccessFunc = u => u.HasAccessRueckrufe,
			};

			InfoModules = new List<ModulButtonViewModel>
			{
				Rueckrufe,
			}.ToImmutableList();
		}

		/// <summary>
		/// Makes a command parameter the single active and selected row. A null parameter or one
		/// that is not an AgendaVM leaves the current selection as it is, so the calling command
		/// then acts on whatever is already selected.
		/// </summary>
		protected void ChangePosition(object position)
		{
			if (position != null)
			{
				if (position is AgendaVM agenda)
				{
					ActivePosition = agenda;
					SelectedPositionen = new object[] { agenda};
				}
			}
		}

		/// <summary>
		/// Starts true so the page shows its loading state before the first ReloadData has
		/// finished.
		/// </summary>
		private bool _isLoadingAllData = true;
		public bool IsLoadingAllData
		{
			get => _isLoadingAllData;
			protected set
			{
				if (_isLoadingAllData != value)
				{
					_isLoadingAllData = value;
					if (_isLoadingAllData)
					{
						// Bestimmte Meldungen bekommen wir beim Start (IsLoadingAllData ist dann erstmal true)
						// aber wenn die Rückmeldung schnell genug ist, dann verschwindet die Wartemeldung schon
						// etwas verzögert, damit man sie wenigstens kurz zu sehen bekommt.
						// Allerdings muss man dafür am Ende IsLoadingAllData = false setzen!
						CurrentDispatcher.Invoke(async () => { await Task.Delay(50); RaisePropertyChanged(); }, DispatcherPriority.Loaded);
					}
					else
						RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Shown or hidden by the settings service; whether the command is enabled is a separate
		/// check in CanExecuteResetTestdaten.
		/// </summary>
		public bool ShowResetTestdaten => _einstellungenService.CanImportDemodata();

		/// <summary>
		/// OnPropertyChanged raises this again whenever either loading flag changes, so the text
		/// follows CanExecuteResetTestdaten.
		/// </summary>
		public string ResetTestdatenTooltip
		{
			get
			{
				if (!CanExecuteResetTestdaten())
                {
					return "Aktiv nur mit Registry-Key 'TestdatenZuruecksetzen' = 1\nund wenn der Hauptbildschirm fertig geladen ist!";
                }
				return "Löscht die Datenbank und lädt die Testdaten neu";
            }
		}

		/// <summary>
		/// Creates the interaction requests and commands; constructor button actions and all
		/// command bindings depend on them, so nothing that raises a request may run before this
		/// method.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Subscribes to its own notifications only to forward loading-flag changes to
			// ResetTestdatenTooltip; OnDeinitialize removes it again.
			PropertyChanged += OnPropertyChanged;

			RechnungskontrolleViewRequest = new ViewInteractionRequest<RechnungskontrolleNotification>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			ArchiveViewRequest = new ViewInteractionRequest<Confirmation>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			FibuExportViewRequest = new ViewInteractionRequest<Confirmation>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			OffeneLieferungenViewRequest = new ViewInteractionRequest<Confirmation>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			AktionenViewRequest = new ViewInteractionRequest<AktionenNotification>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			RueckrufeViewRequest = new ViewInteractionRequest<Confirmation>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			// The settings dialog uses KeepOpenStrategy while all other requests here use
			// CloseViewStrategy.
			EinstellungenViewRequest = new DialogInteractionRequest<Einstellungen.EinstellungenNotification>(new QUAVABEX.UI.Base.CloseStrategies.KeepOpenStrategy());
			AgendaErstellenViewRequest = new DialogInteractionRequest<AgendaNotification>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());
			AgendaBearbeitenViewRequest = new DialogInteractionRequest<AgendaNotification>(new QUAVABEX.UI.Base.CloseStrategies.CloseViewStrategy());

			// ObservesProperty makes a command re-query CanExecute when that property raises
			// change notification; state read by CanExecute that is not observed, such as row
			// status, does not refresh it on its own.
			AgendaEintragErstellenCommand = new AsyncDelegateCommand(ExecuteAgendaEintragErstellen, () => true);
			AgendaEintragBearbeitenCommand = new AsyncDelegateCommand(ExecuteAgendaEintragBearbeiten, CanExecuteAgendaEintragBearbeiten)
				.ObservesProperty(() => ActivePosition);
			AgendaEintragLoeschenCommand = new AsyncDelegateCommand(ExecuteAgendaEintragLoeschen, CanExecuteAgendaEintragLoeschen)
				.ObservesProperty(() => ActivePosition);
			// The AgendaVM parameter may be null; then ChangePosition leaves the selection and the
			// command acts on SelectedPositionen.
			AgendaEintragErledigenCommand = new AsyncDelegateCommand<AgendaVM>(ExecuteAgendaEintragErledigen, CanExecuteAgendaEintragErledigen)
				.ObservesProperty(() => ActivePosition)
				.ObservesProperty(() => SelectedPositionen);
			AgendaEintragErledigenAufhebenCommand = new AsyncDelegateCommand<AgendaVM>(ExecuteAgendaEintragErledigenAufheben, CanExecuteAgendaEintragErledigenAufheben)
				.ObservesProperty(() => ActivePosition)
				.ObservesProperty(() => SelectedPositionen);
			// Typed object because ExecuteAgenda and CanExecuteAgenda accept null, a row, or any
			// other bound value.
			AgendaEintragExecForPosCommand = new AsyncDelegateCommand<object>(ExecuteAgenda, CanExecuteAgenda)
				.ObservesProperty(() => SelectedPositionen);

			_canResetTestdata = Fixwerte.CanResetTestdata();
			// Also observes both loading flags, so the reset is disabled while any reload runs and
			// re-enabled when it ends.
			ResetTestdatenCommand = new AsyncDelegateCommand(ExecuteResetTestdaten, CanExecuteResetTestdaten)
				.ObservesProperty(() => IsLoadingAllData)
				.ObservesProperty(() => IsLoadingPositionen);

			AgendaDurchfuehrenCommand = new AsyncDelegateCommand(AgendaDurchfuehrenCommandExecute, AgendaDurchfuehrenCommandCanExecute).ObservesProperty(() => SelectedPositionen);

			// The handlers are async void methods that catch their own errors where they import or
			// reset.
			EventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(SettingsChanged);
			EventAggregator.GetEvent<DemoDataEvent>().Subscribe(DemoDataChange);
			EventAggregator.GetEvent<ResetDataEvent>().Subscribe(ResetData);

			// Hands the aggregator to the helper built in the constructor, which had none until
			// this call.
			_serviceInteropHelperService.SetEventAggregator(EventAggregator);
		}

		/// <summary>
		/// Only the two loading flags matter here, because CanExecuteResetTestdaten reads them and
		/// the tooltip text depends on it.
		/// </summary>
		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if ((e.PropertyName == nameof(IsLoadingAllData))
				|| (e.PropertyName == nameof(IsLoadingPositionen)))
			{
				RaisePropertyChanged(nameof(ResetTestdatenTooltip));
			}
		}

		/// <summary>
		/// False while either load runs, so a reset cannot start during a reload; false for the
		/// whole session if the Fixwerte check failed at initialisation.
		/// </summary>
		private bool CanExecuteResetTestdaten() => _canResetTestdata && !IsLoadingAllData && !IsLoadingPositionen;

		/// <summary>
		/// Unsubscribes the same method delegates that OnInitialize subscribed, then removes the
		/// self-subscription before the base teardown.
		/// </summary>
		protected override void OnDeinitialize()
		{
			EventAggregator.GetEvent<SettingsChangedEvent>().Unsubscribe(SettingsChanged);
			EventAggregator.GetEvent<DemoDataEvent>().Unsubscribe(DemoDataChange);
			EventAggregator.GetEvent<ResetDataEvent>().Unsubscribe(ResetData);

			PropertyChanged -= OnPropertyChanged;

			base.OnDeinitialize();
		}

		/// <summary>
		/// Shows a placeholder row with Id 0 at the top while the create dialog is open, reloads
		/// afterwards, and on confirm selects the one id that was not there before.
		/// </summary>
		private async Task ExecuteAgendaEintragErstellen()
		{
			// Clears the text search and status filter so the placeholder and the created row are
			// not hidden.
			SearchTextAgenda = string.Empty;
			StatusAgendaFilter = (int)SearchAgendaStatus.Alle;

			// Erstelle einen Speicher von der alten Liste, wenn man abbricht muss man die wiederherstellen!
			var tAgenda = new List<AgendaVM>(Agenda);
			// Inserts into the current list, then wraps it in a new List so SetProperty sees a new
			// reference and the view shows the placeholder.
			Agenda.Insert(0, new AgendaVM { Datum = DateTime.Today });
			Agenda = new List<AgendaVM>(Agenda);
			// Finds the placeholder by Id 0; SingleOrDefault returns null when no row matches.
			ActivePosition = Agenda?.Where(ag => ag.Id == 0).SingleOrDefault();
			SelectedPositionen = new object[] { ActivePosition };
			// The dialog edits a fresh AgendaPoco whose status is manually created and marked as
			// having an action to run.
			var agendaNotification = await AgendaErstellenViewRequest.Raise(new AgendaNotification { AgendaEintrag = new AgendaPoco() { Status = AgendaStatus.ISMANUALCREATED.ChangeToCanExecuteAction() }, IsAufgabeEnabled = true, IsReadonly = false });

			// Reloads whether the dialog was confirmed or cancelled; the rebuilt list replaces the
			// one holding the placeholder.
			await ReloadData();
			if (agendaNotification.Confirmed)
			{
				// Im DataModel muss die erstellte Agenda markiert werden!
				var tVMAgendaIDs = tAgenda?.Select(ag => ag.Id);
				// Example: ids [3, 5] before and [3, 5, 8] after reload give Except = [8], so row
				// 8 becomes active and selected. If no new id appears, FirstOrDefault yields 0 and
				// only a row with Id 0 would match.
				var newAgendaIDs = Agenda?.Select(ag => ag.Id);
				int? diffID = newAgendaIDs?.Except(tVMAgendaIDs).FirstOrDefault();

				ActivePosition = Agenda?.Where(ag => ag.Id == diffID).FirstOrDefault();

				if (ActivePosition != null)
				{
					SelectedPositionen = new object[] { ActivePosition };
				}
			}
		}

		/// <summary>
		/// Edits a deep copy, so cancelling leaves the row's Poco unchanged; only a confirmed
		/// dialog triggers a full reload.
		/// </summary>
		private async Task ExecuteAgendaEintragBearbeiten()
		{
			if (ActivePosition is AgendaVM pos)
			{
				var agendaNotification = await AgendaBearbeitenViewRequest.Raise(new AgendaNotification
				{
					AgendaEintrag = pos.Poco.CopyDeep(),
					IsAufgabeEnabled = pos.AngelegtVon?.Poco.EqualsKey(_loginService.LoggedInUser) ?? false,
					IsReadonly = pos.ErledigtVon != null
				});
				if (agendaNotification.Confirmed)
				{
					await ReloadData();
				}
			}
		}

		/// <summary>
		/// Deletes only after OK in the confirmation box, then reloads everything.
		/// CanExecuteAgendaEintragLoeschen limits this to the creator and three entry kinds.
		/// </summary>
		private async Task ExecuteAgendaEintragLoeschen()
		{
			if (ActivePosition is AgendaVM pos)
			{
				var deleteResult = await ShowMessageBox("Wollen Sie den Eintrag wirklich löschen?", MessageType.Question, "Obleza Digital", MessageBoxButton.ButtonsOKCancel);
				if (deleteResult == MessageBoxButton.ButtonOK)
				{
					_agendaService.DeleteAgendaEintrag(pos.Poco);
					await ReloadData();
				}
			}
		}

		/// <summary>
		/// Closes every selected row that is not yet FreigegebenExplizit. If any of them still has
		/// an action to run that was not executed, the user must confirm, with No as default.
		/// </summary>
		private async Task ExecuteAgendaEintragErledigen(AgendaVM agenda)
		{
			ChangePosition(agenda);
			// Cast throws if any selected item is not an AgendaVM; the pattern only checks for a
			// null selection.
			if (SelectedPositionen?.Cast<AgendaVM>() is { } positions)
			{
				var freigeben = positions.Where(ag => !ag.FreigegebenExplizit).ToList();
				if (freigeben.Any(ag => ag.Status.CanExecuteAction() && !ag.Status.IsActionExecuted()))
				{
					const string aktionNochNichtAusgefuehrtInfo = "Es wurden noch nicht alle durchzuführenden Aktionen ausgeführt.\n\nSoll fortgefahren werden?";

					if (await ShowMessageBox(aktionNochNichtAusgefuehrtInfo, MessageType.Question, "Obleza Digital", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo) == MessageBoxButton.ButtonNo)
					{
						return;
					}
				}

				// One timestamp for the whole batch, so every row closed here gets the same
				// ErledigtAm.
				var now = DateTime.Now;
				foreach (var agPoco in freigeben.Select(ag => ag.Poco))
				{
					agPoco.ErledigtVon = _loginService.LoggedInUser;
					agPoco.ErledigtAm = now;
					agPoco.Status = agPoco.Status.ChangeToClosed();
					// Each row is saved with its own service call; afterwards only these rows are
					// refreshed, not the whole agenda.
					_agendaService.CreateUpdateAgendaEintrag(agPoco);
				}

				await LoadPositionenReloadByPK(freigeben.Select(ag => ag.Poco).ToList());
			}
		}

		/// <summary>
		/// Reverses closing for selected rows that are FreigegebenExplizit: clears who and when,
		/// reopens the status and saves each. With no such rows nothing is saved or reloaded.
		/// </summary>
		private async Task ExecuteAgendaEintragErledigenAufheben(AgendaVM agenda)
		{
			ChangePosition(agenda);
			if (SelectedPositionen?.Cast<AgendaVM>().Where(ag => ag.FreigegebenExplizit).ToList() is { } positions)
			{
				if (positions.Any())
				{
					foreach (var p in positions.Select(ag => ag.Poco))
					{
						p.ErledigtVon = null;
						p.ErledigtAm = null;
						p.Status = p.Status.ChangeToOpen();
						_agendaService.CreateUpdateAgendaEintrag(p);
					}

					await LoadPositionenReloadByPK(positions.Select(ag => ag.Poco).ToList());
				}
			}
		}

		/// <summary>
		/// Runs the actions of all executable selected rows, one group per ActionName, awaiting
		/// each group before the next, and shows one combined error box at the end.
		/// </summary>
		private async Task AgendaDurchfuehrenCommandExecute()
		{
				// Uses the same row filter as AgendaDurchfuehrenCommandCanExecute, so rows that
				// are closed, deleted or have no runnable action are skipped.
				var groupedPositions = SelectedPositionen
					.Cast<AgendaVM>()
					.Where(ag => ag.ActionCanExecute && ag.Status.IsOpen() && !ag.Status.IsDeleted())
					.GroupBy(a => a.ActionName)
					.ToList();

				// Die Fehlermeldungen müssen wir uns merken (wenn z.B. nur eine Rückstand aus SAP nicht exportiert werden kann, dann wollen wir das als 'Einzelfehlermeldung' im MessageBox zeigen)
				var persFehlermeldungen = new List<string>();
				// Collects the second element of each handler's pair, the general message used for
				// connection and unexpected errors.
				var volFehlermeldungen = new List<string>();

				StringBuilder sb = new StringBuilder();
				foreach (var ag in groupedPositions)
				{
					var toExec = ag.ToList();
					var (meldung, gesammeltesEndResult) = await ExecuteAgendaInternal(toExec);

					if (meldung != null)
					{
						persFehlermeldungen.Add(meldung);
					}

					if (gesammeltesEndResult != null)
					{
						volFehlermeldungen.Add(gesammeltesEndResult);
					}
				}

				// Example: groups A and B, A returns ("x", null) and B returns (null, "y"): one
				// specific message and one general, so the header plus "y" is shown and "x" is
				// dropped. With only A, "x" is shown alone.
				if (persFehlermeldungen.Any())
				{
					if (persFehlermeldungen.Count == 1)
					{
						// Nur wenn eine Fehlermeldung gibt, sagen wir genau was dort schief gelaufen ist.
						if (volFehlermeldungen.Any())
						{
							sb.Append("Das Durchführen von Agendeneinträgen mit unterschiedlicher Art ist fehlgeschlagen.\n\nBitte kontrollieren Sie den Status der Agendaeinträge.\n");
							foreach (var faultMessage in volFehlermeldungen)
							{
								sb.Append("\n");
								sb.Append(faultMessage);
							}
						}
						else
						{
							sb.Append(persFehlermeldungen.First());
						}
		}
					else if (persFehlermeldungen.Count > 1)
                    {
						sb.Append("Das Durchführen von Agendeneinträgen mit unterschiedlicher Art ist fehlgeschlagen.\n\nBitte kontrollieren Sie den Status der Agendaeinträge.\n");
						if (volFehlermeldungen.Any())
						{
							foreach (var faultMessage in volFehlermeldungen)
							{
								sb.Append("\n");
								sb.Append(faultMessage);
							}
						}
					}
				}
				else if (!persFehlermeldungen.Any() && volFehlermeldungen.Any())
				{
					// wenn es gar keine Fehlermeldung gibt (und auch keine 'einzelne') kommen die Fehlermeldungen 'volFehlermeldungen' direkt
					sb.Append(string.Join("\n", volFehlermeldungen));
				}

				// When every group returned (null, null) no box appears.
				if (sb.Length > 0)
				{
					await ShowMessageBox(sb.ToString(), MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
				}
		}

		/// <summary>
		/// Inside the wait dialog, which cannot be cancelled: empties the database, then imports
		/// scenarios 1 to 8 from Fixwerte.DEMODATEN_DIR, blocking the work delegate on each task.
		/// </summary>
		private async Task ExecuteResetTestdaten()
		{
			var somethingImported = false;
			var waitResult = await WaitDialogRequest.Raise(new WaitViewNotification
			{
				Content = "Setze Testdaten zurück...",
				Title = "Testdaten zurücksetzen",
				Work = (token, status) =>
				{
					var dir = Fixwerte.DEMODATEN_DIR;

					// The webservice is disabled before anything is deleted.
					_einstellungenService.DisableWebservice();

					status.Update("Lösche bisherige Daten ...");
					// Null as reload callback: reload events are published once after the dialog
					// instead of after each step.
					_serviceInteropHelperService.ImportFresh(null, "Löschen").Wait(token);

					for (int i = 1; i <= 8; i++)
					{
						// File names are built from demodaten.Szenario and a fixed suffix per data
						// type, in the same way as DemoDataChange builds them.
						status.Update($"Importiere Szenario {i} ...");
						var demodaten = new DemoDataEventArgs(i);
						var importParameter = new ImportParameter
						{
							wareneingangPath = Path.Combine(dir, $"{demodaten.Szenario}_WE_Daten_Demo.xlsx"),
							belegPath = Path.Combine(dir, $"{demodaten.Szenario}_Beleg_Daten_Demo.xlsx"),
							rueckrufPath = Path.Combine(dir, $"{demodaten.Szenario}_Rückrufe.xlsx"),
							aktionenPath = Path.Combine(dir, $"{demodaten.Szenario}_Aktionen.xlsx"),
							datendienstPath = Path.Combine(dir, $"{demodaten.Szenario}_Datendienst.xlsx"),
							wawiDatenPath = Path.Combine(dir, $"{demodaten.Szenario}_Aktionen_WaWi.xlsx"),
							matchPath = Path.Combine(dir, $"{demodaten.Szenario}_Match_Daten_Demo.xlsx")
						};

						// ImportData returns false when none of the seven files exist, so
						// somethingImported becomes true if at least one scenario had at least one
						// file.
						var t = ImportData(demodaten, importParameter, null);
						// A faulted task makes Wait throw, which ends the loop and leaves the rest
						// of the scenarios unimported.
						t.Wait(token);
						if (t.Result)
						{
							somethingImported = true;
						}
					}
				},
				CanCancel = false,
			});

			// On error no reload events are published and the method ends after the message.
			if (waitResult.Exception != null)
			{
				await ShowMessageBox("Beim Zurücksetzen der Testdaten ist ein Fehler aufgetreten.\n" +
					"Sie können versuchen, die Testdaten nochmal zurückzusetzen.\n" +
					"Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);

				return;
			}

			// Published after the dialog closes so the agenda and tree counts pick up the imported
			// data.
			EventAggregator.GetEvent<ReloadEvent>().Publish();
			EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Publish(null);

			if (somethingImported)
			{
				await ShowMessageBox("Die Testdaten wurden erfolgreich zurückgesetzt.", MessageType.Information, "Obleza Digital", MessageBoxButton.ButtonsOK);
			}
			else
			{
				// Reached when no scenario had any file; the database was emptied anyway by the
				// delete step above.
				await ShowMessageBox("Es wurden keine Testdaten für den Import gefunden.\n" +
					"Die Datenbank wurde geleert.\n" +
					"Starten Sie den Obleza Digital Datendienst neu und versuchen Sie es nochmal.\n" +
					"Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin - Kundenbetreuer *in.", MessageType.Information, "Obleza Digital", MessageBoxButton.ButtonsOK);
			}
		}

		/// <summary>
		/// True when at least one selected row is executable; comparing with true turns a null
		/// selection into false.
		/// </summary>
		private bool AgendaDurchfuehrenCommandCanExecute() => SelectedPositionen?.Cast<AgendaVM>().Any(a => a.ActionCanExecute && a.Status.IsOpen() && !a.Status.IsDeleted()) == true;

		private bool CanExecuteAgenda(object pos)
		{
			// Uses the parameter if given, otherwise ActivePosition; if that is not an AgendaVM
			// the command is disabled.
			if (((pos ?? ActivePosition) is AgendaVM forAgenda))
			{
				var firstOfPos = pos as AgendaVM;
				if (firstOfPos != null && (firstOfPos.Id != forAgenda.Id))
				{
					return forAgenda.ActionCanExecute && !forAgenda.ActionIsAutoprocessed && forAgenda.Status.IsOpen() && !forAgenda.Status.IsDeleted();
				}

				// Needs a non-empty selection where every row is executable and all share one
				// ActionName, because ExecuteAgendaInternal picks one handler from the first row's
				// name. Example: two open rows with the same ActionName pass; adding a row with
				// another ActionName fails AllEqual.
				return (SelectedPositionen?.Any() ?? false) &&
					SelectedPositionen
						.Cast<AgendaVM>()
						.All(ag => ag.ActionCanExecute && ag.Status.IsOpen() && !ag.Status.IsDeleted()) &&
					SelectedPositionen
						.Cast<AgendaVM>()
						.AllEqual(ag => ag.ActionName);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Pre-fills name and folder from ExportStandardPfad, which BestellenSaveFileDialog stores
		/// after each save. When IfEmptyThen yields null, the name falls back to Export and the
		/// folder to the user's documents folder.
		/// </summary>
		private SaveFileDialog GetExportFileFromDialog()
		{
			SaveFileDialog sfd = new SaveFileDialog
			{
				Title = "Bestellungen Export Datei speichern unter",
				CheckPathExists = true,
				OverwritePrompt = true,
				FileName = _einstellungenService.GetEinstellungen().ExportStandardPfad.IfEmptyThen() ?? "Export",
				DefaultExt = "csv",
				Filter = "csv files (*.csv)|*.csv",
				FilterIndex = 2,
				RestoreDirectory = true,
				InitialDirectory = Path.GetDirectoryName(_einstellungenService.GetEinstellungen().ExportStandardPfad.IfEmptyThen()) ??
								   Environment.GetFolderPath(Environment.SpecialFolder.Personal),
			};
			return sfd;
		}

		/// <summary>
		/// Shows the save dialog, stores the chosen path in the settings, then writes the
		/// document's image bytes there. Returns false on cancel or on any exception, which is
		/// logged; a null doc passes null bytes to CreateFile.
		/// </summary>
		public bool BestellenSaveFileDialog(ScanData doc)
		{
			try
			{
				var sfd = GetExportFileFromDialog();

				if (sfd.ShowDialog() == DialogResult.OK)
				{
					var savePath = sfd.FileName;

					var einstellungen = _einstellungenService.GetEinstellungen();
					einstellungen.ExportStandardPfad = savePath;
					// The setting is saved before the file is written, so the path is remembered
					// even if writing fails.
					_einstellungenService.Set(einstellungen);

					return _systemFileService.CreateFile(Path.GetFileName(savePath), Path.GetDirectoryName(savePath), doc?.ImageBytes);
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Fehler beim Erstellen der Exportdatei von Bestellungen.");
				return false;
			}
		}

		/// <summary>
		/// Handles only documents of type BST and then returns true whether or not saving worked;
		/// any other type returns false without showing a dialog.
		/// </summary>
		public bool BestellenSaveFileDialogHandler(ScanData doc)
		{
			if (doc.Typ.Equals("BST"))
			{
				try
				{
					BestellenSaveFileDialog(doc);
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "Fehler beim Erstellen der Exportdatei von Bestellungen.");
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns (specific message, general message), either of which can be null. With posVMs
		/// null it runs on the whole selection. The first row's ActionName chooses one handler for
		/// all rows, so they must share that name.
		/// </summary>
		private async Task<(string, string)> ExecuteAgendaInternal(List<AgendaVM> posVMs)
		{
			List<AgendaVM> toExec = null;
			if (posVMs != null)
			{
				toExec = posVMs;
			}
			else
			{
				toExec = SelectedPositionen
					.Cast<AgendaVM>()
					.ToList();
			}

			var actionName = toExec.FirstOrDefault()?.ActionName;

			// Die Fehlermeldungen müssen wir uns merken (wenn z.B. nur eine Rückstand aus SAP nicht exportiert werden kann, dann wollen wir das als 'Einzelfehlermeldung' im MessageBox zeigen)
			var persFehlermeldung = default(string);
			var gesammeltesEndresult = default(string);

			// Built on each call so the lambdas close over this call's message variables; several
			// names share ExecuteMail or ExportBestellungen.
			var method = new Dictionary<string, Func<List<AgendaVM>, Task<(string, string)>>>
			{
				["Mail Evidenz"] = ExecuteMail,
				["Mail Manuell"] = ExecuteMail,
				["Mail FibuExport"] = ExecuteMail,

				["Export Retoure"] = async toExec =>
				{
					var retouren = toExec;
					// Rows whose status allows automatic processing are flagged and their old
					// error cleared before the call; the other rows are still sent to the service.
					var autoProcessed = retouren.Where(r => r.Status.CanBeAutoProcessed());

					try
					{
						foreach (var r in autoProcessed)
						{
							r.ActionIsAutoprocessed = true;
							r.Fehlermeldung = null;
						}

						// The export runs on a worker thread so the UI stays responsive while the
						// service works.
						var result = await Task.Run(() => _retoureService.ExportRetoureToErp(retouren.Select(r => r.Poco), _loginService.LoggedInUser));

						// Refreshes the returned rows without awaiting; the semaphore in
						// LoadPositionenReloadByPK orders overlapping refreshes.
						LoadPositionenReloadByPK(result).FireAndLogException(Logger);

						if (result.Any(x => !string.IsNullOrWhiteSpace(x.Fehlermeldung)))
						{
							// Distinct includes the empty messages of rows that succeeded.
							// Example: three results, one with error E and two without, give {E,
							// null}, count 2, so the generic text is used; three with E give count
							// 1 and name E.
							var faults = result.Select(x => x.Fehlermeldung).Distinct();
							if (faults.Count() == 1)
							{
								persFehlermeldung = $"Die {(result.Count() == 1 ? "Retoure konnte" : "Retouren konnten")} nicht in die Warenwirtschaft exportiert werden.\n\n{faults.Single()}";
							}
							else
							{
								// wenn es ECHT mehrere Fehlermeldungen gibt dann kommt eine 'generische' Fehlermeldung
								persFehlermeldung = "Beim Exportieren der Retouren in die Warenwirtschaft gab es Probleme.\n\nBitte überprüfen Sie die Fehlerinformationen bei den Agendaeinträgen.";
							}
						}
					}
					catch (CommunicationWithServerException ex)
					{
						Logger.LogError(ex, "Fehler beim Exportieren der Retouren in die Warenwirtschaft.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(toExec.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Exportieren der Retouren in die Warenwirtschaft gab es ein Verbindungsproblem zum Server.\n\nBitte versuchen Sie es etwas später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Fehler beim Exportieren der Retouren in die Warenwirtschaft.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(toExec.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Exportieren der Retouren in die Warenwirtschaft ist ein Fehler aufgetreten.\n\nLaden Sie die Daten in der Agenda zur Sicherheit neu, um nicht mit veralteten Daten zu arbeiten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}

					return (persFehlermeldung, gesammeltesEndresult);
				},

				["Export offene Lieferung"] = async (List<AgendaVM> toExec) =>
				{
					// Rows of kind LIEFERUNG_ABGEMELDET go to RueckstandAbsagenSAP and rows of
					// kind BESTELLUNG_TEILGELIEFERT to the ERP calls; rows of any other kind are
					// sent to neither.
					var rueckstaendeSAP = toExec.Where(r => r.Art == AgendaArt.LIEFERUNG_ABGEMELDET);
					var sapCanProcess = rueckstaendeSAP.Where(r => r.Status.CanBeAutoProcessed());
					var rueckstaendeERP = toExec.Where(r => r.Art == AgendaArt.BESTELLUNG_TEILGELIEFERT);
					var erpCanProcess = rueckstaendeERP.Where(r => r.Status.CanBeAutoProcessed());

					try
					{
						foreach (var r in sapCanProcess.Concat(erpCanProcess))
						{
							r.ActionIsAutoprocessed = true;
							r.Fehlermeldung = null;
						}

						// rueckstaendeSAP is a deferred query and is evaluated again here inside
						// the worker task.
						var retSAP = await Task.Run(() => _rueckstandService.RueckstandAbsagenSAP(rueckstaendeSAP.Select(ag => ag.Poco), _loginService.LoggedInUser));

						LoadPositionenReloadByPK(retSAP).FireAndLogException(Logger);

						if (retSAP.Any(x => !string.IsNullOrWhiteSpace(x.Fehlermeldung)))
						{
							var faults = retSAP.Select(x => x.Fehlermeldung).Distinct();
							if (faults.Count() == 1)
							{
								persFehlermeldung = $"{(retSAP.Count() == 1 ? " Die offene Lieferung konnte" : "Die offenen Lieferungen konnten")} nicht in das SAP exportiert/abgesagt werden.\n\n{faults.Single()}";
							}
							else
							{
								// wenn es ECHT mehrere Fehlermeldungen gibt dann kommt eine 'generische' Fehlermeldung
								persFehlermeldung = "Beim Absagen der offenen Lieferungen im SAP gab es Probleme.\n\nBitte überprüfen Sie die Fehlerinformationen bei den Agendaeinträgen.";
							}
						}

						// SplitBy separates rows with ZuRueckstandNachbestellen set, which are
						// reordered, from the rest, which are adjusted; both calls run one after
						// another on a worker thread.
						var (retNachbestellen, retERP) = await Task.Run(async () =>
						{
							var (containsNachbestellen, anppasenERP) = rueckstaendeERP.Select(ag => ag.Poco).SplitBy(ag => ag.ZuRueckstandNachbestellen != null);
							var nachbestellt = await _rueckstandService.RueckstandNachbestellen(containsNachbestellen, _loginService.LoggedInUser);
							var angepasst = await _rueckstandService.RueckstandAnpassenERP(anppasenERP, _loginService.LoggedInUser);
							return (nachbestellt, angepasst);
						});

						var ret = retNachbestellen
							.AddRange(retERP);

						LoadPositionenReloadByPK(ret).FireAndLogException(Logger);

						// This check writes the same persFehlermeldung as the first step, so an
						// ERP message replaces a message from the first step.
						if (ret.Any(x => !string.IsNullOrWhiteSpace(x.Fehlermeldung)))
						{
							var faults = ret.Select(x => x.Fehlermeldung).Distinct();
							if (faults.Count() == 1)
							{
								persFehlermeldung = $"{(ret.Count() == 1 ? " Die offene Lieferung konnte" : "Die offenen Lieferungen konnten")} nicht im ERP angepasst werden.\n\n{faults.Single()}";
							}
							else
							{
								// wenn es ECHT mehrere Fehlermeldungen gibt dann kommt eine 'generische' Fehlermeldung
								persFehlermeldung = "Beim Anpassen/Nachbestellen der offenen Lieferungen im ERP gab es Probleme.\n\nBitte überprüfen Sie die Fehlerinformationen bei den Agendaeinträgen.";
							}
						}
					}
					catch (CommunicationWithServerException ex)
					{
						Logger.LogError(ex, "Fehler beim Exportieren/Absagen der Rückstände im SAP oder Anpassen im ERP.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(toExec.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Absagen der offenen Lieferungen im SAP oder dem Anpassen/Nachbestellen im ERP ist ein\nVerbindungsproblem zum Server.\n\nBitte versuchen Sie es etwas später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Fehler beim Exportieren/Absagen der Rückstände im SAP oder beim Anpassen im ERP.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(toExec.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Absagen der offenen Lieferungen im SAP oder dem Anpassen/Nachbestellen im ERP ist ein Fehler aufgetreten.\n\nLaden Sie die Daten in der Agenda zur Sicherheit neu, um nicht mit veralteten Daten zu arbeiten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}

					return (persFehlermeldung, gesammeltesEndresult);
				},

				["Retoure Gutschreiben"] = async (List<AgendaVM> toExec) =>
				{
					var retouren = toExec;
					var autoProcessed = retouren.Where(r => r.Status.CanBeAutoProcessed());

					try
					{
						foreach (var r in autoProcessed)
						{
							r.ActionIsAutoprocessed = true;
							r.Fehlermeldung = null;
						}

						// This export is awaited directly, without Task.Run.
						var result = await _retoureService.ExportRetoureGutschreibenToErp(retouren.Select(ag => ag.Poco).ToList(), _loginService.LoggedInUser);
						LoadPositionenReloadByPK(result).FireAndLogException(Logger);

						if (result.Any(x => !string.IsNullOrWhiteSpace(x.Fehlermeldung)))
						{
							var faults = result.Select(x => x.Fehlermeldung).Distinct();
							if (faults.Count() == 1)
							{
								persFehlermeldung = $"Die {(result.Count() == 1 ? "Retoure konnte" : "Retouren konnten")} nicht in der Warenwirtschaft gutgeschrieben werden.\n\n{faults.Single()}";
							}
							else
							{
								// wenn es ECHT mehrere Fehlermeldungen gibt dann kommt eine 'generische' Fehlermeldung
								persFehlermeldung = "Beim Gutschreiben der Retouren in der Warenwirtschaft gab es Probleme.\n\nBitte überprüfen Sie die Fehlerinformationen bei den Agendaeinträgen.";
							}
						}
					}
					catch (CommunicationWithServerException ex)
					{
						Logger.LogError(ex, "Fehler beim Gutschreiben der Retouren in der Warenwirtschaft.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(retouren.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Gutschreiben der Retouren in der Warenwirtschaft gab es ein Verbindungsproblem zum Server.\n\nBitte versuchen Sie es etwas später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Fehler beim Gutschreiben der Retouren in der Warenwirtschaft.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(retouren.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Gutschreiben der Retouren in der Warenwirtschaft ist ein Fehler aufgetreten.\n\nLaden Sie die Daten in der Agenda zur Sicherheit neu, um nicht mit veralteten Daten zu arbeiten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}

					return (persFehlermeldung, gesammeltesEndresult);
				},

				["Aktion bestellen"] = async (List<AgendaVM> toExec) =>
				{
					var aktionen = toExec;
					var autoProcessed = aktionen.Where(r => r.Status.CanBeAutoProcessed());

					try
					{
						foreach (var r in autoProcessed)
						{
							r.ActionIsAutoprocessed = true;
							r.Fehlermeldung = null;
						}

						// Also awaited directly; the returned rows drive both the refresh and the
						// message check.
						var result = await _aktionenService.AktionenBestellenERP(aktionen.Select(ag => ag.Poco).ToList(), _loginService.LoggedInUser);
						LoadPositionenReloadByPK(result).FireAndLogException(Logger);

						if (result.Any(x => !string.IsNullOrWhiteSpace(x.Fehlermeldung)))
						{
							var faults = result.Select(x => x.Fehlermeldung).Distinct();

							if (faults.Count() == 1)
							{
								persFehlermeldung = $"Die {(result.Count() == 1 ? "Aktion konnte" : "Aktionen konnten")} nicht in der Warenwirtschaft bestellt werden.\n\n{faults.Single()}";
							}
							else
							{
								// wenn es ECHT mehrere Fehlermeldungen gibt dann kommt eine 'generische' Fehlermeldung
								persFehlermeldung = "Beim Anlegen der Aktionsbestellung in der Warenwirtschaft gab es Probleme.\n\nBitte überprüfen Sie die Fehlerinformationen bei den Agendaeinträgen.";
							}
						}
					}
					catch (CommunicationWithServerException ex)
					{
						Logger.LogError(ex, "Fehler beim Bestellen der Aktionen in der Warenwirtschaft.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(aktionen.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Anlegen der Aktionsbestellung in der Warenwirtschaft gab es ein Verbindungsproblem zum Server.\n\nBitte versuchen Sie es etwas später erneut.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Fehler beim Bestellen der Aktionen in der Warenwirtschaft.");

						// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
						LoadPositionenReloadByPK(aktionen.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

						gesammeltesEndresult = "Beim Anlegen der Aktionsbestellung in der Warenwirtschaft ist ein Fehler aufgetreten.\n\nLaden Sie die Daten in der Agenda zur Sicherheit neu, um nicht mit veralteten Daten zu arbeiten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
					}

					return (persFehlermeldung, gesammeltesEndresult);
				},

				["Aktion bestellen - Gesamtbestellung"] = ExportBestellungen,

				["Export offene Lieferung - Gesamtbestellung"] = ExportBestellungen,
			}.GetValueOrDefault(actionName);

			// An ActionName missing from the table produces only a general message and no handler
			// runs.
			if (method == null)
			{
				Logger.LogError("Für die Agenda Aktion '{0}' ist keine Methode hinterlegt.", actionName);
				return (null, "Der Agendaeintrag kann nicht ausgeführt werden.\n\nWenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
			}

			Logger.LogInformation("Führe Agenda Aktion '{0}' aus.", actionName);
			// Publishes SyncInProgressEvent true before the handler; the false action is tied to
			// disposal at the end of the using block, which runs even when the handler throws.
			using (new ExecuteAroundLifetime(() => EventAggregator.GetEvent<SyncInProgressEvent>().Publish(true), () => EventAggregator.GetEvent<SyncInProgressEvent>().Publish(false)))
			{
				return await method(toExec);
			}

			// Local function shared by the three mail action names.
			async Task<(string, string)> ExecuteMail(List<AgendaVM> toExec)
			{
				var agendasForMail = toExec.Select(ag => ag.Poco).ToList();

				try
				{
					// A batch mixing Evidenz rows with other kinds, or FibuExport rows with other
					// kinds, is rejected; the box is shown here and (null, null) keeps the caller
					// from adding another message.
					if ((agendasForMail.Any(a => a.Art == AgendaArt.Evidenz) && agendasForMail.Any(a => a.Art != AgendaArt.Evidenz))
						|| (agendasForMail.Any(a => a.Art == AgendaArt.FibuExport) && agendasForMail.Any(a => a.Art != AgendaArt.FibuExport)))
					{
						await ShowMessageBox($"Es können nur Mails vom gleichen Ursprung auf einmal versandt werden.", MessageType.Error);
						return (null, null);
					}
					else if (_fibuExportMailService.OpenMailCanExec(toExec))
					{
						toExec.ForEach(a =>
						{
							a.ActionIsAutoprocessed = true;
							a.Fehlermeldung = null;
						});

						await _fibuExportMailService.OpenMail(agendasForMail, false, false);
					}
					else if (_evidenzMailService.OpenMailCanExec(toExec))
					{
						// Die Fälle mit 'AgendaArt.EVIDENZ' gibt es allerdings auch oft, sowohl einzeln als auch als Gruppe. Und zwar
						// wenn man z.B. aus "Mahnungsmail erstellen" "Eigene Mail erstellen" macht.
						// Dann können die Mails allerdings nur an einen Lieferanten erstellt werden, also wird die 'InternGruppierung' abgebrochen und die
						// die AgendaEinträge einzeln als Mail geöffnet.
						// Außerdem hat die AgendaArt.EVIDENZ keinen Lieferanten (s. LieferantList.Refresh)
						var lieferanten = toExec.Select(a =>
						{
							// AgendaArt.EVIDENZ hat keinen Lieferanten
							if (a.Art == AgendaArt.Evidenz)
							{
								// Every Evidenz row gets the same placeholder id -1 and every row
								// without ArchiveNode gets -2, so each such group counts as one
								// recipient in the distinct check.
								return new ArchiveNodePoco { Id = -1, IsKeyOnly = true };
							}
							else
							{
								// Der Evidenz-Manu-Anl. hat andere Informationen über den Lieferanten als AgendaArt.EVIDENZ und AgendaArt.FIBUEXPORT (s. ArchiveNodePoco)
								return a.ArchiveNode?.Poco ?? new ArchiveNodePoco { Id = -2, IsKeyOnly = true };
							}
						}).Distinct(ArchiveNodePoco.KeyEqComparer).ToList();

						// Example: two Evidenz rows plus one row with its own supplier node give
						// two distinct entries, so nothing is opened and an error is shown.
						if (lieferanten.Count > 1)
						{
							// wenn verschiedene Lieferanten vorkommen dann muss man ohnehin alle einzeln aufmachen, und deshalb kann man sich die Gruppierung sparen
							await ShowMessageBox($"Es können nur Mails an einen Lieferanten auf einmal versandt werden.", MessageType.Error);
							return (null, null);
						}
						else
						{
							toExec.ForEach(a =>
							{
								a.ActionIsAutoprocessed = true;
								a.Fehlermeldung = null;
							});

							await _evidenzMailService.OpenMail(agendasForMail, false, false);
						}
					}

					// Wir wissen erstmal nicht, ob alles funktioniert hat, deshalb Neu laden!
					LoadPositionenReloadByPK(agendasForMail.ToArray()).FireAndLogException(Logger);

					return (null, null);
				}
				catch (Exception ex)
				{
					LoadPositionenReloadByPK(agendasForMail).FireAndLogException(Logger);

					Logger.LogError(ex, "Beim Erstellen der E-Mail-Vorlage ist ein Fehler aufgetreten.");
					// Clears the autoprocessed flag set before the failed open, so the rows no
					// longer appear as in progress.
					toExec.ForEach(r => r.ActionIsAutoprocessed = false);

					return (null, "Beim Erstellen der E-Mail-Vorlage ist ein Fehler aufgetreten.\n" +
						"Überprüfen Sie Ihre E-Mail-Einstellungen und vergewissern Sie sich,\n" +
						"dass Ihr E-Mail-Programm gestartet ist.");
				}
			}
		}

		/// <summary>
		/// Runs the handler for the parameter row or the current selection; the returned message
		/// pair is not shown by this command.
		/// </summary>
		private async Task ExecuteAgenda(object pos)
		{
			ChangePosition(pos);
			await this.ExecuteAgendaInternal(null);
		}

		/// <summary>
		/// Editing needs only an active row; read-only and task rules are applied inside the
		/// dialog.
		/// </summary>
		private bool CanExecuteAgendaEintragBearbeiten() => ActivePosition is AgendaVM;

		/// <summary>
		/// Deleting is allowed only for the creator of the entry and only for the kinds Evidenz,
		/// LIEFERUNG_ABGEMELDET and BESTELLUNG_TEILGELIEFERT.
		/// </summary>
		private bool CanExecuteAgendaEintragLoeschen() => (ActivePosition as AgendaVM) is { } agVM && agVM.AngelegtVon is { } gangelegtVon &&
					gangelegtVon.Poco.EqualsKey(_loginService.LoggedInUser)
					&& (agVM.Art == AgendaArt.Evidenz || agVM.Art == AgendaArt.LIEFERUNG_ABGEMELDET || agVM.Art == AgendaArt.BESTELLUNG_TEILGELIEFERT);

		private bool CanExecuteAgendaEintragErledigen(AgendaVM agenda)
		{
			// With a parameter only that row is checked; otherwise the whole selection, enabled if
			// any row is not yet explicitly closed.
			var freigeben = agenda != null ?
				new List<AgendaVM>() { agenda } :
				SelectedPositionen?.Cast<AgendaVM>();

			return freigeben != null && freigeben.Any(ag => !ag.FreigegebenExplizit);
		}

		private bool CanExecuteAgendaEintragErledigenAufheben(AgendaVM agenda)
		{
			var aufheben = agenda != null ?
				new List<AgendaVM>() { agenda } :
				SelectedPositionen?.Cast<AgendaVM>();

			// Enabled when at least one checked row is explicitly closed; null or empty input
			// gives false.
			return aufheben != null && aufheben.Any() && aufheben.Any(ag => ag.FreigegebenExplizit);
		}

		protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (ActivePosition is AgendaVM posVm)
			{
				// Adds whatever CheckAddDocument returns for this collection change to the active
				// row's EigeneDokumente; without an active row the change is ignored.
				posVm.EigeneDokumente += _dokumentHelperService.CheckAddDocument(e, posVm.Poco);
			}
		}

		protected override void LoadDokumente()
		{
			if (ActivePosition is AgendaVM posVm)
			{
				LoadDokumente(posVm);
			}
		}

		/// <summary>
		/// Checks ActivePosition rather than kopf; the overload above only calls it with the active
		/// row.
		/// </summary>
		private void LoadDokumente(AgendaVM kopf)
		{
			if (ActivePosition == null)
			{
				// Without a row the list is loaded with null owner and the documents panel is
				// disabled with an explanatory text.
				_dokumentHelperService.LoadDokumente(Dokumente, null, null);
				DokumenteEnabled = false;
				DokumenteDisabledText = "Kein Agendaeintrag ausgewählt";
			}
			else
			{
				DokumenteEnabled = true;
				DokumenteDisabledText = string.Empty;
				_dokumentHelperService.LoadDokumente(Dokumente, kopf.Poco);
			}
		}

		protected override (bool, int?) GetActiveKopfId()
		{
			int? activeKopfId = null;
			if (ActivePosition is AgendaVM agenda)
			{
				activeKopfId = agenda.Id;
			}

			// Always reports true as first element; the id is null when no row is active.
			return (true, activeKopfId);
		}

		private string _searchTextAgenda;

		public string SearchTextAgenda
		{
			get { return _searchTextAgenda; }
			set { SetProperty(ref _searchTextAgenda, value); }
		}

		public int StatusAgendaFilter
		{
			get => _statusAgendaFilter; set
			{
				SetProperty(ref _statusAgendaFilter, value);
			}
		}

		/// <summary>
		/// The date filter can be switched off, which is labelled as showing only open entries.
		/// </summary>
		protected override FilterNotification CreateFilterNotification() => new FilterNotification { CustomFilter1Enabled = false, DateFilterDisabledText = "nur offene Agenden anzeigen" };

		/// <summary>
		/// Scenario 0 empties the data, 9 only chooses a folder, 1 to 8 import from _filePath; any
		/// other number does nothing past the channel check.
		/// </summary>
		private async void DemoDataChange(DemoDataEventArgs obj)
		{
			var einstellungen = _einstellungenService.GetEinstellungen();
			var releaseChannel = einstellungen.Channel;

			// Allowed only in channels where the settings service permits demo imports; the
			// message and log warning name the current channel.
			if (!_einstellungenService.CanImportDemodata())
			{
				await ShowMessageBox($"Im Kanal {releaseChannel} können keine Daten eingelesen werden, nur Dev/Test/Präsentation dürfen Test-Daten importieren.", MessageType.Error, "Obleza Digital", MessageBoxButton.ButtonsOK);
				Logger.LogWarning($"Im Kanal {releaseChannel} können keine Daten eingelesen werden, nur Dev/Test/Präsentation dürfen Test-Daten importieren.");
				return;
			}

			if (obj.Szenario == 0)
			{
				_einstellungenService.DisableWebservice();

				// ErrorHandling
				const int NoError = 0;
				const int DemoDataImportError = 1;
				int error = NoError;

				Exception ex = null;

				try
				{
					// PublishReloadEvent is passed as callback so the views reload when the helper
					// signals.
					await _serviceInteropHelperService.ImportFresh(PublishReloadEvent, "Löschen");
				}
				catch (Exception e)
				{
					ex = e;
					error = DemoDataImportError;
				}
				switch (error)
				{
					case DemoDataImportError:
						Logger.LogError(ex, "Beim Import der Daten ist ein Fehler aufgetreten.");
						await ShowMessageBox("Beim Import der Daten ist ein Fehler aufgetreten, Logfiles prüfen.", MessageType.Error);
						break;
					default:
						break;
				}
			}
			else if (obj.Szenario == 9)
			{
				_einstellungenService.DisableWebservice();
				// Only changes _filePath; a later scenario event performs the import.
				BrowseToData();
			}
			else if ((obj.Szenario >= 1) && (obj.Szenario <= 8))
			{
				_einstellungenService.DisableWebservice();

				// ErrorHandling
				const int NoError = 0;
				const int DemoDataImportError = 1;
				int error = NoError;

				Exception ex = null;

				try
				{
					var importParameter = new ImportParameter
					{
						wareneingangPath = Path.Combine(_filePath, $@"{obj.Szenario}_WE_Daten_Demo.xlsx"),
						belegPath = Path.Combine(_filePath, $"{obj.Szenario}_Beleg_Daten_Demo.xlsx"),
						rueckrufPath = Path.Combine(_filePath, $"{obj.Szenario}_Rückrufe.xlsx"),
						aktionenPath = Path.Combine(_filePath, $"{obj.Szenario}_Aktionen.xlsx"),
						datendienstPath = Path.Combine(_filePath, $@"{obj.Szenario}_Datendienst.xlsx"),
						wawiDatenPath = Path.Combine(_filePath, $@"{obj.Szenario}_Aktionen_WaWi.xlsx"),
						matchPath = Path.Combine(_filePath, $@"{obj.Szenario}_Match_Daten_Demo.xlsx"),
					};

					// If none of the seven files exists in the folder, ImportData returns false
					// and nothing is imported or reported.
					await ImportData(obj, importParameter, PublishReloadEvent);
				}
				catch (Exception e)
				{
					ex = e;
					error = DemoDataImportError;
				}

				switch (error)
				{
					case DemoDataImportError:
						Logger.LogError(ex, "Beim Import der Daten ist ein Fehler aufgetreten.");
						await ShowMessageBox("Beim Import der Daten ist ein Fehler aufgetreten, Logfiles prüfen.", MessageType.Error);
						break;
				}
			}
		}

		/// <summary>
		/// Disables the webservice, then lets the helper reset the data and call
		/// PublishReloadEvent; errors are logged and shown.
		/// </summary>
		private async void ResetData()
		{
			_einstellungenService.DisableWebservice();

			try
			{
				await _serviceInteropHelperService.ResetData(PublishReloadEvent);
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Beim Zurücksetzen der Daten ist ein Fehler aufgetreten.");
				await ShowMessageBox("Beim Zurücksetzen der Daten ist ein Fehler aufgetreten, Logfiles prüfen.", MessageType.Error);
			}
		}

		/// <summary>
		/// Takes the folder of the chosen file, not the file itself; cancel or an empty name keeps
		/// the previous folder.
		/// </summary>
		private void BrowseToData()
		{
			using (var fileDialog = new OpenFileDialog())
			{
				fileDialog.InitialDirectory = _filePath;
				fileDialog.Multiselect = false;
				fileDialog.Filter = "xlsx files (*.xlsx)|*.xlsx|All files (*.*)|*.*";
				fileDialog.Title = "Auswahl - Testdaten";

				if (fileDialog.ShowDialog() == DialogResult.OK)
				{
					if (!string.IsNullOrWhiteSpace(fileDialog.FileName))
					{
						_filePath = Path.GetDirectoryName(fileDialog.FileName);
					}
				}
			}
		}

		/// <summary>
		/// Sets the path of each missing file to null in the caller's ImportParameter, so the
		/// helper only gets existing files. Returns false without calling the helper when all seven
		/// are missing. Example: only Beleg and Match exist, so five paths become null and
		/// ImportAdd runs.
		/// </summary>
		private async Task<bool> ImportData(DemoDataEventArgs obj, ImportParameter importParameter, Action reload)
		{
			var beFileExist = true;
			var weFileExist = true;
			var rrFileExist = true;
			var akFileExist = true;
			var ddFileExist = true;
			var wwFileExist = true;
			var maFileExist = true;

			if (!File.Exists(importParameter.belegPath))
			{
				beFileExist = false;
				importParameter.belegPath = null;
			}

			if (!File.Exists(importParameter.wareneingangPath))
			{
				weFileExist = false;
				importParameter.wareneingangPath = null;
			}

			if (!File.Exists(importParameter.rueckrufPath))
			{
				rrFileExist = false;
				importParameter.rueckrufPath = null;
			}

			if (!File.Exists(importParameter.aktionenPath))
			{
				akFileExist = false;
				importParameter.aktionenPath = null;
			}

			if (!File.Exists(importParameter.datendienstPath))
			{
				ddFileExist = false;
				importParameter.datendienstPath = null;
			}

			if (!File.Exists(importParameter.wawiDatenPath))
			{
				wwFileExist = false;
				importParameter.wawiDatenPath = null;
			}

			if (!File.Exists(importParameter.matchPath))
			{
				maFileExist = false;
				importParameter.matchPath = null;
			}

			if (!beFileExist && !weFileExist && !rrFileExist && !akFileExist && !ddFileExist && !wwFileExist && !maFileExist)
				return false;

			await _serviceInteropHelperService.ImportAdd(reload, $"Szenario {obj.Szenario}", importParameter);
			Logger.LogInformation(new EventId(0, "DatenImport"), $"Daten wurden Importiert => Beleg: {importParameter.belegPath} | Wareneingang: {importParameter.wareneingangPath} | Rückrufe: {importParameter.rueckrufPath} | Aktionen: {importParameter.aktionenPath} | Datendienst: {importParameter.datendienstPath}");

			// Always true here, because the case with no file at all returned false above.
			return beFileExist | weFileExist | rrFileExist | akFileExist | ddFileExist | wwFileExist | maFileExist;
		}

		/// <summary>
		/// Publishes both reload events through Invoke on the dispatcher, so the caller waits until
		/// they have been published.
		/// </summary>
		private void PublishReloadEvent()
		{
			CurrentDispatcher.Invoke(() =>
			{
				EventAggregator.GetEvent<ReloadEvent>().Publish();
				EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Publish(null);
			});
		}

		/// <summary>
		/// async void event handler; the full reload follows any settings change.
		/// </summary>
		private async void SettingsChanged()
		{
			await ReloadData();
		}

		/// <summary>
		/// Runs the base reload, then the agenda, then the button counts, all while
		/// IsLoadingAllData is true.
		/// </summary>
		protected override async Task ReloadData()
		{
			await base.ReloadData();

			using (new TimeMeasure2(Logger, "Lade Agenda und Daten für die Buttons neu."))
			{
				using (new ExecuteAroundLifetime(() => { IsLoadingAllData = true; }, () => { IsLoadingAllData = false; }))
				{
					// With a filter the date range is used and the first argument is false when
					// the date filter is switched off, otherwise null; without a filter it passes
					// false, null, null. Rows are sorted by Datum and a null result gives an empty
					// list.
					await LoadPositionen(() => new List<AgendaVM>((
						this.IsFiltered ? _agendaService.FindAgendaEintraege(
							FilterApplied.DateFilterDisabledIsChecked ? false : default(bool?),
							FilterApplied.VonDatum,
							FilterApplied.BisDatum,
							setSystembemerkung: true)
						: _agendaService.FindAgendaEintraege(false, null, null, true))
						?.OrderBy(ag => ag.Datum)
						?.Select(a => new AgendaVM(a))
							?? new AgendaVM[] { }));

					// The counts load in parallel, and IsLoadingAllData stays true until all
					// have finished.
					await Task.WhenAll(new Task[] { LoadRechnungskontrolle(), LoadRueckrufe(), FibuExport.IsFeatureEnabled ? LoadFibuExport() : Task.CompletedTask });
				}
			}
		}

		/// <summary>
		/// Convenience overload so a single Poco or an array can be passed directly.
		/// </summary>
		private Task LoadPositionenReloadByPK(params AgendaPoco[] primaryKeys) => LoadPositionenReloadByPK((IReadOnlyCollection<AgendaPoco>)primaryKeys);
		/// <summary>
		/// Refreshes only the given keys in the current list; calls run one after another. A key the
		/// service no longer returns, for example because of its status or kind, is removed. A key
		/// that was not in the list is not added. For example, old [A,B,C] with keys B (changed)
		/// and C (gone) gives [A,B'].
		/// </summary>
		private async Task LoadPositionenReloadByPK(IReadOnlyCollection<AgendaPoco> primaryKeys)
		{
			// The lock is taken before Agenda is read, so each call builds on the result of the
			// previous one.
			await _reloadByPkLock.WaitAsync();
			try
			{
				var oldPositions = this.Agenda;
				await LoadPositionen(() =>
				{
					var newPositions = new List<AgendaVM>();
					var removedPks = new List<AgendaPoco>();

					foreach (var pk in primaryKeys)
					{
						// One service call per key, one after another on the worker thread; a null
						// result marks the key as removed.
						var newPosition = _agendaService.FindOneByKeyEager(pk, true);
						if (newPosition == null)
						{
							removedPks.Add(pk);
						}
						else
						{
							newPositions.Add(new AgendaVM(newPosition));
						}
					}

					// Es kann sein, dass die Position (wegen Status oder Art) nicht mehr angezeigt werden soll
					return oldPositions
							.Where(a => !removedPks.Contains(a.Poco, AgendaPoco.KeyEqComparer))
							.Select(a => newPositions.SingleOrDefault(n => AgendaPoco.CompareKey(n.Poco, a.Poco) == 0) ?? a)
							.ToList();
				});
			}
			finally
			{
				_reloadByPkLock.Release();
			}
		}

		/// <summary>
		/// Runs the supplied builder on the thread pool with IsLoadingPositionen true, then assigns
		/// the result to Agenda after the await.
		/// </summary>
		private async Task LoadPositionen(Func<List<AgendaVM>> getAgendaVMs)
		{
			using (new ExecuteAroundLifetime(
				() => { IsLoadingPositionen = true; },
				() => { IsLoadingPositionen = false; }))
			{
				var newPositionen = await Task.Run(() =>
				{
					using (new TimeMeasure2(Logger, "Lade Agenda VM-Objekte"))
					{
						return getAgendaVMs();
					}
				});

				// folgende Variablen müssen auch aktualisiert werden
				Agenda = new List<AgendaVM>(newPositionen);
			}
		}

		/// <summary>
		/// Counts open invoice checks per supplier node: CountOffene gives outer key to inner key
		/// to count, and a count is added only when the outer key exists in RekoLiefNodes and the
		/// inner node is not a potential supplier. Example: counts a=2 and b=3 where a is potential
		/// give 3.
		/// </summary>
		private async Task LoadRechnungskontrolle()
		{
			var offeneRekoCount = await Task.Run(() =>
			{
				using (new TimeMeasure2(Logger, "Lade Anzahl der offenen Rechnungskontrollbelege"))
				{
					var offene = _einstellungenService.GetArchiveTreeModel(false);
					return _rechnungskontrolleService.CountOffene().Sum(x => x.Value.Where(v => offene.RekoLiefNodes.TryGetValue(x.Key, out ArchiveNodePoco ret) ? ret[v.Key].AktivStatusCoerced != ArchiveNodeAktivStatus.POTENZIELLE_LIEFERANT : false).Sum(pair => pair.Value));
				}
			});

			// Warnings are always cleared for this button; only the count changes.
			Rechnungskontrolle.HasWarnings = null;

			Rechnungskontrolle.ItemCount = offeneRekoCount;
		}

		private async Task LoadRueckrufe()
		{
			var rueckrufe = await Task.Run(() =>
			{
				using (new TimeMeasure2(Logger, "Lade anzahl der offenen Rueckrufe"))
				{
					return _rueckrufeService.FindAktuelle().Select(r => new RueckrufVM(r)).ToList();
				}
			});

			// The count is all current recalls; the warning is set if any recall status has a
			// warning level.
			Rueckrufe.ItemCount = rueckrufe.Count();
			Rueckrufe.HasWarnings = rueckrufe.Any(r => r.Status.HasWarningLevel);
		}

		private async Task LoadFibuExport()
		{
			// Cleared before loading so the flag reflects only this run's error list.
			FibuExport.HasWarnings = false;

			var (offeneFibuCount, fibuParameterErrors) = await Task.Run(() =>
			{
				using (new TimeMeasure2(Logger, "Lade Daten für den Fibu-Button"))
				{
					// Looks at the one open export; with none, the count is 0 and the error list
					// empty.
					var offen = _fibuExportService.GetOffenenExport().SingleOrDefault();
					if (offen != null)
					{
						var belege = offen.Belege.Select(b => b.Beleg).ToList();
						// The Buchungsliste itself is discarded; only its error list is kept for
						// the warning.
						_fibuExportService.GetBuchungsliste(belege, out var erorrList);
						return (offen.Belege?.Count() ?? 0, erorrList);
					}

					return (0, new List<string>());
				}
			});

			FibuExport.ItemCount = offeneFibuCount;

			_fibuParameterErrorList = fibuParameterErrors;
			if (_fibuParameterErrorList.Any())
			{
				FibuExport.HasWarnings = true;
			}
		}

		/// <summary>
		/// Gives every module button the logged-in user, removes the filter, empties the list and
		/// shows loading until the first reload fills it.
		/// </summary>
		protected override void OnLoadContent(bool initialLoad)
		{
			base.OnLoadContent(initialLoad);

			foreach (var btn in RekoModules.Concat(ServiceModules).Concat(InfoModules))
				btn.User = _loginService.LoggedInUser;

			IsFiltered = false;
			Agenda = new List<AgendaVM>();
			IsLoadingPositionen = true;
		}

		protected override async Task OnShowContent(bool initialShow)
		{
			await base.OnShowContent(initialShow);

			// Reset on each show; OnCloseContent sets it to true again for closes not caused by
			// navigation.
			NotificationTyped.Confirmed = false;

			EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(null);
		}

		protected override async Task<bool> OnCloseContent(CloseContentReason reason)
		{
			// Wenn das Hauptfenster über das Kontextmenü Eigenschaften geschlossen wird, dann gilt das als Bestätigen für ein neuen Login-Vorgang
			if (reason != CloseContentReason.Navigation)
				NotificationTyped.Confirmed = true;

			return await base.OnCloseContent(reason);
		}

		/// <summary>
		/// Reads optional navigation parameters for the status filter and the date filter, then
		/// starts a background reload without awaiting it.
		/// </summary>
		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(null);

			// StatusAgenda Filter settings
			if (navigationContext.Parameters.TryGetValue<object>("AgendaStatusFilter", out var agendaStatusFilter))
			{
				// A missing parameter or one that is not an int sets the filter to Alle.
				if (agendaStatusFilter is int agendaStatusFilterInt)
				{
					StatusAgendaFilter = agendaStatusFilterInt;
				}
				else
				{
					StatusAgendaFilter = (int)SearchAgendaStatus.Alle;
				}
			}
			else
			{
				StatusAgendaFilter = (int)SearchAgendaStatus.Alle;
			}

			if (navigationContext.Parameters.TryGetValue<bool>("DatumFilterAus", out var datumFilterAus))
			{
				if (datumFilterAus)
				{
					// Only true switches the date filter off; false or a missing parameter leaves
					// it as it is.
					FilterUncheckedCommand.Execute(null);
				}
			}

			// Runs at Background priority; errors are only logged with the given text.
			ReloadDataAsync(DispatcherPriority.Background).FireAndLogException(Logger, "Fehler beim Aktualisieren des Hauptfensters.");
		}

		/// <summary>
		/// For each row, loads its documents, takes the first one that is not IstEigen and offers a
		/// save dialog. Rows are closed only when saving succeeded. Example: three rows, the second
		/// dialog cancelled, close rows one and three; the result is still (null, null).
		/// </summary>
		private async Task<(string, string)> ExportBestellungen(List<AgendaVM> toExec)
		{
			var exportedAgendaEintraege = toExec;
			try
			{
				foreach (var posVm in exportedAgendaEintraege)
				{
					var eigeneDoks = new ObservableCollection<DocumentAttached>();
					// A fresh collection per row, so documents of one row never mix with another.
					_dokumentHelperService.LoadDokumente(eigeneDoks, posVm.Poco, DocumentHelperService.ZuordnungsTyp.Agenda);

					var firstDoc = eigeneDoks
						.Where(x => !x.DBDokument.IstEigen)
						.FirstOrDefault();

					if (BestellenSaveFileDialog(firstDoc))
					{
						// Closed, marked as not autoprocessed and action executed, with who and
						// when, then saved and refreshed on its own.
						posVm.Poco.Status = posVm.Poco.Status.ChangeToClosed().ChangeToIsnotAutoProcessed().ChangeToActionExecuted();
						posVm.Poco.ErledigtVon = _loginService.LoggedInUser;
						posVm.Poco.ErledigtAm = DateTime.Now;
						_agendaService.CreateUpdateAgendaEintrag(posVm.Poco);

						LoadPositionenReloadByPK(posVm.Poco).FireAndLogException(Logger);
					}
				}

				return (null, null);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Fehler beim Erstellen der Exportdatei von Bestellungen.");

				// Agenda neu laden, für den Fall, dass es 'halb' funktioniert hat.
				LoadPositionenReloadByPK(exportedAgendaEintraege.Select(x => x.Poco).ToList()).FireAndLogException(Logger);

				return (null, "Beim Erstellen der Exportdatei von Bestellungen ist ein Fehler aufgetreten.\n\n" +
					"Laden Sie die Daten in der Agenda zur Sicherheit neu, um nicht mit veralteten Daten zu arbeiten.\n" +
					"Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
			}
		}
	}
}
