/*
 * Drives the document export dialog for a DokumentExportNotification. On load, the date range
 * comes from the notification, then from the range saved last in this process, then from today.
 * The user picks a zip file through a save dialog, and validation checks the date order and that a
 * path is set. Saving writes the dates and path back to the notification and the static defaults,
 * while cancelling sets Confirmed to false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using QUAVABEX.Text;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Common.Model.Poco;
using Prism.Commands;
using QUAVABEX.UI.Base.ViewModels;
using Prism.Regions;
using System.Windows.Forms;
using System.IO;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    internal class DokumentExportViewModel : EditWindowViewModel<DokumentExportNotification>, INavigationAware {
        /// <summary>
        /// Static, so every later dialog in the process starts with the range saved last whenever
        /// the notification brings none.
        /// </summary>
        private static DateTime? _defaultVon = null, _defaultBis = null;

        private DateTime _vonDatum, _bisDatum;
        private string _exportPfad;

        public DateTime VonDatum {
            get => _vonDatum;
            set => SetProperty(ref _vonDatum, value, nameof(VonDatum));
        }
        public DateTime BisDatum {
            get => _bisDatum;
            set => SetProperty(ref _bisDatum, value, nameof(BisDatum));
        }
        /// <summary>
        /// Supplier node name and active tab joined by an underscore, used as the file name until a
        /// path has been chosen.
        /// </summary>
        public string DateinameVorschlag => $"{NotificationTyped.RekoLieferant.Name}_{NotificationTyped.ActiveTab}";

        public string ExportPfad {
            get => _exportPfad;
            set => SetProperty(ref _exportPfad, value, nameof(ExportPfad));
        }

        public ICommand OpenSaveFileBrowserCommand { get; set; }


        private void OpenSaveFileBrowserCommand_Execute() {
            var dialog = GetExportFileFromDialog();

            if (dialog.ShowDialog() == DialogResult.OK) {
                ExportPfad = dialog.FileName;
            }
        }


        private SaveFileDialog GetExportFileFromDialog() {
            // Prefills the path chosen earlier, or else the suggested name, and takes the initial
            // directory from that earlier path.
            return new SaveFileDialog {
                Title = "Export Datei",
                CheckPathExists = true,
                OverwritePrompt = true,
                FileName = _exportPfad ?? DateinameVorschlag,
                DefaultExt = "zip",
                Filter = "zip files (*.zip)|*.zip",
                FilterIndex = 2,
                RestoreDirectory = true,
                InitialDirectory = Path.GetDirectoryName(_exportPfad.IfEmptyThen(null))
            };
        }

        protected override void OnInitialize() {
            base.OnInitialize();
            OpenSaveFileBrowserCommand = new DelegateCommand(OpenSaveFileBrowserCommand_Execute);
        }

        protected override void OnLoadContent(bool initialLoad) {
            base.OnLoadContent(initialLoad);

            //Das OK sollte man immer drücken können.
            ExitBehavior = ExitBehavior.SaveOrCancel;

            // Notification value first, then the static default, then today.
            VonDatum = NotificationTyped.VonDatum ?? _defaultVon ?? DateTime.Today;
            BisDatum = NotificationTyped.BisDatum ?? _defaultBis ?? DateTime.Today;
        }

        protected override bool IsSaveRequiredImpl() {
            return true;
        }

        protected override void OnCancel() {
            NotificationTyped.Confirmed = false;
        }

        protected override async Task<ValidationError> OnValidate() {
            // The date order is checked before the path, so only the first failing rule is
            // reported; a start later than the end fails even when no path is set.
            if (VonDatum > BisDatum)
                return new ValidationError("Das von-Datum muss vor dem bis-Datum liegen!", "Muster Software");
            else if (string.IsNullOrEmpty(ExportPfad))
                return new ValidationError("Bitte einen Pfad für den Export angeben!", "Muster Software");

            return null;
        }

        protected override void OnSave() {
            // The chained assignment updates both the notification and the static default for the
            // next dialog.
            NotificationTyped.VonDatum = _defaultVon = VonDatum;
            NotificationTyped.BisDatum = _defaultBis = BisDatum;
            NotificationTyped.ExportPfad = ExportPfad;
        }
    }
}
