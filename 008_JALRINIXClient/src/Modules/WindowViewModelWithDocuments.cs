/*
 * Keeps an attachment list for the active position of a grid window and reloads it only when
 * needed. After a delayed change of active position, the list is reloaded only if the
 * (documentPossible, kopfId) pair differs from the last load or ForceLoadDocuments is set.
 * Toggling IsDocumentPinned raises PropertyChanged, which routes to HandleDokumente: a pinned
 * state disables attachments, an unpinned one reloads them. The pinned item lives in PinnedBeleg
 * and is found again by Id whenever Positionen is replaced. Load and scan commands are created in
 * OnInitialize, raise the DocumentLoad or DocumentScan events with a mode number and close the
 * popup.
 */
#region Imports

using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using System.ComponentModel;
using JALRINIX.Services;
using JALRINIX.Common.Services;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Services.Impl;


#endregion

namespace JALRINIX.Client.Modules
{
    public abstract class WindowViewModelWithDocuments<TNotification, TRegionContext,TPosVM,TActivePosVM> : WindowViewModelWithGrid<TNotification, TRegionContext,TPosVM,TActivePosVM>
        where TNotification : Confirmation
    {
        /// <summary>
        /// Starts enabled; the pinned branch of HandleDokumente and LoadDocumentsNoDocumentPossible
        /// switch it off.
        /// </summary>
        bool _dokumenteEnabled = true;

        (bool documentPosSelected,int? headerId) _lastLoadedDokumentPositionId;
        /// <summary>
        /// Set by ReloadData and cleared once HandleActivePositionChangeDelayed has reloaded, so
        /// exactly one delayed change bypasses the skip check.
        /// </summary>
        protected bool ForceLoadDocuments = false;

        private string _dokumenteDisabledText;
        private ObservableCollection<DocumentAttached> _dokumente;

        public const string PIN_DISABLED_ATTACHMENT = "Bei angepinntem Beleg kein zusätzlicher Anhang möglich";

        /// <summary>
        /// The item whose IsBelegPinned flag is currently set; PinDocument and
        /// RestorePinStateAfterReload keep the flag on this one instance.
        /// </summary>
        protected IPinableVM PinnedBeleg;

        private bool _isRulerShown;
        private bool _isDocumentPinned;

        protected WindowViewModelWithDocuments()
        {
            // Listens to its own notifications so that pinning and replacing Positionen trigger
            // HandleDokumente and RestorePinStateAfterReload.
            PropertyChanged += OnPropertyChanged;

            // CanExecute is re-evaluated when Dokumente is raised; HandleDokumente also raises it
            // explicitly after loading, since the collection count drives it.
            PinDocumentCommand = new DelegateCommand<bool?>(isPinned => { PinDocument(isPinned); }, PinDocumentCanExecute)
                .ObservesProperty(() => Dokumente);

            //ruler
            ShowDocumentRulerCommand = new DelegateCommand<bool?>(isPinned => { ShowDocumentRulerExec(isPinned); },
                ShowDocumentRulerCanExec)
                .ObservesProperty(() => IsRulerShown);
        }

        #region Dokumente

        public bool DokumenteEnabled
        {
            get => _dokumenteEnabled;
            set => SetProperty(ref _dokumenteEnabled, value);
        }

        public string DokumenteDisabledText
        {
            get => _dokumenteDisabledText;
            set => SetProperty(ref _dokumenteDisabledText, value);
        }

        public ObservableCollection<DocumentAttached> Dokumente
        {
            get
            {
                // Creates the list through the setter so the CollectionChanged handler is attached
                // to it too.
                if (_dokumente == null)
                    Dokumente = new ObservableCollection<DocumentAttached>();

                return _dokumente;
            }
            set
            {
                // Unhooks the replaced list so its later changes no longer reach
                // HandleDokumenteCollectionChanged.
                if (_dokumente != null)
                    _dokumente.CollectionChanged -= Dokumente_CollectionChanged;

                _dokumente = value;

                if (_dokumente != null)
                    _dokumente.CollectionChanged += Dokumente_CollectionChanged;
            }
        }

        void Dokumente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HandleDokumenteCollectionChanged(e);
        }

        /// <summary>
        /// Pinned leaves the current list in place but disabled; unpinned reloads the list and
        /// refreshes the pin command, whose availability depends on the list being non-empty.
        /// </summary>
        void HandleDokumente()
        {
            if (IsDocumentPinned)
            {
                DokumenteEnabled = false;
                DokumenteDisabledText = PIN_DISABLED_ATTACHMENT;
            }
            else
            {
                LoadDokumente();

                ((DelegateCommandBase)PinDocumentCommand).RaiseCanExecuteChanged();
            }

        }

        protected abstract void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e);

        protected override void HandleActivePositionChangeDelayed()
        {
            Logger.LogDebug("handleActivePostionTimerTimeout() wird ausgeführt");
            var actHeaderResult = GetActiveKopfId();
            // Example: last load (true, 42) and active (true, 42) without force returns early;
            // active (true, 43) or a forced call falls through and reloads.
            if (!ForceLoadDocuments &&
                _lastLoadedDokumentPositionId.documentPosSelected == actHeaderResult.documentPossible && 
                _lastLoadedDokumentPositionId.headerId == actHeaderResult.kopfId)
            {
                return;
            }

            Logger.LogDebug("Neu Laden der Optimierung hat nicht zugeschlagen.");

            _lastLoadedDokumentPositionId = GetActiveKopfId();

            HandleDokumente();

            ForceLoadDocuments = false;
        }

        protected abstract (bool documentPossible, int? kopfId) GetActiveKopfId();

        protected void LoadDocumentsNoDocumentPossible(IDocumentHelperService documentHelperService, bool nothingSelected)
        {
            documentHelperService.LoadDokumente(Dokumente, null);
            DokumenteEnabled = false;
            // nothingSelected picks which of the two messages explains why attachments are
            // disabled.
            DokumenteDisabledText = nothingSelected ? "Kein Beleg ausgewählt" : "Kein Anhang möglich";
        }

        protected abstract void LoadDokumente();

        #endregion

        #region Pin/Ruler

        public DelegateCommand<bool?> PinDocumentCommand { get; set; }
        public DelegateCommand<bool?> ShowDocumentRulerCommand { get; set; }

        public bool IsRulerShown
        {
            get => _isRulerShown;
            set => SetProperty(ref _isRulerShown, value);
        }

        public bool IsDocumentPinned
        {
            get => _isDocumentPinned;
            set => SetProperty(ref _isDocumentPinned, value);
        }

        protected void RestorePinStateAfterReload()
        {
            // Nothing is pinned, or there is no list to search, so there is nothing to restore.
            if (PinnedBeleg == null)
                return;

            if (Positionen == null)
                return;

            // The reloaded list holds new instances, so the pinned item is matched by Id; if none
            // matches, PinnedBeleg keeps the old reference.
            IPinableVM reloadedPin = Positionen.OfType<IPinableVM>().FirstOrDefault((IPinableVM a) => a.Id == PinnedBeleg.Id);
            
            if (reloadedPin != null)
            {
                PinnedBeleg = reloadedPin;
                PinnedBeleg.IsBelegPinned = true;
            }
        }

        protected bool ShowDocumentRulerCanExec(bool? a)
        {
            return true;
        }

        protected void ShowDocumentRulerExec(bool? isRulerShown)
        {
            // A null argument toggles the ruler; a value sets it explicitly.
            IsRulerShown = isRulerShown ?? !IsRulerShown;
        }

        protected bool PinDocumentCanExecute(bool? a)
        {
            // Pinning is offered only while at least one document is loaded.
            return Dokumente.Count > 0;
        }

        protected void PinDocument(bool? isPinned)
        {
            // Example: null while unpinned sets true. If the value changes, SetProperty fires
            // PropertyChanged, so HandleDokumente runs before PinnedBeleg is updated below.
            IsDocumentPinned = isPinned ?? !IsDocumentPinned;
            if (!IsDocumentPinned)
            {
                if (PinnedBeleg != null)
                {
                    PinnedBeleg.IsBelegPinned = false;
                    PinnedBeleg = null;
                }
            }
            else
            {
                // Starts from the active position itself when it is pinnable; this may be null.
                IPinableVM newPin = ActivePosition as IPinableVM;

                if (ActivePosition is IPositionVM pos)
                {
                    // A position's BelegKopf, when present, is pinned instead of the position.
                    var posPin = pos.BelegKopf;

                    if (posPin != null)
                    {
                        newPin = posPin;
                    }
                }

                // Clears the flag on the previous pin so that at most one item shows as pinned.
                if (PinnedBeleg != null)
                    PinnedBeleg.IsBelegPinned = false;

                PinnedBeleg = newPin;
                if (PinnedBeleg != null)
                    PinnedBeleg.IsBelegPinned = true;
            }
        }

        #endregion

        #region load/scan Document

        /// <summary>
        /// Subscribers receive a mode number and return a bool that these callers ignore.
        /// </summary>
        public delegate bool DocumentLoadEvent(int iMode);
        public event DocumentLoadEvent DocumentLoad;

        public delegate bool DocumentScanEvent(int iMode);
        public event DocumentScanEvent DocumentScan;

        public ICommand DocumentPopupCommand { get; private set; }
        public ICommand DocumentScanDarkCommand { get; private set; }
        public ICommand DocumentScanLightCommand { get; private set; }
        public ICommand DocumentScanCommand { get; private set; }
        public ICommand DocumentLoadCommand { get; private set; }

        private bool _isDocumentScanPopupOpen;
        public bool IsDocumentScanPopupOpen
        {
            get => _isDocumentScanPopupOpen;
            set => SetProperty(ref _isDocumentScanPopupOpen, value);
        }

        void DoShowDocumentPopup()
        {
            IsDocumentScanPopupOpen = !IsDocumentScanPopupOpen;
        }

        void DoLoadDocument()
        {
            // The popup closes even when no handler is subscribed.
            DocumentLoad?.Invoke(0);

            IsDocumentScanPopupOpen = false;
        }

        void DoScanDocumentLight()
        {
            // The light scan passes 2, the dark scan 1 and the plain scan 0.
            DocumentScan?.Invoke(2);

            IsDocumentScanPopupOpen = false;
        }

        void DoScanDocumentDark()
        {
            DocumentScan?.Invoke(1);

            IsDocumentScanPopupOpen = false;
        }

        void DoScanDocument()
        {
            DocumentScan?.Invoke(0);

            IsDocumentScanPopupOpen = false;

        }

        public delegate object GetQueueSelectedItemEvent();

        public event GetQueueSelectedItemEvent GetQueueSelectedItem;

        /// <summary>
        /// Returns null when no handler is subscribed.
        /// </summary>
        internal object DoGetQueueSelectedItem() => GetQueueSelectedItem?.Invoke();

        #endregion


        #region WindowViewMOdel

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Pin changes either disable or reload the attachment list.
                case nameof(IsDocumentPinned):
                    HandleDokumente();
                    break;
                // A replaced Positionen list needs the pinned item re-found and re-flagged.
                case nameof(Positionen):
                    RestorePinStateAfterReload();
                    break;
            }
        }

        /// <summary>
        /// The commands exist only after initialization; before that these properties are null.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            DocumentPopupCommand
                = new DelegateCommand(() => DoShowDocumentPopup());

            DocumentLoadCommand
                = new DelegateCommand(() => DoLoadDocument());

            DocumentScanDarkCommand
                = new DelegateCommand(() => DoScanDocumentDark());

            DocumentScanLightCommand
                = new DelegateCommand(() => DoScanDocumentLight());

            DocumentScanCommand
                = new DelegateCommand(() => DoScanDocument());

            // Initial load, or the disabled state if a pin is already set.
            HandleDokumente();
        }


        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            // The ruler is hidden whenever content is unloaded, so it starts hidden on the next
            // load.
            IsRulerShown = false;
        }


        protected override async Task ReloadData()
        {
            await base.ReloadData();

            // Set after the base reload finishes, so the next delayed position change reloads
            // attachments even when the key is unchanged.
            ForceLoadDocuments = true;
        }

        #endregion
    }
}
