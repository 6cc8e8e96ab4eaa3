using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Documents share viewmodel mixin
    /// </summary>
    public class DocumentsMixinViewModel : BindableBase
    {
        /// <summary>
        /// Document load should be executed
        /// </summary>
        /// <param name="iMode">Mode</param>
        /// <returns>Successfully</returns>
        public delegate bool DocumentLoadEvent(int iMode);
        /// <summary>
        /// Document scan should be executed
        /// </summary>
        /// <param name="iMode">Mode</param>
        /// <returns>Successfully</returns>
        public delegate bool DocumentScanEvent(int iMode);

        /// <summary>
        /// Backing fields for the bindable properties below; they are only written through
        /// SetProperty, which raises PropertyChanged when the value differs.
        /// </summary>
        private bool _isDocumentScanPopupOpen;
        private bool _showDokumentExport;
        private bool _dokumenteEnabled;

        /// <summary>
        /// Document load event
        /// </summary>
        public event DocumentLoadEvent DocumentLoad;

        /// <summary>
        /// Document scan event
        /// </summary>
        public event DocumentScanEvent DocumentScan;

        /// <summary>
        /// Document popup scan command
        /// </summary>
        public ICommand DocumentPopupCommand { get; private set; }
        /// <summary>
        /// Document load command
        /// </summary>
        public ICommand DocumentLoadCommand { get; private set; }
        /// <summary>
        /// Document scan light command
        /// </summary>
        public ICommand DocumentScanLightCommand { get; private set; }
        /// <summary>
        /// Raises a scan request with mode 1, while the light command uses mode 2 and the plain
        /// scan command mode 0.
        /// </summary>
        public ICommand DocumentScanDarkCommand { get; private set; }
        /// <summary>
        /// Document popup is opened
        /// </summary>
        public bool IsDocumentScanPopupOpen { get { return _isDocumentScanPopupOpen; } set { SetProperty(ref _isDocumentScanPopupOpen, value); } }

        /// <summary>
        /// Document export control is opened
        /// </summary>
        public bool ShowDokumentExport { get { return _showDokumentExport; } set { SetProperty(ref _showDokumentExport, value); } }

        /// <summary>
        /// Document operations enabled
        /// </summary>
        public bool DokumenteEnabled { get { return _dokumenteEnabled; } set { SetProperty(ref _dokumenteEnabled, value); } }

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentsMixinViewModel()
        {
            // Each command is created once here and exposed through a private setter, so bindings
            // keep the same instances for the life of the view model.
            DocumentPopupCommand = new DelegateCommand(DoShowDocumentPopup);
            DocumentLoadCommand = new DelegateCommand(DoLoadDocument);
            DocumentScanLightCommand = new DelegateCommand(DoScanDocumentLight);
            DocumentScanDarkCommand = new DelegateCommand(DoScanDocumentDark);
            // This command is assigned after the other four, although its property is declared at
            // the end of the class.
            DocumentScanCommand = new DelegateCommand(DoScanDocument);
        }


        /// <summary>
        /// Toggles the popup, so a second execution closes a popup that the first one opened.
        /// </summary>
        private void DoShowDocumentPopup()
        {
            IsDocumentScanPopupOpen = !IsDocumentScanPopupOpen;
        }


        /// <summary>
        /// Handlers' return values are ignored; the popup is closed even when no handler is
        /// attached or a handler reports failure.
        /// </summary>
        private void DoLoadDocument()
        {
            // Mode 0 is passed as the load mode. With several subscribers, every handler runs and
            // only the last result is returned, which is unused here.
            DocumentLoad?.Invoke(0);
            //Close popup
            IsDocumentScanPopupOpen = false;
        }


        /// <summary>
        /// Light scanning passes mode 2 to the scan handlers and then closes the popup.
        /// </summary>
        private void DoScanDocumentLight()
        {
            DocumentScan?.Invoke(2);
            //Close popup
            IsDocumentScanPopupOpen = false;
        }


        /// <summary>
        /// Dark scanning passes mode 1 to the scan handlers and then closes the popup.
        /// </summary>
        private void DoScanDocumentDark()
        {
            DocumentScan?.Invoke(1);
            //Close popup
            IsDocumentScanPopupOpen = false;
        }

        public ICommand DocumentScanCommand { get; private set; }
        /// <summary>
        /// The plain scan passes mode 0, the same value that the load request uses, but it raises
        /// DocumentScan rather than DocumentLoad.
        /// </summary>
        private void DoScanDocument()
        {
            DocumentScan?.Invoke(0);
            //Close popup
            IsDocumentScanPopupOpen = false;
        }
    }
}
