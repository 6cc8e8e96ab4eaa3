/*
 * Shows a list of alternatives that can be edited, created, deleted, imported from an xlsx file
 * and exported to one. ReloadData is the single refresh path: it loads either all alternatives or
 * only manual ones, depending on IsAutoChecked, sorts them, attaches warning texts and replaces
 * Positionen. Every command that changes data calls the service first and then ReloadData, so the
 * list is always rebuilt from the service and never patched in place. The one exception is the
 * create flow, which inserts a temporary row before the edit dialog opens and removes it again if
 * the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Services;
using JALRINIX.Client.Services.Impl;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace JALRINIX.Client.Modules.Aktionen
{
    internal class AlternativenListViewModel : WindowViewModel<Prism.Interactivity.InteractionRequest.Confirmation, AktionContext>
    {
        private static readonly MessageBoxButton ButtonHinzufuegen = new MessageBoxButton("Hinzufügen", 'H');
        private static readonly MessageBoxButton ButtonErsetzen = new MessageBoxButton("Ersetzen", 'E');
        private static readonly List<MessageBoxButton> ButtonsHinzuErsetzCancel = new List<MessageBoxButton> { ButtonHinzufuegen, ButtonErsetzen, MessageBoxButton.ButtonCancel };
        private readonly ILogger _logger;
        private readonly ILoginService _loginService;
        private readonly IAlternativenService _alternativenService;
        private readonly IServiceInteropHelperService _serviceInteropHelperService;

        /// <summary>
        /// Rows bound to the list; the whole collection is replaced on each reload rather than
        /// cleared and refilled.
        /// </summary>
        private ObservableCollection<AktionenAlternativeVM> _positionen;
        /// <summary>
        /// Holds the rows currently selected in the view; the delete command takes its multi-row
        /// path when this holds more than one entry.
        /// </summary>
        private object[] _selectedPositions;
        /// <summary>
        /// Focused row; the edit, create and delete checks only pass when this is a manual
        /// AktionenAlternativeVM.
        /// </summary>
        private object _activePosition;
        /// <summary>
        /// When true, the list loads alternatives of every type; when false, it loads only manual
        /// ones.
        /// </summary>
        private bool _isAutoChecked;

        /// <summary>
        /// Warning texts keyed by alternative Id, as returned by CalculateWarnings; replaced on
        /// every reload and right after an import.
        /// </summary>
        private Dictionary<int, string> _warningsDictionary;

        public ICommand AlternativenEditCommand { get; }

        public ICommand AlternativenCreateCommand { get; }

        public ICommand AlternativenCreateGroupCommand { get; }

        public ICommand AlternativenDeleteCommand { get; }

        public ICommand AlternativenManuellImportCommand { get; }

        public ICommand AlternativenAutoImportCommand { get; }

        public ICommand AlternativenExportCommand { get; }

        public ICommand RefreshPositionenCommand { get; }

        public ICommand AutoCheckedCommand { get; }
        public ICommand AutoUncheckedCommand { get; }

        /// <summary>
        /// Opens the edit dialog for both editing and creating; the awaited result tells whether
        /// the user confirmed.
        /// </summary>
        public DialogInteractionRequest<AlternativenEditNotification> AlternativenEditViewRequest { get; private set; }

        public ObservableCollection<AktionenAlternativeVM> Positionen
        {
            get => _positionen;
            set => SetProperty(ref _positionen, value);
        }

        public object[] SelectedPositions
        {
            get => _selectedPositions;
            set => SetProperty(ref _selectedPositions, value);
        }

        public object ActivePosition
        {
            get => _activePosition;
            set => SetProperty(ref _activePosition, value);
        }

        public bool IsAutoChecked
        {
            get => _isAutoChecked;
            set => SetProperty(ref _isAutoChecked, value);
        }

        public AlternativenListViewModel(ILogger logger, IAlternativenService alternativenService, ILoginService loginService)
        {
            _logger = logger;
            _alternativenService = alternativenService;
            _loginService = loginService;
            // The import/export helper is built here from the same logger rather than passed in.
            _serviceInteropHelperService = new ServiceInteropHelperService(_logger);

            Positionen = new ObservableCollection<AktionenAlternativeVM>();

            this.AlternativenEditViewRequest = new DialogInteractionRequest<AlternativenEditNotification>(new CloseViewStrategy());
            // ObservesProperty re-evaluates CanExecute whenever ActivePosition changes, so the
            // buttons enable and disable as the focused row moves.
            this.AlternativenEditCommand = new AsyncDelegateCommand(AlternativeEditExec, AlternativeEditCanExec)
                .ObservesProperty(() => this.ActivePosition);
            this.AlternativenCreateCommand = new AsyncDelegateCommand(AlternativeCreateExec, AlternativeCreateCanExec)
                .ObservesProperty(() => this.ActivePosition);
            // Has no observed property because its check always returns true.
            this.AlternativenCreateGroupCommand = new AsyncDelegateCommand(AlternativeCreateGroupExec, AlternativeCreateGroupCanExec);
            this.AlternativenDeleteCommand = new AsyncDelegateCommand(AlternativenDeleteExec, AlternativenDeleteCanExec)
                .ObservesProperty(() => this.ActivePosition);
            this.AlternativenManuellImportCommand = new AsyncDelegateCommand(AlternativenImportManuellExec)
                .ObservesProperty(() => this.ActivePosition);
            this.AlternativenAutoImportCommand = new AsyncDelegateCommand(AlternativenImportAutoExec)
                .ObservesProperty(() => this.ActivePosition);
            this.AlternativenExportCommand = new AsyncDelegateCommand(AlternativenExportExec)
                .ObservesProperty(() => this.ActivePosition);
            // Uses a plain DelegateCommand; Reload hands the async reload to the dispatcher.
            this.RefreshPositionenCommand = new Prism.Commands.DelegateCommand(Reload);
            // The two toggle commands are mutually exclusive: each one may run only while
            // IsAutoChecked holds the opposite value, and each reloads after flipping the flag.
            this.AutoCheckedCommand = new AsyncDelegateCommand(async () =>
            {
                IsAutoChecked = true;
                await ReloadData();
            }, () => !IsAutoChecked);
            this.AutoUncheckedCommand = new AsyncDelegateCommand(async () =>
            {
                IsAutoChecked = false;
                await ReloadData();
            }, () => IsAutoChecked);
        }

        protected override async void OnLoadContent(bool initialLoad)
        {
            // The base class loads first; the reload then fills the list for both the first load
            // and later loads.
            base.OnLoadContent(initialLoad);
            await ReloadData();
        }

        private async Task ReloadData()
        {
            // Loading, sorting and attaching warnings run on a worker thread; only the property
            // assignments after the await touch the bound collection.
            var tuple = await Task.Run(() =>
            {
                // With the toggle on, the unfiltered overload is used; otherwise only manual
                // alternatives are fetched.
                var alternatives = IsAutoChecked
                    ? _alternativenService.GetAlternativen()
                    : _alternativenService.GetAlternativen(AktionenAlternativeTyp.Manuell);
                var warnings = _alternativenService.CalculateWarnings();
                // Rows are ordered by Gruppe and then by PZN, so the members of a group sit next
                // to each other; the create flow relies on this when it inserts a new row after
                // the last row of its group.
                var positionen = new ObservableCollection<AktionenAlternativeVM>(
                    alternatives
                        .OrderBy(a => a.Gruppe)
                        .ThenBy(a => a.PZN)
                        .Select(alternative => new AktionenAlternativeVM(alternative)));

                // Rows without an entry in the warnings map keep their default Warnung.
                foreach (var alternativenVM in positionen)
                {
                    if (warnings.TryGetValue(alternativenVM.Id, out string warnung))
                    {
                        alternativenVM.Warnung = warnung;
                    }
                }

                return (positionen, warnings);
            });
            var positionen = tuple.positionen;
            var warnings = tuple.warnings;

            // If either the current list or the new list has more than 500 rows, an empty
            // collection is assigned first. For example, 600 old rows and 20 new rows take this
            // path, while 100 old and 100 new rows do not.
            if (Positionen.Count > 500 || positionen.Count > 500)
            {
                Positionen = new ObservableCollection<AktionenAlternativeVM>();
            }

            Positionen = positionen;
            _warningsDictionary = warnings;
        }

        /// <summary>
        /// A row can be edited only if it is manual; automatic rows stay read-only here.
        /// </summary>
        private bool AlternativeEditCanExec()
        {
            return ActivePosition is AktionenAlternativeVM selectedAlternative
                   && selectedAlternative.Typ == AktionenAlternativeTyp.Manuell;
        }

        private async Task AlternativeEditExec()
        {
            if (!(ActivePosition is AktionenAlternativeVM selectedAlternative)) return;
            // The dialog receives the whole list along with the row being edited.
            var contradiction = await AlternativenEditViewRequest.Raise(
                new AlternativenEditNotification
                {
                    IsCreate = false,
                    SelectedAlternative = selectedAlternative,
                    Positionen = Positionen,
                });
            // If the dialog is cancelled, nothing is sent to the service and the list is not
            // reloaded.
            if (!contradiction.Confirmed) return;
            try
            {
                // Saves the Poco of the row returned by the dialog, then rebuilds the list from
                // the service.
                _alternativenService.UpdateAlternative(contradiction.SelectedAlternative.Poco);
                await ReloadData();
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, "");
                await this.ShowMessageBox(
                    $"Beim Ändern der Alternative ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Medivanta-Kundenbetreuer*in.",
                    MessageType.Error);
            }
        }

        /// <summary>
        /// Same manual-only rule as edit; the new alternative joins the group of the focused row.
        /// </summary>
        private bool AlternativeCreateCanExec()
        {
            return ActivePosition is AktionenAlternativeVM selectedAlternative
                   && selectedAlternative.Typ == AktionenAlternativeTyp.Manuell;
        }

        /// <summary>
        /// A new group needs no selected row, so this is always allowed.
        /// </summary>
        private bool AlternativeCreateGroupCanExec()
        {
            return true;
        }

        private async Task AlternativeCreateExec()
        {
            if (ActivePosition is AktionenAlternativeVM selectedAlternative)
            {
                var neueGruppe = selectedAlternative.Gruppe;
                await AlternativeCreateExecIntern(neueGruppe);
            }
        }

        private async Task AlternativeCreateGroupExec()
        {
            // The service supplies the number for the new group.
            var neueGruppe = _alternativenService.NeueGruppenNummer();
            await AlternativeCreateExecIntern(neueGruppe);
        }

        /// <summary>
        /// Shared by both create commands: it shows a temporary row, opens the dialog, and then
        /// either saves and reloads or removes the temporary row again.
        /// </summary>
        private async Task AlternativeCreateExecIntern(int neueGruppe)
        {
            int index;
            // Saved so the focus can be restored if the user cancels.
            var priorActivePosition = ActivePosition;

            //Neue Alternative erzeugen und ActivePosition setzen
            Prism.Interactivity.InteractionRequest.Confirmation contradiction;
            var newAlternativ = new AktionenAlternativeVM(new AktionenAlternativePoco { Typ = AktionenAlternativeTyp.Manuell, Gruppe = neueGruppe });

            // Finds the last row of the target group and inserts after it. If group 3 ends at
            // index 7, the new row goes to 8. If the group has no rows yet (a new group),
            // LastOrDefault yields null, IndexOf returns -1, and the row is inserted at index 0.
            index = Positionen?.IndexOf(Positionen?.LastOrDefault(p => p.Gruppe == neueGruppe)) ?? 0;
            index++;
            this.Positionen.Insert(index, newAlternativ);

            // Focusing the temporary row also re-evaluates the commands that observe
            // ActivePosition.
            ActivePosition = Positionen[index];

            contradiction = await this.AlternativenEditViewRequest.Raise(
                new AlternativenEditNotification
                {
                    IsCreate = true,
                    SelectedAlternative = newAlternativ,
                    Positionen = Positionen
                });

            if (contradiction.Confirmed)
            {
                try
                {
                    // The returned value serves as the key used to find the saved row after the
                    // reload.
                    var subsche = _alternativenService.InsertAlternative(
                        ((AlternativenEditNotification)contradiction).SelectedAlternative.Poco);

                    await ReloadData();
                    // SingleOrDefault throws if more than one row matches the key; that exception
                    // lands in the catch below and shows the error message.
                    ActivePosition = Positionen?.Where(u => u.Poco.EqualsKey(subsche)).SingleOrDefault();
                    if (ActivePosition != null)
                    {
                        // Keeps the selection in line with the newly focused row.
                        SelectedPositions = new object[] { ActivePosition };
                    }
                }
                catch (Exception e)
                {
                    this.Logger.LogError(e, "");
                    await this.ShowMessageBox(
                        $"Beim Anlegen der Alternative ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Medivanta-Kundenbetreuer*in.",
                        MessageType.Error);

                }
            }
            else
            {
                // Removes the temporary row by the index it was inserted at, which assumes the
                // list did not change while the dialog was open.
                Positionen.RemoveAt(index);
                ActivePosition = priorActivePosition;
                if (ActivePosition != null)
                {
                    SelectedPositions = new object[] { ActivePosition };
                }
            }
        }

        /// <summary>
        /// Enabling depends only on the focused row, even when several rows are selected.
        /// </summary>
        private bool AlternativenDeleteCanExec()
        {
            return ActivePosition is AktionenAlternativeVM selectedAlternative
                   && selectedAlternative.Typ == AktionenAlternativeTyp.Manuell;
        }

        private async Task AlternativenDeleteExec()
        {
            // Multi-row path: a single confirmation covers every selected row, and any row that is
            // not manual is skipped silently.
            if (this.SelectedPositions is { Length: > 1 })
            {
                try
                {
                    var result = await this.ShowMessageBox($"Möchten Sie {this.SelectedPositions.Length} Alternativen wirklich löschen?", MessageType.Information, buttons: MessageBoxButton.ButtonsYesNo);
                    if (result != MessageBoxButton.ButtonYes) return;
                    foreach (var position in this.SelectedPositions)
                    {
                        if (position is AktionenAlternativeVM alternative && alternative.Typ == AktionenAlternativeTyp.Manuell)
                        {
                            // Rows are deleted one at a time, so an exception partway through
                            // leaves the earlier deletions in place; the reload below still runs.
                            _alternativenService.DeleteAlternative(alternative.Poco);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.Logger.LogError(e, "");
                    await this.ShowMessageBox(
                        $"Beim Löschen der Alternativen ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Medivanta-Kundenbetreuer*in.",
                        MessageType.Error);
                }

                await ReloadData();
                return;
            }

            // Single-row path: works on the focused row and names it by PZN and Bezeichnung in the
            // confirmation.
            if (!(ActivePosition is AktionenAlternativeVM selectedAlternative)) return;

            try
            {
                var result = await this.ShowMessageBox(
                        $"Möchten Sie die Alternative \n" +
                        $"{selectedAlternative.PZN} '{selectedAlternative.Bezeichnung}' \n" +
                        $"wirklich löschen?", MessageType.Information, buttons: MessageBoxButton.ButtonsYesNo);
                if (result != MessageBoxButton.ButtonYes) return;

                _alternativenService.DeleteAlternative(selectedAlternative.Poco);
            }
            catch (Exception e)
            {
                this.Logger.LogError(e, "");
                await this.ShowMessageBox(
                    $"Beim Löschen der Alternative ist ein unerwarteter Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Medivanta-Kundenbetreuer*in.",
                    MessageType.Error);
            }

            // The reload also runs after a failure, so the list shows whatever state the service
            // actually has.
            await ReloadData();
        }

        private async Task AlternativenImportManuellExec()
        {
            var alternativen = _alternativenService.GetAlternativen(AktionenAlternativeTyp.Manuell);
            // The overwrite warning appears only when manual alternatives already exist; with
            // none, the import starts without asking.
            if (alternativen.Any() && (await this.ShowMessageBox("Beim Import werden alle vorhandenen manuellen Alternativen gelöscht!\nMöchten Sie fortfahren?",
                            MessageType.Information, buttons: MessageBoxButton.ButtonsYesNo)) != MessageBoxButton.ButtonYes)
            {
                return;
            }

            // The wait cursor covers the file dialog and the import, and is reset once
            // AlternativenImportExec returns.
            Mouse.OverrideCursor = Cursors.Wait;
            var result = await AlternativenImportExec(AktionenAlternativeTyp.Manuell);
            Mouse.OverrideCursor = null;
            if (result)
            {
                // The reported count is re-read from the service after the import, not taken from
                // the import call itself.
                var import = _alternativenService.GetAlternativen(AktionenAlternativeTyp.Manuell);

                await this.ShowMessageBox($"{import.Count} manuelle Alternativen importiert.", MessageType.Information);

                // The warnings are recomputed right after the manual import, so the count below
                // reflects the imported data.
                _warningsDictionary = _alternativenService.CalculateWarnings();
                var warningsAnzahl = _warningsDictionary?.Count ?? 0;
                if (warningsAnzahl > 0)
                {
                    // When warnings exist, the view switches to manual-only before reloading, so
                    // the list shows the manual rows the warning message refers to.
                    IsAutoChecked = false;
                    await ReloadData();
                    await this.ShowMessageBox($"Aktuell sind {warningsAnzahl} Warnungen vorhanden!", MessageType.Warning);
                }
                else
                {
                    await ReloadData();
                }
            }
        }

        private async Task AlternativenImportAutoExec()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Same flow as the manual import but with no overwrite prompt beforehand.
            var result = await AlternativenImportExec(AktionenAlternativeTyp.Automatisch);
            Mouse.OverrideCursor = null;
            
            if (result)
            {
                var import = _alternativenService.GetAlternativen(AktionenAlternativeTyp.Automatisch);

                await this.ShowMessageBox($"{import.Count} automatische Alternativen importiert.", MessageType.Information);
                _warningsDictionary = _alternativenService.CalculateWarnings();

                var warningsAnzahl = _warningsDictionary?.Count ?? 0;
                if (warningsAnzahl > 0)
                {
                    // When warnings exist after an automatic import, the view switches to show all
                    // types, so the imported automatic rows are visible.
                    IsAutoChecked = true;
                    await ReloadData();
                    await this.ShowMessageBox($"Aktuell sind {warningsAnzahl} Warnungen vorhanden!", MessageType.Warning);
                }
                else
                {
                    await ReloadData();
                }
            }
        }

        /// <summary>
        /// Returns false when the file dialog is cancelled or the import throws, and true
        /// otherwise; callers use the result to decide whether to report counts and reload.
        /// </summary>
        private async Task<bool> AlternativenImportExec(AktionenAlternativeTyp typ)
        {
            var importFile = GetImportFileFromDialog();
            if (!string.IsNullOrEmpty(importFile))
            {
                var importParameter = new ImportParameter
                {
                    alternativenPath = importFile
                };
                try
                {
                    // Passes the chosen path inside ImportParameter together with the type being
                    // imported.
                    await _serviceInteropHelperService.ImportAlternativen(null, "Alternativen-Import", typ, importParameter);
                }
                catch (Exception)
                {
                    await this.ShowMessageBox($"Beim Importieren der Alternativen ist ein unerwarteter Fehler aufgetreten.",
                        MessageType.Error);
                    // After a failure, opens Explorer with the newest import log selected, which
                    // GetLogPath looks up.
                    Process.Start("explorer.exe", $"/select,\"{GetLogPath()}\"");
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        private string GetLogPath()
        {
            // The log directory is built from the two configured output paths in
            // LoggerHelper.HDLogConfig.
            var directoryInfo = new DirectoryInfo(Path.Combine(LoggerHelper.HDLogConfig.BaseOutputDir, LoggerHelper.HDLogConfig.OutputDir));
            // Picks the newest file by last write time whose name contains "JALRINIX.Import_".
            // First throws if the log directory holds no such file.
            return directoryInfo.GetFiles().Where(f => f.Name.Contains("JALRINIX.Import_")).OrderByDescending(f => f.LastWriteTime).First().FullName;
        }

        /// <summary>
        /// Export writes to the chosen xlsx path; a cancelled dialog does nothing, and on failure
        /// the error message is followed by the import log in Explorer.
        /// </summary>
        private async Task AlternativenExportExec()
        {
            var importFile = GetExportFileFromDialog();
            if (!string.IsNullOrEmpty(importFile))
            {
                // Export reuses the ImportParameter type to carry the target path.
                var exportParameter = new ImportParameter
                {
                    alternativenPath = importFile
                };
                try
                {
                    await _serviceInteropHelperService.ExportFavAlt(null, "Alternativen-Export", "alt", exportParameter);
                }
                catch (Exception)
                {
                    await this.ShowMessageBox($"Beim Exportieren der Alternativen ist ein unerwarteter Fehler aufgetreten.",
                        MessageType.Error);
                    Process.Start("explorer.exe", $"/select,\"{GetLogPath()}\"");
                }
            }
        }

        private void Reload()
        {
            // The returned dispatcher operation is not awaited, so the command returns before the
            // reload finishes.
            this.CurrentDispatcher.InvokeAsync(ReloadData);
        }

        /// <summary>
        /// Returns the chosen xlsx path, or null if the dialog is cancelled; CheckFileExists keeps
        /// the dialog open until an existing file is chosen.
        /// </summary>
        private string GetImportFileFromDialog()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Alternativen Import Datei",
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = "xlsx",
                Filter = "xlsx files (*.xlsx)|*.xlsx",
                FilterIndex = 2,
                RestoreDirectory = true,
                ReadOnlyChecked = true,
                ShowReadOnly = true
            };

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                return dlg.FileName;
            }

            return null;
        }

        /// <summary>
        /// Uses the Windows Forms save dialog, so success is checked against DialogResult.OK rather
        /// than a nullable bool; returns null on cancel.
        /// </summary>
        private string GetExportFileFromDialog()
        {
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                Title = "Alternativen Export Datei",
                CheckPathExists = true,
                FileName = "AlternativenExport",
                DefaultExt = "xlsx",
                Filter = "xlsx files (*.xlsx)|*.xlsx",
                FilterIndex = 2,
                RestoreDirectory = true,
            };

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }

            return null;
        }
    }
}
