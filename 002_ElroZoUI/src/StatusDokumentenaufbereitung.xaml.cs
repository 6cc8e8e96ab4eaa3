/*
 * Shows progress while documents are read into a queue, either by one scan or by importing a list
 * of files, and closes itself once all the work has finished. In file mode a worker thread starts
 * one async import per file, with a cap on how many run at once. Each finished task frees its slot
 * through a shared counter guarded by a lock, and advances the progress bar on the UI thread. When
 * the bar is full, or when a cancel has been made and nothing is still running, the queue is
 * reordered, any collected errors are shown, and the window closes. SetFiles or SetScan must be
 * called before the window loads, because the mode is read in the Loaded handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using EvriTia;
using QUAVABEX.Threading;
using Microsoft.Extensions.Logging;
using ScanDAL;
using ScanDAL.HDScan;
using EvriTia.Throbber;

namespace ElroZo.UI
{
    /// <summary>
    /// Interaction logic for StatusDokumentenaufbereitung.xaml
    /// </summary>
    public partial class StatusDokumentenaufbereitung : TDialogWindow
    {
        private readonly ILogger _logger;
        private readonly AIT2MessageBoxConnector _msgBox;
        private readonly IDocumentManagerService _service;
        /// <summary>
        /// The Closing handler cancels every close until this is set, so the user cannot shut the
        /// window while work is still running.
        /// </summary>
        private bool _canClose = false;
        /// <summary>
        /// Starts at 1 so that scan mode, which never sets it, shows finished counts as "/ 1".
        /// </summary>
        private int _fileCount = 1;
        private readonly CursorManager _cm;
        private long _lAliveId = 0L;
        private int _iQueue;
        private int _iQueueIdRezepte;
        private int _iDark = 0;
        /// <summary>
        /// Messages from failed imports and failed backup moves; they are shown once, with
        /// duplicates removed, just before the window closes.
        /// </summary>
        private List<string> Errors = new List<string>();
        private bool _moveToBackupFolder;
        public StatusDokumentenaufbereitung(
                ILoggerFactory loggerFactory,
                AIT2MessageBoxConnector msgBoxConnector,
                IDocumentManagerService service,
                int iQueue, Int64 aliveId, CursorManager cm, int iDark, int iQueueIdRezepte, bool moveToBackupFolder
            )
        {
            _logger = loggerFactory?.CreateLogger<StatusDokumentenaufbereitung>() 
                ?? throw new ArgumentNullException(nameof(loggerFactory));
            _msgBox = msgBoxConnector ?? throw new ArgumentNullException(nameof(msgBoxConnector)); ;
            _service = service ?? throw new ArgumentNullException(nameof(service));
            InitializeComponent();
            _iQueue = iQueue;
            _iQueueIdRezepte = iQueueIdRezepte;
            _lAliveId = aliveId;
            _cm = cm;
            _iDark = iDark;
            _moveToBackupFolder = moveToBackupFolder;
            Loaded += StatusDokumentenaufbereitung_Loaded;
            Closing += StatusDokumentenaufbereitung_Closing;
            DoInit();
        }

        private void StatusDokumentenaufbereitung_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_canClose)
            {
                e.Cancel = true;
            }
        }



        private void DoInit()
        {
            gridRoot.LayoutTransform = base.LayoutTransform;
        }

        private void StatusDokumentenaufbereitung_Loaded(object sender, RoutedEventArgs e)
        {
            cpb1.Start();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            pbFortschritt.Minimum = 0;
            // In scan mode only the finish step advances the bar, so Maximum 1 means the single
            // scan result fills it and triggers the close.
            if (_Mode == MODE_SCAN)
            {
                pbFortschritt.Maximum = 1;
                Int32 iRotate = 0;
                // The rotate flag: KeineGeraderichtung gives 1, AlleDokumenteAusserRezepte gives 0
                // only for the recipe queue and 1 otherwise, and AlleDokumente gives 0. Any other
                // setting leaves it at 0.
                if (DocumentConsts.Rotate == DocumentConsts.DocumentRotateAuswahl.KeineGeraderichtung)
                {
                    iRotate = 1;
                }
                else if (DocumentConsts.Rotate == DocumentConsts.DocumentRotateAuswahl.AlleDokumenteAusserRezepte)
                {
                    if (_iQueue == _iQueueIdRezepte)
                    {
                        iRotate = 0;
                    }
                    else
                    {
                        iRotate = 1;
                    }
                }
                else if (DocumentConsts.Rotate == DocumentConsts.DocumentRotateAuswahl.AlleDokumente)
                {
                    iRotate = 0;
                }
                Int32 iOffset = 0;
                // _iDark 0, 2 and 1 pick the normal, light and dark brightness offsets; any other
                // value keeps an offset of 0.
                if (_iDark == 0)
                {
                    iOffset = ScanConsts.HelligkeitOffset;
                }
                else if (_iDark == 2)
                {
                    iOffset = ScanConsts.HelligkeitOffsetLight;
                }
                else if (_iDark == 1)
                {
                    iOffset = ScanConsts.HelligkeitOffsetDark;
                }

                // A plain ContinueWith runs whether the scan completes, faults or is cancelled, so
                // HdScanExited always runs and the window can always close.
                var task = ScanProcessHelper.DoBelegScanAsync(
                    DocumentManagerConnector.ConnStr,
                    _iQueue,
                    _lAliveId,
                    DocumentConsts.DefaultScanner,
                    _iDark,
                    iRotate,
                    iOffset
                    ).ContinueWith((t) =>
                {
                    HdScanExited(t);
                });
                task.FireAndLogException(_logger);
                // The number of documents a scan will yield is not known here, so the counters
                // show placeholders.
                tbDokumentGestartet.Text = "-/-";
                tbDokumentAbgeschlossen.Text = "-/-";
            }

            else if (_Mode == MODE_FILE)
            {
                _fileCount = _files.Count;
                // Each file takes two bar steps, one when it starts and one when it finishes; for
                // example, 3 files give a Maximum of 6.
                pbFortschritt.Maximum = _files.Count * 2;
                // Runs on its own thread so that the Sleep-based throttling below does not block
                // the UI.
                new Thread(() => DoStartProcessesAsync()).Start2("StatusDokumentenaufbereitungDoStartProcessesAsync");
            }
        }

        private void DoStartProcessesAsync()
        {
            // Roughly 1.8 slots per spare core, clamped to 1..100; for example, 8 cores give
            // (8-1)*1.8 = 12.6, truncated to 12, and 1 core gives 0, raised to 1.
            int MaxProzesses = (int)(Math.Max(1, Math.Min(100, (Environment.ProcessorCount - 1) * 1.8)));
            int iRunningProcesses = 0;
            for (int i = 0; i < _files.Count; i++)
            {
                
                var sFilename = _files[i];
                // Polls every 50 ms until a finished task has freed a slot.
                while (iRunningProcesses >= MaxProzesses)
                {
                    Thread.Sleep(50);
                    iRunningProcesses = GetCount();
                }
                if (_bCancel)
                {
                    break;
                }
                // The slot is reserved before the task starts, so a fast completion cannot push
                // the count below zero or let more tasks start than the cap allows.
                iRunningProcesses = AddProc();

                UpdateStatusStarted();

                // The third argument differs for each file index; for example, i = 2 gives 300200.
                var task = ScanProcessHelper.DoFromFileAsync(
                    DocumentManagerConnector.ConnStr,
                    sFilename,
                    300000 + 100 * i,
                    _iQueue,
                    _lAliveId,
                    _moveToBackupFolder
                    ).ContinueWith((t) =>
                {
                    HdScanExited(t, sFilename);
                });
                task.FireAndLogException(_logger);
                if (MaxProzesses >= 3) Thread.Sleep(300); // die Pause ist notwending um mit vielen Threads das passende Dokument zuzuordnen.
                if (_bCancel)
                {
                    break;
                }
            }
            if (_bCancel)
            {
                // Lets UpdateStatusFinished close the window once the running count reaches zero,
                // even though the bar will not reach its Maximum.
                _bCanCloseEarlier = true;
            }
            // If nothing is running and the loop ended by cancel or had no files, no continuation
            // is left to close the window, so it is closed here. _canClose is set first so the
            // Closing handler allows it, and Dispatcher.Invoke is used because this is a worker
            // thread.
            if (GetCount() == 0 && (_bCancel || _files.Count == 0))
            {
                _canClose = true;
                Dispatcher.Invoke(() =>
                {
                    this.Close();
                });
            }
        }

        private bool _bCancel = false;
        /// <summary>
        /// Shares its flag with the cancel button; the loop checks it before and after starting
        /// each file.
        /// </summary>
        public bool Cancel { 
            get { return _bCancel; } 
            set { _bCancel = value; } 
        }
        private bool _bCanCloseEarlier = false;
        /// <summary>
        /// Number of import or scan tasks in flight; it is changed only under _o_lck through
        /// AddProc and RemoveProc.
        /// </summary>
        private volatile int _RunningProcesses;
        private int GetCount()
        {
            lock (_o_lck)
            {
                return _RunningProcesses;
            }
        }
        private int AddProc()
        {
            lock (_o_lck)
            {
                _RunningProcesses++;
                return _RunningProcesses;
            }
        }
        private int RemoveProc()
        {
            lock (_o_lck)
            {
                _RunningProcesses--;
                return _RunningProcesses;
            }
        }
        private object _o_lck = new object();
        /// <summary>
        /// Set to 1 on any success; it is not a running total.
        /// </summary>
        public int DocumentCount { get; private set; }

        /// <summary>
        /// This runs on a thread-pool continuation. Every outcome, including a faulted or
        /// cancelled task, frees its slot and advances the bar.
        /// </summary>
        private void HdScanExited(Task<ScanDAL.HDScan.ScanExitCode> t, string filePath = null)
        {
            if (t.IsFaulted)
            {
                _logger.LogError(t.Exception, "Fehler beim Einlesen in die Queue.");
                // A faulted or cancelled task still frees its slot and advances the bar and the
                // closing check in UpdateStatusFinished.
                RemoveProc();
                UpdateStatusFinished();
                return;
            }
            if (t.Status != TaskStatus.RanToCompletion)
            {
                RemoveProc();
                UpdateStatusFinished();
                return;
            }
            // A task that ran to completion may still report failure through its result, and its
            // message goes to Errors.
            var res = t.Result;
            if (!res.IsSuccess)
            {
                _logger.LogInformation("Fehler beim Einlesen in die Queue, Exit-Code {exitCode} Meldung {msg}",
                    t.Result.Code, t.Result.Message);
                Errors.Add(res.Message);
            }
            else
            {
                _bOneSuccessful = true;
                DocumentCount = 1;
                // Only the file-mode continuation passes a path, so a scan result never moves a
                // file.
                if (!string.IsNullOrWhiteSpace(filePath) && !string.IsNullOrWhiteSpace(DocumentConsts.ImportVerzeichnisBackup))
                {
                    try
                    {
                        var src = filePath;
                        var dest = Path.Combine(DocumentConsts.ImportVerzeichnisBackup, Path.GetFileName(filePath));
                        // A file that already sits in the backup folder is left where it is.
                        if (src != dest)
                        {
                            // On a name clash, tries name_1 through name_99 with the same
                            // extension; for example, a.pdf becomes a_1.pdf. If all of these
                            // exist, dest stays taken and the check below skips the move.
                            if (File.Exists(dest))
                            {
                                var d = Path.GetDirectoryName(dest);
                                var n = Path.GetFileNameWithoutExtension(dest);
                                var e = Path.GetExtension(dest);
                                for (int i = 1; i < 100; i++)
                                {
                                    var newN = Path.Combine(d, n +"_" + i.ToString() + e);
                                    if(!File.Exists(newN))
                                    {
                                        dest = newN;
                                        break;
                                    }
                                }
                            }
                            if (!File.Exists(dest))
                            {
                                File.Move(src, dest);
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed move is only reported; the document still counts as imported
                        // and the slot is still freed.
                        Errors.Add($"Fehler beim Verschieben von {filePath}.\r\n    {ex.Message}");
                    }
                }
            }
            // Freeing the slot before the finish update lets the "nothing running" check in
            // UpdateStatusFinished see this task as done.
            RemoveProc();
            UpdateStatusFinished();
        }

        private void UpdateStatusStarted()
        {
            // Invoke marshals onto the UI thread and blocks the calling worker until the bar and
            // counter have been updated.
            Dispatcher.Invoke(() =>
            {
                pbFortschritt.Value++;
                _Started++;
                tbDokumentGestartet.Text = _Started.ToString() + " / " + _fileCount.ToString();
            });
        }

        private void UpdateStatusFinished()
        {
            Dispatcher.Invoke(() =>
            {
                pbFortschritt.Value++;
                _Finished++;
                tbDokumentAbgeschlossen.Text = _Finished.ToString() + " / " + _fileCount.ToString();
                // Closes when every start and finish step is counted, or after a cancel once no
                // task is still running.
                if (pbFortschritt.Value == pbFortschritt.Maximum || (GetCount() == 0 && _bCanCloseEarlier))
                {
                    // ReorderQueue runs on a pool thread so the UI thread is not held. Control
                    // then returns to the UI thread to report errors and close.
                    Task.Run(
                        () =>
                        {
                            _service.ReorderQueue();
                            Dispatcher.Invoke(() =>
                            {
                                if (Errors.Count > 0)
                                {
                                    // The default cursor is shown while the error box is open, and
                                    // the wait cursor is restored afterwards.
                                    _cm?.ShowDefault();
                                    _msgBox.ShowError("Fehler bei der Dokumentenaufbereitung:\r\n\r\n• " + string.Join("\r\n• ", Errors.Distinct()));
                                    _cm?.ShowWait();
                                }

                                if (_bOneSuccessful)
                                {
                                    // The result is true if at least one document was imported,
                                    // even when others failed.
                                    DokumentResult = true;
                                }
                                _canClose = true;

                                Close();
                            });
                          
                        }
                    );
                }
            });
        }

        public bool DokumentResult { get; set; }

        private volatile int _Started = 0;
        private volatile int _Finished = 0;
        private bool _bOneSuccessful = false;
        private const int MODE_SCAN = 1;
        private const int MODE_FILE = 2;
        private int _Mode = MODE_SCAN;
        private List<string> _files = new List<string>();
        /// <summary>
        /// Switches to file mode; the list is held by reference and read when the window loads.
        /// </summary>
        public void SetFiles(List<string> lstFiles)
        {

            _Mode = MODE_FILE;
            _files = lstFiles;
        }
        public void SetScan()
        {
            _Mode = MODE_SCAN;
        }
        private void TDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Disables the window and stops new files from starting; tasks that have already started
        /// still finish and close the window.
        /// </summary>
        private void cmdAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            _bCancel = true;
            IsEnabled = false;
        }
    }
}
