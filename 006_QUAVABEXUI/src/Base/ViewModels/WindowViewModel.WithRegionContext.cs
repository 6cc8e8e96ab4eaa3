using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using QUAVABEX.LoggingMS;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.Negotiation;
using QUAVABEX.UI.Base.Regions;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls.Dialogs;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Prism.Regions;
using Unity;
using DependencyAttribute = Unity.DependencyAttribute;
using QUAVABEX.UI.Base.CloseStrategies;

namespace QUAVABEX.UI.Base.ViewModels {
	/// <summary>
	/// Klasse für eine einzelne View in einer IRegion. Dieses View Model ist mit der View bereits verknüpft.
	/// Diese Klasse übernimmt die Initialisierung als Child view *oder* als Popup und alle daraus folgenden Kleinigkeiten.
	/// Hierzu zählen das Setzen der Commands und das Dispose-Pattern.
	/// Überschreibe OnInitialize um deine Initialisierungen zu starten.
	/// Überschreibe 
	/// - OnLoadContent(), wenn du die Dienste brauchst, die der Dispatcher anbietet.
	///		Veränderung: Die Erstellung/Laden des Contents muss von einem Thread aufgerufen werden, der die selbe Konfiguration wie
	///		der Dispatcher der View hat. (Bei Worker führt das evt zu einem Problem, da dieser einen eigenen Dispatcher erstellt, der nicht der
	///		Dispatcher der View ist!). Ursache die Threads seit einigen Versionen nicht dasselbe Verhält wieder die ausgeführten Begin. 
	///		Dies wird deshalb bemerkt, da Delegates nicht mehr Hinreichend und lokale Methoden zum Einsatz kommen.
	///		Alle Dispatcher.Begin und Thread verhalten sich Problemfrei und können sicher erstellt werden.
	/// - OnCloseContent(), wenn es eine hart Regel ist, das der Inhalt nur geschlossen werden kann, wobei diese Regel auch von Schließvorgängen anderer
	///		Inhalte beinflussbar ist, die in der aktuellen Anzeige angezeigt werden oder als Kind/Schwester davon erstellt sind. (Es sind diese 
	///		Inhalte davon gemeint, zu deren Kindern man einen Ereignisablauf ohne invalide oder unzulässige Datenzustände definieren kann!)
	/// 	In allen anderen Fällen solle dies bald vermieden werden, da dann eine Erweiterung ohne erneute Kompilierung der Ausgangsklasse deaktiviert wird.
	/// </summary>
	/// <typeparam name="TNotification"></typeparam>
	public abstract class WindowViewModel<TNotification, TRegionContext> : BindableBase, IWindowViewModel
		where TNotification : Confirmation
	{
		#region Unity Inject
		/// <summary>
		/// Dieses Eigenschaft wird per Unity injected
		/// </summary>
		[Dependency]
		public IUnityContainer UnityContainer { get; set; }

		#endregion

		private Dispatcher _currentDispatcher;

		public Dispatcher CurrentDispatcher {
			get { return _currentDispatcher; }
		}

		#region Unity Inject
		/// <summary>
		/// Dieses Eigenschaft wird per Unity injected
		/// </summary>
		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		/// <summary>
		/// Dieses Eigenschaft wird per Unity injected
		/// </summary>
		[Dependency]
		public INegotiator Negotiator { get; set; }

		/// <summary>
		/// Dieses Eigenschaft wird per Unity injected
		/// </summary>
		[Dependency]
		public IZoomService ZoomService { get; set; }

		private ILogger _logger;
		/// <summary>
		/// Ermöglicht den Inhalt abzufragen/setzen
		/// </summary>
		[Dependency]
		public ILogger Logger {
			get {
				// Before injection, or after null is injected, the shared UI logger is used.
				return _logger ?? BDSUILog.Logger;
			}
			set {
				_logger = value;
			}
		}

		#endregion Unity Inject

		private bool _isInitialLoad = true;
		private bool _isInitialShow = true;
		private INotification _notification;
		System.Action IInteractionRequestAware.FinishInteraction { get; set; }
		INotification IWindowViewModel.Notification { get {
				return _notification;
			}}
		INotification IInteractionRequestAware.Notification
		{
			get { return _notification;}
			set {
				// Assigning the same instance does nothing, so no reload and no change event
				// occur.
				if (_notification != value) {
					_notification = value;
					OnNotification(_notification);
					RaisePropertyChanged(nameof(Notification));
				}
			}
		}
		/// <summary>
		/// Versucht eine erneute Notification an den Inhalt des Views zu übergeben. Bei Fehler wird kein Inhalt geladen. 
		/// Bei großen Nutzerinteraktionen vorher nochmal nachfragen. Wird nur für spezielle Durchgriffsanwendungsfälle verwendet.
		/// </summary>
		/// <param name="notification"></param>
		public async Task<bool> TrySetNotification(INotification notification) {
			// Passing the current notification again counts as success and leaves the loaded
			// content untouched.
			if (notification == ((IInteractionRequestAware)this).Notification) {
				return true;
			}
			bool canLoad = false;
			if (IsContentLoaded) {
				if (await CloseContent(CloseContentReason.Exit)) {
					// CloseContent normally unloads already, so the content is unloaded here only
					// if it is still loaded.
					if (_isContentLoaded) {
						await UnloadContent();
					}
					canLoad = true;
				}
			} else { canLoad = true;  }
			// The setter below triggers OnNotification, which starts LoadContent for the new
			// notification.
			if (canLoad) {
				((IInteractionRequestAware)this).Notification = notification;
			} else {
				_logger.LogDebug("Notification konnte nicht gesetzt werden, da CloseConent den alten Content nicht geschlossen hat.");
			}
			return canLoad;
		}

		/// <summary>
		/// Hierüber wird der Context geliefert; dies ist Abhängig von der Regionsart Single oder All
		/// Dieses Abstrakte Objekt darf nicht statt der TNotification verwendet werden! Es wird automatisch in TNotification umgewandelt.
		/// Besitzprinzipien
		/// All: Der Inhalt bleibt bestehen, auch wenn die ContenView gewechselt wird. Für jeden Inhalt wird eine ContentView erstellt, die es so lange gibt
		///		bis diese Region endet. D.h. Die ContentView (mit UI-Phänomenen davon) statt vom Inhalt abhängig.
		/// Single: Es gibt ein ContentView für die Region. Der Inhalt ist vom Anzeigeinhalt abhängig. Bei Inhaltswechsel ist die letzte Änderung verloren!
		/// </summary>
		public Prism.Common.ObservableObject<object> ObservableRegionContext {
			get { return _observableRegionContext; }
			set {
				// A local function is used so that -= removes the handler added by an earlier set.
				// Delegates to the same method on the same instance compare equal.
				void ObsRegionCtxChanged(object sender, PropertyChangedEventArgs e) { RaisePropertyChanged(nameof(RegionContext)); };
				if (_observableRegionContext != null) {
					_observableRegionContext.PropertyChanged -= ObsRegionCtxChanged;
				}
				_observableRegionContext = value;
				if (_observableRegionContext != null) {
					_observableRegionContext.PropertyChanged += ObsRegionCtxChanged;
				}
				// Raises the RegionContext change once for the newly assigned context, even when
				// the new value is null.
				ObsRegionCtxChanged(null, null);
				if (ObservableRegionContext?.Value != null && !_isContentLoaded) {
					// Loading is deferred to the view's dispatcher at Input priority. The
					// condition is checked again inside because another path may load content or
					// clear the context before the queued call runs.
					CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => {
						if (ObservableRegionContext?.Value != null && !_isContentLoaded) {
							TaskTools.FireAndLogException(LoadContent(), Logger);
						}
					}));
				}
			}
		}

		private Prism.Common.ObservableObject<object> _observableRegionContext;

		/// <summary>
		/// Hierüber wird der die Referenz auf den tatsächlichen valuen Context geliefert
		/// Gibt es mehr als einen (bei mehreren verschachtelneden Regions) wird der tiefst liegende gelifert, bei NULL sind alle im Stapel vorher NULL.
		/// </summary>
		public TRegionContext RegionContext {
			get {
				return (TRegionContext)ObservableRegionContext?.Value;
			}
		}

		/// <summary>
		/// Hierüber wird der die Referenz auf den tatsächlichen valuen Context geliefert
		/// Gibt es mehr als einen (bei mehreren verschachtelneden Regions) wird der tiefst liegende gelifert, bei NULL sind alle im Stapel vorher NULL.
		/// </summary>
		public object TopRegionContext {
			get {
				dynamic topContext = RegionContext;
				// The walk is resolved at run time through dynamic. Every context in the chain
				// must expose a RegionContext member, otherwise the runtime binder throws.
				while (topContext != null && topContext.RegionContext != null) {
					topContext = topContext.RegionContext;
				}
				return topContext;
			}
		}

		/// <summary>
		/// Dieses Eigenschaft kann von dem Programm genutzt werden, um die RequestsHandler Klassen zuzuordnen, welche die Anfragen dieses Views bearbeitet.
		/// In der View muss dann die InteractionRequest als Eigenschaft auf das entsprechende Element der View geknüpft seinen.
		/// Dies Interactions können wenn sie wahrscheinlich von mehreren Ebenen bearbeitet werden müssen auch in den anderen View Models verwendet werden. In diesem Fall
		/// können einzelne bearbeitet werden.
		/// </summary>
		public object RequestsHandledBy { get; set; }

		/// <summary>
		/// Standard MessageBoxRequest. Verwendet die MessageBox
		/// </summary>
		public DialogInteractionRequest<MessageBoxNotification> MessageBoxRequest { get; private set; }

		/// <summary>
		/// Standard WaitDialogRequest. Verwendet das WaitDialog als Default.
		/// </summary>
		public DialogInteractionRequest<WaitViewNotification> WaitDialogRequest { get; private set; }

		/// <summary>
		/// Standard WaitDialogRequest. Verwendet das WaitDialog als Default.
		/// </summary>
		public DialogInteractionRequest<WaitViewNotification> WaitDialogSeparateUIThreadRequest { get; private set; }

		/// <summary>
		/// Command für "Anwendung schließen". Klick auf Anwendung schließen
		/// Der Default verbindet diesen direkt mit CloseView().
		/// </summary>
		public DelegateCommand CloseCommand { get; set; }

		public event EventHandler NotificationChanged;
		
		#region Debug

		public bool IsDebug { get; set; }

		#endregion

		#region ZoomService

		public double ZoomFactor {
			get { return ZoomService.ZoomFactor; }
			set { ZoomService.ZoomFactor = value; }
		}

		public string ZoomFactorInToolTip {
			// With a ZoomFactor of 1.25, this text shows 125%.
			get { return @"Zoom vergrößern (" + (ZoomFactor * 100).ToString() + @"%)"; }
		}

		public string ZoomFactorOutToolTip {
			get { return @"Zoom verkleinern (" + (ZoomFactor * 100).ToString() + @"%)"; }
		}

		#endregion ZoomService

		/// <summary>
		/// Erfragt, ob dieses Fenster sein eigener ist, bzw. ob von außerhalb ein Fenster bereitgestellt wird.
		/// </summary>
		public bool IsOwnWindow { get; set; }

		/// <summary>
		/// Erfragt, ob dieser View modal sein muss. Wichtig wenn IsOwnWindow false ist.
		/// </summary>
		public bool IsModal { get { return _isModal; } set { SetProperty(ref _isModal, value); } }

		#region closeStrategy

		/// <summary>
		/// Compositum Architektur: Es wird jeder Child mit Parent closed. Hierüber wird die Relation zwischen Parent und Child beschrieben.
		/// Bei null wird CloseContentStrategy als default verwendet.
		/// </summary>
		public ICloseStrategy CloseStrategy { 
			// While no strategy is set, each read returns a new CloseContentStrategy instance.
			get { return _closeStrategy??new CloseContentStrategy(); }
			set {
				if (value != null) {
					_closeStrategy = value; 
				} else {
					// Null is rejected, so once a strategy is set it can only be replaced and
					// never cleared.
					Logger.LogError("It was tried to set the CloseStrategy to NULL, it is ignored.");
				}
			}
		}
		private ICloseStrategy _closeStrategy;

		private HashSet<IWindowViewModel> _children = new HashSet<IWindowViewModel>();

		/// <summary>
		/// If registered children are still there on closeing the window, also the children will be still in memory. Therefore you rely if the children
		/// has a close strategy defined the moved the preventing logic from CloseView() to CloseContent().
		/// </summary>
		public bool KeepChildsAliveOnCloseView { get; set; }

		public void RegisterChild(IWindowViewModel child) {
			// The set ignores duplicates, so registering the same child twice keeps one entry and
			// only logs a warning.
			if (!_children.Add(child)) {
				Logger.LogWarning("RegisterChild was called but the child was already known.");
			}
		}
		public void UnregisterChild(IWindowViewModel child) {
			if (!_children.Remove(child)) {
				Logger.LogWarning("UnregisterChild was called but the child was not known.");
			}
		}
		#endregion closeStrategy

		#region NavigationContext
		public IRegionNavigationService NavigationService { get; private set; }
		#endregion

		
		/// <summary>
		/// Erfragt, ob der Inhalt geladen ist. Setzt den Inhalt.
		/// Wird von der Ableitenden Klasse mittels OnLoadContent gesetzt. (Der Ableitungklasse wird empfohlen OnLoadContent zu implementieren und nicht selber zu setzen!)
		/// 
		/// Der Default verbindet diesen direkt mit tatsächlichen Inhalt der Region.
		/// </summary>
		public bool IsContentLoaded { get { return _isContentLoaded; } }

		/// <summary>
		/// Diese Variable soll von der konkreten ViewModel gesetzt werden, wenn OnLoadContent aufgerufen wird!
		/// </summary>
		bool _isContentLoaded;

		/// <summary>
		/// Erfragt, ob CloseContent geöffnet ist. Dies ist nun das Zeichen, dass der Inhalt wirklich angezeigt wird, daher setzten die CloseContent-Funktion dies am besten nicht direkt.
		/// </summary>
		public bool IsContentShown { get { return _isContentShown; } }

		/// <summary>
		/// Diese Variable soll von der konkreten ViewModel nicht direkt gesetzt werden, wenn OnShowContent aufgerufen wird!
		/// </summary>
		bool _isContentShown;

		/// <summary>
		/// Erfragt, ob dieser View modal sein muss. Wichtig wenn IsOwnWindow false ist.
		/// </summary>
		bool _isModal;

		/// <summary>
		/// Implementiert @IsSaveRequired. Dies Klasse nutzt aber auch die NotifyPropertyChanged/Changing Methoden von @BindableBase oder @ReactiveObject
		/// Hierzu muss die Ableitende Klasse diese überschreiben und bestimmen, was Änderungen am Inhalt sind und was "nur" Informationen sind, die gemerkt werden.
		/// </summary>
		public virtual bool IsSaveRequired {
			get { return false; }
		}

		/// <summary>
		/// Umschließende Funktion für OnInitialize. Barunschließt die Initalisierung der Klasse um an einigen Orten Code zu sparen.
		/// Diese kann auch überschrieben werden, falls für die Ableitenden Klassen notwendig. Hängt aber eine diese Funktion von den parametern der Basisklasse ab,
		/// sollte trotzdem diese aufgerufen werden nach möglichkeit sogar im ersten Statement.
		/// OnInitialize wird aufgerufen, damit nichts geändert werden muss!
		/// </summary>
		public void Initialize() {
			// The dispatcher of the calling thread is captured. Initialize must therefore run on
			// the view's UI thread, because all later dispatching uses it.
			_currentDispatcher = Dispatcher.CurrentDispatcher;
			RequestsHandledBy = null;
			MessageBoxRequest = new DialogInteractionRequest<MessageBoxNotification>();
			WaitDialogRequest = new DialogInteractionRequest<WaitViewNotification>();
			WaitDialogSeparateUIThreadRequest = new DialogInteractionRequest<WaitViewNotification>();
			// Resetting the flag allows an instance to be initialized again after Deinitialize.
			_deInitialized = false;
			OnInitialize();
		}

		/// <summary>
		/// Diese Public Funktion darf nur von @CloseCommand_Execute und @CloseView() aufgerufen werden!
		/// Der Inhalt wird geladen. Falls bereits ein Inhalt geladen ist wird er zuerst entfernt.
		/// Sollte der Inhalt schon angezeigt werden, kann man die Logik dafür in _isContentLoaded überschreiben aber unbedingt diese ausführen!
		/// Sollte der Content Entladen sein kann (und sollte) _isContentLoaded verwendet werden!
		/// Der Dispatcher besitzt den Zustand Entladen bereits, es ist also unnötig ihn später zu prüfen.
		/// WindowViewModel.OnLoadContent stellt den Automatismus bereit, die Funktion von außerhalb emulieren zu können.
		/// Im ersten statement wird überprüft ob der Inhalt geladen ist, und er wird in OnLoadContent aufgerufen.
		/// </summary>
		/// <returns></returns>
		public async Task LoadContent() {
			Logger.LogDebugWC("...");
			if (_isContentLoaded) {
				Logger.LogWarning("Es ist bereits ein anderer Inhalt in dieser View geladen. Der alte Inhalt muss zuerst entladen werden!");
				await UnloadContent();
			}
			_isContentLoaded = true;
			OnLoadContent(_isInitialLoad);
			// The first load never schedules ShowContent itself; showing is left to navigation.
			// Every later load queues ShowContent on the view's dispatcher and does not await it.
			if (!_isInitialLoad) {
				Logger.LogDebugWC("... Dispatch ShowContent");
				TaskTools.FireAndLogException(_currentDispatcher.InvokeAsync(ShowContent).Task.Unwrap(), Logger,
					"Fehler bei ShowContent durch LoadContent.");
			}
			// This is cleared only after OnLoadContent, so overrides see true exactly once.
			_isInitialLoad = false;
			// An empty property name tells WPF bindings that all properties of this instance
			// changed.
			RaisePropertyChanged("");
		}

		/// <summary>
		/// Diese Funktion ist die ShowContent Funktion, falls der Inhalt bereits geladden ist der Setzt aber lediglich den Inhalt. Ansonsten
		/// wird der Inhalt zuerst geladen.
		/// Diese Funktion soll nur von WindowViewModel aufgerufen werden.
		/// </summary>
		/// <returns></returns>
		public async Task ShowContent() {
			Logger.LogDebugWC("...");
			if (_isContentShown) {
				return;
			}
			if (!_isContentLoaded) {
				await LoadContent();
			}
			if (ZoomService != null) {
				// Removing the handler before adding it keeps exactly one subscription when
				// ShowContent runs more than once.
				ZoomService.ZoomFactorChanged -= new EventHandler(ZoomService_ZoomFactorChanged);
				ZoomService.ZoomFactorChanged += new EventHandler(ZoomService_ZoomFactorChanged);
			}
			// The flag is set before OnShowContent so that a re-entrant ShowContent returns early.
			// It is reset if OnShowContent throws, which lets a later show retry.
			_isContentShown = true;
			try {
				await OnShowContent(_isInitialShow);
			}
			catch (Exception ex) {
				Logger.LogError(ex, "OnShowContent hat Fehler geworfen");
				_isContentShown = false;
				throw;
			}
			_isInitialShow = false;
		}

		/// <summary>
		/// Versucht den Inhalt zu schließen. Dieser ruft nicht OnCloseContent auf sondern prüft diese Operation durch die Eigenschaften selber.
		/// Sie wird ebenfalls von CloseView aufgerufen. Gleiches gilt: Der CloseContent kann (und sollte) unbedingt überschrieben werden. Das
		/// Vorrangingste ist in der Günde die miteinander verbunden werden, die direkt, ohne Eltern/Kind, verwandt sind!
		/// </summary>
		/// <param name="reason">Grund für den Aufruf. Bei CloseView dieser, im anderen Fall UnloadedContent</param>
		/// <returns></returns>
		public async Task<bool> CloseContent(CloseContentReason reason) {
			Logger.LogDebugWC("...");
			if (!_isContentShown) {
				return true;
			}
			bool isCloseAllowed = true;

			isCloseAllowed = await OnCloseContent(reason);
			// An unload caused by UnloadedContent must always succeed, so a veto from
			// OnCloseContent is overridden here.
			if (reason == CloseContentReason.UnloadedContent && !isCloseAllowed) {
				Logger.LogWarning("CloseContent wurde mit Grund {0} aufgerufen aber OnCloseContent hat das schließen verweigert. Es wird trotzdem geschlossen.", reason);
				isCloseAllowed = true;
			}

			if (isCloseAllowed) {
				// The shown flag is cleared before UnloadContent runs. UnloadContent then takes
				// its unload branch instead of calling CloseContent again, which prevents endless
				// recursion.
				_isContentShown = false;
				if (ZoomService != null) {
					ZoomService.ZoomFactorChanged -= new EventHandler(ZoomService_ZoomFactorChanged);
				}
				await UnloadContent();
			}
			return isCloseAllowed;
		}

		/// <summary>
		/// Wird CloseView aufgerufen entscheidet diese Funktion auch ob der Inhalt gezeigt oder entladen wird (Dies wurde im tatsächlichen Inhalt implementiert).
		/// Dieses füllt alle geöffneten Requests.
		/// </summary>
		/// <param name="action"></param>
		public async Task<bool> CloseView(CloseContentReason action) {
			Logger.LogDebugWC("... CloseContent");
			bool close;
			// A shown content may veto the close. Content that is only loaded is unloaded without
			// asking.
			if (_isContentShown) {
				close = await CloseContent(action);
			} else {
				if (_isContentLoaded) {
					await UnloadContent();
				}
				close = true;
			}
			// The view is closed only when the content agreed to close.
			if (close) await CloseView();
			return close;
		}

		/// <summary>
		/// De-Initialisierung des ViewModel (Wichtig: ViewModel, nicht der Content selber!)
		/// </summary>
		[Obsolete("Was renamed to deinitialize")]
		void IWindowViewModel.Dispose() {
			Deinitialize();
		}

		/// <summary>
		/// De-Initialisierung des ViewModel (Wichtig: ViewModel, nicht der Content selber!)
		/// </summary>
		public void Deinitialize() {
			// A second call returns immediately, so OnDeinitialize runs only once per
			// initialization.
			if (_deInitialized) return;
			_deInitialized = true;
			// OnDeinitialize runs while Region, children and requests are still set, so overrides
			// can still use them.
			OnDeinitialize();
			Region = null;
			NavigationService = null;
			_children.Clear();
			((IInteractionRequestAware)this).FinishInteraction = null;
			RequestsHandledBy = null;
			WaitDialogRequest = null;
			WaitDialogSeparateUIThreadRequest = null;
			MessageBoxRequest = null;
		}
		bool _deInitialized;

		public virtual void OnNavigatedTo(NavigationContext navigationContext)
		{
			NavigationService = navigationContext.NavigationService;

			// Übergeben der Notification
			if (navigationContext.Parameters.TryGetValue("notification", out object n)) {
				((IInteractionRequestAware)this).Notification = (TNotification)n;
			}
			((IInteractionRequestAware) this).FinishInteraction = navigationContext.Parameters["finishInteraction"] as Action;

			// Views reached through navigation default to CloseViewStrategy unless a strategy was
			// set before. Without navigation, the getter falls back to CloseContentStrategy.
			if (_closeStrategy == null) {
				CloseStrategy = new CloseViewStrategy();
			}
			TaskTools.FireAndLogException(ShowContent(), Logger);
		}

		/// <summary>
		/// Erfragt, ob die Ereignsquelle eine erlaubte Quelle ist.
		/// Wichtig: Hier findet komischerweise die Unterscheidung der verschiedenen Ziele der Navigation satt. Dies Funktion wird automatisch bei
		/// jeden anderen View aufgerufen. (Wozu auch welche anderen View's?)
		/// 
		/// Wenn der View (bzw der Mechanismus der den View steuert/routet) schon zuordnen kann, daß es für den View keine gültige Quellen gibt, 
		/// muss der Tarket View nicht der Tarket View sein. Der Default für die Basisklasse ist also "true", 'Caching' aber false. Der Default soller also
		/// nie zu einem Absturz führen, sondern den Wiederverwendungsmechanismus von PRISM an der Stelle überschreiben.
		/// </summary>
		/// <param name="navigationContext"></param>
		/// <returns></returns>
		public virtual bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}

		/// <summary>
		/// Diese Menthode besagt ob der View verlassen werden kann. Sie wird immer dann aufgerufen, wenn ein bestimmter View von einer
		/// bestimmten sichtbaren or sichtbar werdenden Region verschwinden soll.
		/// Im Default wird hier gefragt ob dieser Inhalt der Inhalt ist der von der Region austauscht werden soll. Der Austausch wird auch in
		/// der Union von mehreren Instanzen des selben Types derart unterschieden. 
		/// Ergänzend: Gefragt wird zuerst ob der View vom Inhalt aus sicht der Region überhaupt derjenige ist, der von anderen Inhalten überlagert oder zerstört
		/// wird. Wird mittels
		/// </summary>
		/// <param name="navigationContext"></param>
		/// <param name="continuationCallback"></param>
		public virtual async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
		{
			bool allowNavigation;
			if ((navigationContext.NavigationService as Regions.RegionNavigationService)?.RegionNavigationContentLoader is Regions.RegionNavigationContentLoader navigationLoader) {
				var target = navigationLoader.GetNavigationTarget(navigationContext.NavigationService.Region, navigationContext);
				// Navigation is accepted only when the target view found by the loader has this
				// instance as its DataContext.
				allowNavigation = this == (target as FrameworkElement)?.DataContext;	// Die NonPreview Views besitzen Contexte! Lediglich der Content ist die Preview
			} else {
				Logger.LogError("The WindowViewModel expects that NavigationService and RegionNavigationContentLoader are from the QUAVABEX.UI library.");
				allowNavigation = IsNavigationTarget(navigationContext);
			}

			if (allowNavigation) {
				bool isSameNotification;
				if (navigationContext.Parameters.TryGetValue("notification", out object n)) {
					// This is reference equality, so an equal but distinct notification object
					// still closes the current content.
					isSameNotification = ((IInteractionRequestAware) this).Notification == n;
				} else {
					isSameNotification = true;
				}
				if (isSameNotification) {
					allowNavigation = true;
				} else {
					allowNavigation = await CloseContent(CloseContentReason.Exit);
				}
			} else {
				// The cases are matched in order, so the more specific region types must stay
				// before the Region case that would also match them.
				switch (navigationContext.NavigationService.Region) {
					case AllActiveRegion _: //erst hier als Hautklasse, dann als Basisklasse ansetzen
						allowNavigation = true;
						break;
					case SingleActiveRegion _:
						allowNavigation = await CloseContent(CloseContentReason.Exit);
						break;
					case Region _:
						allowNavigation = true;
						break;
					default:
						allowNavigation = true;
						Logger.LogError("Unknown type of region was encountered in ConfirmNavigationRequest, therefore navigation is allowed.");
						break;
				}

			}
			Logger.LogDebug("ConfirmNavigationRequest allowNavigation was {0}", allowNavigation);
			// Every path above reaches this line, so the callback is invoked exactly once with the
			// decision.
			continuationCallback(allowNavigation);
		}

		public virtual void OnNavigatedFrom(NavigationContext navigationContext) {
		}

		[Obsolete("Renamed to NotificationTyped, because that is the real meaning.")]
		protected TNotification WindowNotification { get { return NotificationTyped; } }

		protected TNotification NotificationTyped { get; private set; }

		protected virtual void OnInitialize() {
			CloseCommand = new DelegateCommand(CloseCommand_Execute);
		}

		/// <summary>
		/// Diese Funktions ist für den benötigten Userlevel und allen anderen Anforderungen an den Inhalt zuständig.
		/// Wird von LoadContent oder OnShowContent im ersten Statement aufgerufen. Dies hängt davon ab, ob die Ladung asynchron geplant wurde oder nicht.
		/// Die Funktion wird aufgerufen, nachdem der Inhalt durch LoadContent gesetzt wurde. Das impliziert im Default die Verlinkung.
		/// Dieser Punkt sollte nur von den Klassen verwendet werden, die ausdrücklich und, unter Berücksichtigung der hinterer Anforderung, mit dem Dispatcher
		/// besonders umgehen können.
		/// </summary>
		/// <param name="initialLoad"></param>
		protected virtual void OnLoadContent(bool initialLoad) {
		}

		/// <summary>
		/// Hiermit kann der Inhalt angezeigt werden.
		/// </summary>
		/// <param name="initialShow"></param>
		/// <returns></returns>
		protected virtual Task OnShowContent(bool initialShow) {
			return Task.CompletedTask;
		}

		/// <summary>
		/// Soll geprüft werden, ob die View verlassen werden kann, sollte diese Funktion 
		/// </summary>
		/// <returns>Sollte true zurückgegeben werden, dann wird der View verlassen.</returns>
		[NotNull]
		protected virtual async Task<bool> OnCloseContent(CloseContentReason reason) {
			if (_children.Any()) {
				var result = true;
				// The child set is copied because closing a child can unregister it and modify the
				// set during iteration.
				foreach (var child in _children.ToList()) {
					// The loop stops at the first child that refuses. Children earlier in the set
					// stay closed, and the order of a HashSet is not defined.
					result = await child.CloseStrategy.Close(reason, child);
					if (!result) {
						break;
					}
				}
				return result;
			}
			return true;
		}

		protected virtual void OnUnloadContent() {
		}

		protected virtual void OnDeinitialize() {
		}

		/// <summary>
		/// Zeigt ein WaitDialog über dem aktuellen Dialog an. Blockiert den Rest der Anwendung nicht. Der Aufrufer sollte jedoch eine Logik implementieren, die
		/// die Rest der Anwendung blockiert.
		/// </summary>
		/// <param name="content"></param>
		/// <param name="work"></param>
		/// <param name="title"></param>
		/// <param name="useDifferentUIThread"></param>
		/// <returns>Task mit true wenn Aufgabe ausgeführt wurde; false bedeutet die Aufgabe wurde abgebrochen</returns>
		protected async Task<bool> ShowWaitDialog(string content, string title, Action<CancellationToken, IProgressViewModel> work, bool useDifferentUIThread = false) {
			// The dialog request is chosen by useDifferentUIThread, and both requests are created
			// in Initialize.
			var request = useDifferentUIThread ? WaitDialogSeparateUIThreadRequest : WaitDialogRequest;
			var dialog = await request.Raise(new WaitViewNotification {
				Content = content,
				Title = title,
				Work = work,
			});
			// A confirmed dialog means the work finished. Otherwise any captured exception is
			// rethrown, and a plain cancel returns false.
			if (dialog.Confirmed) {
				return true;
			}
			if (dialog.Exception != null) {
				throw dialog.Exception;
			}
			return false;
		}

		/// <summary>
		/// Prüft rekursiv trenn unterhalb einer View eine Save Operation notwendig ist.
		/// </summary>
		/// <returns></returns>
		protected bool IsSaveRequiredRecursive() {
			// Only direct children are checked, through their own IsSaveRequired. The recursion
			// goes only as deep as each child's IsSaveRequired goes.
			if (IsSaveRequired == false && _children.Any()) {
				bool saveRequired = false;
				foreach (var child in _children) {
					saveRequired |= child.IsSaveRequired;
				}
				return saveRequired;
			}
			return IsSaveRequired;
		}

		private void OnNotification(INotification notification) {
			// NotificationTyped becomes null when the notification is not a TNotification.
			NotificationTyped = notification as TNotification;
			// The load runs without being awaited, so NotificationChanged may fire before loading
			// finishes. Failures are only logged.
			TaskTools.FireAndLogException(LoadContent(), Logger);
			NotificationChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Wird aufgerufen, wenn der Content komplett entladen werden soll. Der Content wird "eingefroren". Die Performance Anforderungen des nun
		/// eingefrorenen Contents sind minimal. 
		/// Ob die Ausführung von OnCloseContent verbunden ist, wurde noch nicht entschieden.
		/// </summary>
		/// <returns></returns>
		public async Task UnloadContent() {
			Logger.LogDebugWC("...");
			// A shown content is closed first with UnloadedContent, which cannot be vetoed.
			// CloseContent then calls back into UnloadContent, which reaches the loaded branch
			// below.
			if (_isContentShown) {
				await CloseContent(CloseContentReason.UnloadedContent);
			}
			else if (_isContentLoaded) {
				Logger.LogDebugWC("Der Inhalt wird entladen.");
				OnUnloadContent();
				_isContentLoaded = false;
			}
			else {
				Logger.LogDebugWC("Der Inhalt wurde bereits entladen!");
			}
		}

		async void CloseCommand_Execute() {
			Logger.LogDebugWC("... CloseContent");
			if (await CloseContent(CloseContentReason.Exit)) {
				await CloseView();
			}
		}

		/// <summary>
		/// Schließt den View. Im Default wird getestet, ob der Inhalt gezeigt wird. Zuerst wird CloseContent aufgerufen, dann wird CloseView aufgerufen.
		/// Dabei wird versucht den Action Handler zu schließen. Daher ist es wichtig für alle Contents, die PRISM halten einen Action Register zu
		/// setzen!
		/// </summary>
		/// <returns></returns>
		public async Task CloseView() {
			// This is reached after a successful CloseContent, when the content is normally
			// already unloaded.
			if (_isContentLoaded) {
				await UnloadContent();
			}
			((IInteractionRequestAware)this).FinishInteraction?.Invoke();
			CloseViewInRegion();
		}

		/// <summary>
		/// Soll dafür sorgen, dass der View aus der Region entfern wird, damit der Speicher wieder frei wird.
		/// </summary>
		private void CloseViewInRegion()
		{
			// The region is read before the children are closed, because closing children does not
			// change it.
			var region = Region;
			if (!KeepChildsAliveOnCloseView) {
				// A copy is iterated because each child's close can unregister it from this set.
				// The children's CloseView tasks are not awaited.
				foreach (var child in _children.ToList()) {
					child.CloseView();
				}
			}
			if (region == null) return;
			// The view is found by its DataContext. Deinitialize runs only when a matching view
			// was removed.
			var foundView = region.Views.FirstOrDefault((v) => (v as BaseUserControl)?.DataContext == this);
			if (foundView != null) {
				region.Remove(foundView);
				Deinitialize();
			} else {
				Logger.LogWarning("View in Region nicht gefunden!");
			}
		}

		/// <summary>
		/// Erzeugt den Aufruf via OnPropertyChanged.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ZoomService_ZoomFactorChanged(object sender, EventArgs e) {
			RaisePropertyChanged(nameof(ZoomFactor));
			RaisePropertyChanged(nameof(ZoomFactorInToolTip));
			RaisePropertyChanged(nameof(ZoomFactorOutToolTip));
		}

		/// <summary>
		/// Ermöglicht den Zugriff auf den Tatsächlichen View
		/// </summary>
		protected IRegion Region { get; private set; }

		/// <summary>
		/// In den ViewAdded wird die Referenz auf das Parent gesetzt.
		/// </summary>
		public object ParentViewModel { get; private set; }

		/// <summary xml:lang="de">
		/// Die Region ist in die View reingetragen und wir bekommen Bescheid darüber. Damit erhalten wir auch die Referenz auf die Region
		/// Damit ist der tatsächliche Anzeigemechanismus angedacht.
		/// </summary>
		/// <param name="newRegion"></param>
		/// <param name="parentViewModel"></param>
		public void ViewAdded(IRegion newRegion, object parentViewModel) {
			
			Region = newRegion;
			ParentViewModel = parentViewModel;
			// Only parents that are IWindowViewModel instances track this child for closing and
			// save checks.
			if (ParentViewModel is IWindowViewModel parent) {
				parent.RegisterChild(this);
			}
			OnViewAdded();
		}

		protected virtual void OnViewAdded() {
		}

		/// <summary>
		/// In den ViewAdded wird die Referenz auf das Parent gesetzt.
		/// </summary>
		public void ViewRemoved(IRegion oldRegion) {
			// The child is unregistered before the references are cleared, because the parent is
			// reached through ParentViewModel.
			if (ParentViewModel is IWindowViewModel parent) {
				parent.UnregisterChild(this);
			}
			OnViewRemoved();
			ParentViewModel = null;
			Region = null;
		}

		protected virtual void OnViewRemoved() {
		}

		public bool IsActive {
			get { return _isActive; }
			set {
				// The event fires only on a real change, so setting the same value again raises
				// nothing.
				if (_isActive != value) {
					_isActive = value;
					IsActiveChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		bool _isActive;

		public event EventHandler IsActiveChanged;
	}
}
