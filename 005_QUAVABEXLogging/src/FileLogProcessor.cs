/*
 * Writes log entries from any thread to one text file per process through a single background
 * task. AddToLog puts items into a process-wide static queue and signals an event. LogOutputTask,
 * started lazily by SetOutputBufferDirty, drains that queue, formats each item with
 * FormatFlatTextPrefix and writes it to the file and, if enabled, to the console. The queue, the
 * task and its start/stop events are static, so all instances share one consumer, while the file
 * handle, counters and rollover state belong to the instance whose method the task runs. Before
 * each write the task may roll the file over once per day and checks character and rate limits,
 * exiting the process when one is exceeded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QUAVABEX.CEP;
using QUAVABEX.DataModel;
using QUAVABEX.Text;
using QUAVABEX.Tools;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Die Klasse arbeitet nur mit MT, um DeadLocks durch MT zu vermeiden.
    /// </summary>
    public class FileLogProcessor : ILogBase, ILoggingProcessor
    {
        private bool _outputDebugMessagesEnabled = true;
        private bool _outputMessagesToConsole;
        /// <summary>
        /// Static and shared by all instances; items queued before the output task runs, such as
        /// the start message from the constructor, wait here until the task drains them.
        /// </summary>
        private static readonly LogOutputBuffer _logOutputBuffer = new LogOutputBuffer();
        private string _logFileNamePrefix;
        private string _logFileName;
        private string _logDirectory;
        private string _logFullPath;
        private FileStream _logFile;
        private StreamWriter _logFileWriter;
        /// <summary>
        /// Created per opened file, and only when the average-entries limit is enabled; receives
        /// one event per written item for the rate check in OutputBufferItemAndCheckThreshold.
        /// </summary>
        private SlidingWindowCounter<object> _logFileStatistics;
        /// <summary>
        /// Characters written since the current file was opened; InitLogFile resets it to zero, so
        /// after a rollover the total limit counts only the new file.
        /// </summary>
        private ulong _totalLogCharCount;
        private ILogger _loggerForLogger;
        /// <summary>
        /// Local date of the last rollover, or null; ProcessRollover rolls over only when this
        /// differs from today.
        /// </summary>
        private DateTime? _lastRolloverDate;
        [CanBeNull]
        private HashSet<string> _keepLogFiles;
        private readonly LogConfig _logConfig;
        
        private readonly IEnumerable<IExceptionDetailProvider> _exceptionDetailProviders;

        /// <summary>
        /// Zeigt an, ob der Log-Prozesor initialisiert wurde und funktionsfähig ist.
        /// </summary>
        public bool IsLoggingInitialized => _logFileWriter != null;
        /// <summary>
        /// Native wait used by StopLogging; a return value of 0 means the handle was signaled
        /// within the timeout.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, ExactSpelling = true)]
        public static extern int WaitForSingleObject(SafeWaitHandle handle, int milliseconds);

        /// <summary>
        /// Example: prefix "App" on machine "HOST" gives "App_HOST_", so file names and the cleanup
        /// pattern are limited to one machine.
        /// </summary>
        private static string GetLogFileNamePrefix(string prefix)
        {
            return prefix + "_" + Environment.MachineName + "_";
        }

        /// <summary>
        /// Erstellt einen neuen FileLogProcessor.
        /// </summary>
        public FileLogProcessor(LogConfig logConfig,
            string prefix,
            [CanBeNull] ILogger loggerForLogger,
            IEnumerable<IExceptionDetailProvider> exceptionDetailProviders)
        {
            this._loggerForLogger = loggerForLogger;
            this._exceptionDetailProviders = exceptionDetailProviders;
            _logConfig = logConfig;

            var baseDir = this._logConfig.BaseOutputDir;
            if (this._logConfig.RolloverTimeOfDay.HasValue)
            {
                // If today's rollover time has already passed at startup, today counts as rolled
                // over, so the first item written does not replace the file just opened; the next
                // rollover happens on the following day.
                if (DateTime.Now.TimeOfDay > this._logConfig.RolloverTimeOfDay.Value)
                {
                    _lastRolloverDate = DateTime.Today;
                }

                _keepLogFiles = new HashSet<string>();
            }
            // Runs before the file exists, so the message only enters the queue and is written
            // when the output task drains it.
            LogStartMessage();
            _logFileNamePrefix = GetLogFileNamePrefix(prefix);
            // When the file cannot be opened, old files are not pruned; InitLogFile has already
            // queued the error.
            if (!InitLogFile(baseDir))
                return;

            // Cleanup messages go into the queue without waking the task, and to the optional
            // secondary logger with mapped levels.
            DeleteOldLogFiles(l =>
            {
                _logOutputBuffer.Enqueue(l);
                _loggerForLogger?.Log(MapLogLevel(l), l.Exception, l.Message);
            });
        }

        private bool InitLogFile(string baseDir, bool forRollover = false)
        {
            // A rollover names the new file after the scheduled time of day rather than the moment
            // it ran; otherwise the current time is used.
            var logStartTime = forRollover && _logConfig.RolloverTimeOfDay.HasValue ? 
                DateTime.Today +_logConfig.RolloverTimeOfDay.Value : 
                DateTime.Now;
            // Pattern is prefix, then yyyyMMdd_HHmm in invariant digits, then "_" and the process
            // id, for example "App_HOST_yyyyMMdd_HHmm_1234".
            _logFileName =
                $"{_logFileNamePrefix}{logStartTime.ToString("yyyyMMdd_HHmm", CultureInfo.InvariantCulture)}_{Process.GetCurrentProcess().Id}";

            Exception initException = null;
            try
            {
                _logDirectory = null;
                // An existing baseDir gets OutputDir beneath it; a null baseDir uses OutputDir as
                // given, relative to the current directory; a baseDir that does not exist, or any
                // exception while creating, falls back to the temp path.
                if (baseDir!=null && Directory.Exists(baseDir))
                {
                    _logDirectory = Path.Combine(baseDir, _logConfig.OutputDir);
                    Directory.CreateDirectory(_logDirectory);
                }
                else if (baseDir==null)
                {
                    _logDirectory = _logConfig.OutputDir;
                    Directory.CreateDirectory(_logDirectory);
                }

                if (_logDirectory==null)
                    _logDirectory = Path.GetTempPath();
            }
            catch (Exception exception)
            {
                // Kept until the file is open, so the error can be reported once the fallback
                // location is in use.
                initException = exception;
                _logDirectory = Path.GetTempPath();
            }

            // A null suffix yields the main log file path.
            _logFullPath = GetAdditionalLogFileName(null);
            try
            {
                // Append continues an existing file of the same name instead of truncating it;
                // FileShare.Read lets other processes read the log while it is written.
                _logFile = File.Open(_logFullPath, FileMode.Append, FileAccess.Write, FileShare.Read);
                // Encoding.Unicode writes UTF-16 little-endian.
                _logFileWriter = new StreamWriter(_logFile, Encoding.Unicode);
                _totalLogCharCount = 0;
                if (_logConfig.IsAvgLogEntriesPerTimeLimitEnabled)
                    _logFileStatistics =
                        new SlidingWindowCounter<object>(SlidingWindowCounter<object>.DateTimeUtcNowGetter,
                            _logConfig.LogFileStatWindowSize,
                            _logConfig.LogFileStatResolution);
            }
            catch (Exception exception)
            {
                // Failure to open the file or create the writer or statistics returns false; the
                // constructor then skips cleanup and a rollover logs an error. The message is
                // queued and also sent to the secondary logger if there is one.
                var msg = "Fehler beim Initialisieren des Logfiles " + _logFullPath + ".";
                _logOutputBuffer.Enqueue(CreateLogOutputBufferItem(LogType.Error, msg, ex: exception));
                if (_loggerForLogger == null)
                    return false;

                _loggerForLogger.LogError(exception, msg);
                return false;
            }


            // Reported only after the file is open, so a directory failure that fell back to the
            // temp path still produces a working log containing this error.
            if (initException != null)
            {
                var msg = "Das Verzeichnis " + _logDirectory + " in dem die Logs hinterlegt werden konnte nicht erstellt werden.";
                _logOutputBuffer.Enqueue(CreateLogOutputBufferItem(LogType.Error, msg, ex: initException));
                _loggerForLogger?.LogError(initException, msg);
            }

            // Registers the file so DeleteOldLogFiles spares any file this instance opened,
            // whatever its age.
            _keepLogFiles?.Add(_logFullPath);
            return true;
        }

        public int LogFileRetentionDays => _logConfig.LogFileRetentionDays;

        private void DeleteOldLogFiles(Action<LogOutputBufferItem> addToLog)
        {
            DeleteOldLogFiles(_logDirectory, _logFileNamePrefix, _logConfig.LogFileExtension, _logConfig.LogFileRetentionDays, _keepLogFiles, addToLog);
        }

        /// <summary>
        /// Variant for callers without an instance: reports through an ILogger and exempts no file.
        /// </summary>
        public static void DeleteOldLogFiles(string directory, string prefix, string logFileending, int logFileRetentionDays, ILogger logger)
        {
            DeleteOldLogFiles(directory, prefix, logFileending, logFileRetentionDays, null, l => logger.Log(MapLogLevel(l), l.Exception, l.Message));
        }

        /// <summary>
        /// Success has no ILogger counterpart and maps to Information; any value outside the six
        /// handled types throws.
        /// </summary>
        private static LogLevel MapLogLevel(LogOutputBufferItem l)
        {
            switch (l.LogType)
            {
                case LogType.Trace: return LogLevel.Trace;
                case LogType.Debug: return LogLevel.Debug;
                case LogType.Info: return LogLevel.Information;
                case LogType.Success: return LogLevel.Information;
                case LogType.Warning: return LogLevel.Warning;
                case LogType.Error: return LogLevel.Error;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public static void DeleteOldLogFiles(string directory,
            string prefix,
            string logFileending,
            int logFileRetentionDays,
            [CanBeNull] HashSet<string> keepLogFiles, Action<LogOutputBufferItem> addToLogAction)
        {
            // A null directory throws before the try, so this argument error reaches the caller
            // while other failures are reported through addToLogAction.
            if (directory==null)
                throw new ArgumentNullException(nameof(directory));
            try
            {
                int retainedCount = 0;
                var now = DateTime.Now;
                var directoryInfo = new DirectoryInfo(directory);
                // ReSharper disable once AssignNullToNotNullAttribute
                foreach (var logFileInfo in directoryInfo.EnumerateFiles($"{prefix}*.{logFileending}"))
                {
                    // With 7 retention days, a file last written 8 days ago gives last-write plus
                    // 7 equal to yesterday, which is before now, so it is deleted; one written 6
                    // days ago is skipped.
                    if (logFileInfo.LastWriteTime.AddDays(logFileRetentionDays) >= now)
                        continue;

                    // Exempt files are only counted; one summary line follows the loop.
                    if (keepLogFiles != null && keepLogFiles.Contains(logFileInfo.FullName))
                    {
                        retainedCount++; continue;
                    }

                    try
                    {
                        // A read-only file cannot be deleted directly, so its attributes are reset
                        // to Normal first.
                        if ((logFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            File.SetAttributes(logFileInfo.FullName, FileAttributes.Normal);
                            File.Delete(logFileInfo.FullName);
                        }
                        else
                            logFileInfo.Delete();

                        addToLogAction(CreateLogOutputBufferItem(LogType.Debug, "Alte Protokolldatei '" + logFileInfo.FullName + "' erfolgreich gelöscht."));
                    }
                    catch (Exception exception)
                    {
                        // A failure on one file is reported and the loop goes on with the next
                        // file.
                        addToLogAction(CreateLogOutputBufferItem(LogType.Error, "Fehler beim Löschen der alten Protokolldatei '" + logFileInfo.FullName + "' aufgetreten.", ex: exception));
                    }
                }
                if (retainedCount != 0)
                    addToLogAction(CreateLogOutputBufferItem(LogType.Debug, $"{retainedCount} Logs für aktuellen Prozess wurden nicht gelöscht."));
            }
            catch (Exception exception)
            {
                // Catches failures of the enumeration itself, such as a missing directory, which
                // ends the whole cleanup.
                addToLogAction(CreateLogOutputBufferItem(LogType.Error, "Fehler beim Überprüfen der alten Protokolldateien aufgetreten.", ex: exception));
            }
        }

        public string GetAdditionalLogFileName(string suffix)
        {
            // Suffix "x" gives "<name>_x.<ext>" in the log directory, and a null or empty suffix
            // gives "<name>.<ext>"; valid only after InitLogFile has set directory and name.
            return Path.Combine(_logDirectory,
                _logFileName + (!string.IsNullOrEmpty(suffix) ? "_" : "") + suffix + "." + _logConfig.LogFileExtension);
        }

        private void CloseLogFile()
        {
            if (_logFileWriter == null)
                return;
            try
            {
                // The field is cleared before Close so that, if Close throws, OutputBufferItem in
                // the catch no longer uses this writer and reports to the console only.
                var writer = _logFileWriter;
                _logFileWriter = null;
                writer.Close();
            }
            catch (Exception exception)
            {
                var logItem = CreateLogOutputBufferItem(LogType.Error,
                    "Fehler beim Schließen der Protokoll-Datei aufgetreten: ", ex: exception);
                OutputBufferItem(logItem);
            }
        }

        public void EnableConsoleOutput()
        {
            _outputMessagesToConsole = true;
            // Sets the base color that ConsoleWriteLineWithColor keeps for Debug and Info and
            // restores after other types.
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        public static string GetExceptionLogString(Exception exception, IEnumerable<IExceptionDetailProvider> exceptionDetailProviders)
        {
            var logBuilder = new StringBuilder();
            AppendExceptionLogString(logBuilder, exception, exceptionDetailProviders);
            return logBuilder.ToString();
        }

        public static void AppendExceptionLogString(StringBuilder strBuilder, 
            Exception exception,
            IEnumerable<IExceptionDetailProvider> exceptionDetailProviders,
            OptionalValue<string> exceptionData = default(OptionalValue<string>))
        {
            try
            {
                if (exception == null)
                    return;
                // Caller-supplied exception data replaces the data taken from the outer exception,
                // and an empty string suppresses it; inner exceptions still have their data added
                // below.
                if (exceptionData.HasValue)
                {
                    if (!string.IsNullOrEmpty(exceptionData.Value))
                        strBuilder.AppendLine(exceptionData.Value);
                }
                else
                    LogOutputBufferItem.AddData(exception, strBuilder);

                for (var innerEx = exception.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                {
                    LogOutputBufferItem.AddData(innerEx, strBuilder);
                }

                strBuilder.Append(exception.ToString());

                // Only the first provider that accepts the exception adds details.
                var provider = exceptionDetailProviders.FirstOrDefault(x => x.CanProvideDetail(exception));
                if (provider != null)
                {
                    strBuilder.AppendWithDelimiterTrimmed(Environment.NewLine, provider.GetDetailsFor(exception));
                }
            }
            catch (Exception exception2)
            {
                // Formatting errors are not thrown to the caller; the secondary failure is
                // appended with each of its lines indented by three spaces.
                strBuilder.AppendLine("   Fehler beim Schreiben einer Exception, da " + exception2.ToString().Replace(Environment.NewLine, Environment.NewLine + "   "));
            }
        }

        /// <summary>
        /// One reusable builder per thread, so the output task and other callers never share a
        /// buffer.
        /// </summary>
        [ThreadStatic] private static StringBuilder _logBuilder;

        public string FormatFlatTextPrefix(LogOutputBufferItem logItem)
        {
            // The builder leaves the slot while in use, so a nested call on the same thread, for
            // example from a detail provider, creates its own builder instead of overwriting this
            // one.
            var logBuilder = _logBuilder;
            _logBuilder = null;
            if (logBuilder == null)
                logBuilder = new StringBuilder();
            var result = FormatFlatTextPrefix(logItem, logBuilder, _exceptionDetailProviders);
            logBuilder.Clear();
            // Builders grown by a large message are shrunk to 1024 characters before being cached,
            // so one big entry does not keep its memory on the thread.
            if (logBuilder.Capacity > 1024)
                logBuilder.Capacity = 1024;
            _logBuilder = logBuilder;
            return result;
        }

        public static string FormatFlatTextPrefix(LogOutputBufferItem logItem, StringBuilder logBuilder, IEnumerable<IExceptionDetailProvider> exceptionDetailProviders)
        {
            // Produces, for example, "<dd.MM.yyyy HH:mm:ss.fff>/1234/007 Warning: Cat[Evt] scope
            // => message"; D3 pads thread id 7 to "007". The builder should start empty because
            // its whole content is returned.
            logBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:dd.MM.yyyy HH:mm:ss.fff}/{1}/{2:D3} {3}: ", 
                logItem.Timestamp,
                logItem.ProcessId, 
                logItem.ManagedThreadId,
                LogTypeToString(logItem.LogType));

            var hasPrefix = false;
            if (!string.IsNullOrEmpty(logItem.CategoryName))
            {
                hasPrefix = true;
                logBuilder.Append(logItem.CategoryName);
            }
            if (!string.IsNullOrEmpty(logItem.EventName))
            {
                hasPrefix = true;
                logBuilder.Append("[").Append(logItem.EventName).Append("]");
            }

            // The separating space is added only when a category or event name was written.
            if (hasPrefix)
            {
                logBuilder.Append(" ");
            }

            foreach (var scope in logItem.Scopes)
            {
                logBuilder.Append(scope).Append(" => ");
            }

            logBuilder.Append(logItem.Message);

            if (logItem.Exception != null)
            {
                logBuilder.Append(Environment.NewLine);
                AppendExceptionLogString(logBuilder, logItem.Exception, exceptionDetailProviders, logItem.ExceptionData);
            }

            return logBuilder.ToString();
        }

        private void LogStartMessage()
        {
            string startAssemblyName;
            string startAssemblyVersion;
            DateTime startAssemblyBuildTime = DateTime.MinValue;
            try
            {
                // Falls back to the executing assembly when there is no entry assembly.
                var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                startAssemblyName = asm.Location;
                startAssemblyVersion = asm.GetName().Version.ToString();
                startAssemblyBuildTime = AssemblyTools.GetBuildDateTime(asm, _loggerForLogger);
            }
            catch (Exception)
            {
                // The build time stays at DateTime.MinValue when reading assembly data fails.
                startAssemblyName = "Unbekannte Assembly";
                startAssemblyVersion = "unbekannt";
            }

            string logMessage = "'" + Environment.CommandLine + "' mit '" +
                                startAssemblyName + "' Version " +
                                startAssemblyVersion + " vom " +
                                startAssemblyBuildTime.ToString("dd.MM.yyyy HH:mm:ss") + " gestartet";
            if (_logConfig.RolloverTimeOfDay.HasValue)
                logMessage += ", Rollover des Logfiles um " + _logConfig.RolloverTimeOfDay.Value.ToString(@"hh\:mm\:ss");

            _logOutputBuffer.Enqueue(CreateLogOutputBufferItem(LogType.Info, logMessage));
            _loggerForLogger?.LogInformation(logMessage);
        }

        private void LogOutputTask()
        {
            // Index 0 is the dirty event and index 1 the stop event; WaitAny reports the lowest
            // signaled index.
            var waitHandles = new WaitHandle[] {_logOutputBufferDirty, _stopOutputTask};
            int waitHandleIndex;
            LogOutputBufferItem logBufferItem;
            bool emergencyStop;
            do
            {
                // With stop and dirty both set, WaitAny returns 0, the queue is drained and the
                // loop waits again; the auto-reset dirty event is then clear, so once it is not
                // set again the wait returns 1 and the loop ends after a final drain.
                waitHandleIndex = WaitHandle.WaitAny(waitHandles);
                emergencyStop = false;
                // Rollover is checked before each item, so an item due after the rollover time
                // lands in the new file; an emergency stop leaves the remaining items in the
                // queue.
                while (!emergencyStop && _logOutputBuffer.TryDequeue(out logBufferItem))
                {
                    ProcessRollover();
                    OutputBufferItemAndCheckThreshold(logBufferItem, out emergencyStop);
                }
            } while (waitHandleIndex == 0 && !emergencyStop);

            // Written directly, bypassing the queue, before the file is closed.
            OutputBufferItem(CreateLogOutputBufferItem(LogType.Info, "Logging Task beendet!"));
            CloseLogFile();
            // Tells StopLogging that the file has been closed.
            _stoppedOutputTask.Set();

            // An exceeded limit ends the process with the configured exit code, after the file has
            // been closed.
            if (emergencyStop)
                Environment.Exit( _logConfig.LogLimitExceededExitCode);
        }

        private void ProcessRollover()
        {
            if (!_logConfig.RolloverTimeOfDay.HasValue)
                return;

            // Rollover needs a new local calendar date and a local time past the configured time of
            // day; _lastRolloverDate keeps it to once per date.
            if (_lastRolloverDate != DateTime.Today && DateTime.Now.TimeOfDay > _logConfig.RolloverTimeOfDay.Value && IsLoggingInitialized)
            {
                // Rollover messages are written directly, because this method runs on the output
                // task itself, and are mirrored to the secondary logger.
                void AddToLogRollover(LogOutputBufferItem item)
                {
                    OutputBufferItem(item);
                    _loggerForLogger?.Log(MapLogLevel(item), item.Exception, item.Message);
                }

                AddToLogRollover(CreateLogOutputBufferItem(LogType.Info, "Log Rollover gestartet..."));
                var oldLogFile = _logFullPath;
                CloseLogFile();
                // Set before reopening, so a failed reopen is not retried on the same date.
                _lastRolloverDate = DateTime.Today;
                var baseDir = _logConfig.BaseOutputDir;
                if (!InitLogFile(baseDir, true))
                    AddToLogRollover(CreateLogOutputBufferItem(LogType.Error,
                        "Log Rollover war nicht erfolgreich!"));

                AddToLogRollover(CreateLogOutputBufferItem(LogType.Info, "Log Rollover: Letztes Logfile war " + oldLogFile));
                // Runs after the new file was added to _keepLogFiles, so the current file and
                // every earlier file this instance opened are spared.
                DeleteOldLogFiles(AddToLogRollover);
                AddToLogRollover(CreateLogOutputBufferItem(LogType.Info, "Log Rollover abgeschlossen."));
            }
        }

        private void OutputBufferItemAndCheckThreshold(LogOutputBufferItem bufferItem, out bool emergencyStop)
        {
            emergencyStop = false;
            // Counts the characters of the formatted text, including prefix and exception text but
            // not the line break.
            _totalLogCharCount += (ulong) OutputBufferItem(bufferItem).Length;
            // With a limit of 1000 and 990 characters written, a 20-character item brings the
            // total to 1010 and signals the stop; that item has already been written.
            if (_logConfig.IsTotalLogCharLimitEnabled && _totalLogCharCount>_logConfig.MaxTotalLogCharCount)
            {
                emergencyStop = true;
                OutputBufferItem(CreateLogOutputBufferItem(LogType.Error,
                    $"Seit dem Start wurden mehr als {_logConfig.MaxTotalLogCharCount} Zeichen in die Logdatei geschrieben und daher wird ein Notstop signalisiert."));
            }

            if (_logConfig.IsAvgLogEntriesPerTimeLimitEnabled && _logFileStatistics != null)
            {
                // Each written item counts as one event, and the window average is compared with
                // the configured maximum per resolution.
                _logFileStatistics.ReceiveEvent(null);
                var avg = _logFileStatistics.Avg;
                if (avg> _logConfig.MaxLogEntriesPerResolution)
                {
                    emergencyStop = true;
                    OutputBufferItem(CreateLogOutputBufferItem(LogType.Error,
                        $"In den letzten {_logConfig.LogFileStatWindowSize} gab es im Schnitt {avg} Logeinträge und daher wird ein Notstop signalisiert."));
                }
            }

        }

        private string OutputBufferItem(LogOutputBufferItem bufferItem)
        {
            var fullMessage = FormatFlatTextPrefix(bufferItem);
            if (_outputMessagesToConsole)
            {
                // Debug entries reach the console only while no file writer exists.
                if (bufferItem.LogType!=LogType.Debug || !IsLoggingInitialized)
                    ConsoleWriteLineWithColor(fullMessage, bufferItem.LogType);
            }

            if (_logFileWriter != null)
            {
                try
                {
                    // Flushed after every line so readers sharing the file see each entry at once.
                    _logFileWriter.WriteLine(fullMessage);
                    _logFileWriter.Flush();
                }
                catch (Exception exception)
                {
                    // Write failures are not rethrown and reach the console only when console
                    // output is enabled.
                    var internalMessage = FormatFlatTextPrefix(CreateLogOutputBufferItem(LogType.Error, "Fehler beim Protokollieren in die Datei aufgetreten: " + GetExceptionLogString(exception, _exceptionDetailProviders)));
                    if(_outputMessagesToConsole)
                        ConsoleWriteLineWithColor(internalMessage, LogType.Error);
                }
            }

            // Returned so the caller can add its length to the character total.
            return fullMessage;
        }

        private static void ConsoleWriteLineWithColor(string fullMessage, LogType logType)
        {
            var oldColor = Console.ForegroundColor;
            switch (logType)
            {
                case LogType.Trace: Console.ForegroundColor = ConsoleColor.Gray; break;
                case LogType.Debug: break;
                case LogType.Info: break;
                case LogType.Success: Console.ForegroundColor = ConsoleColor.Green; break;
                case LogType.Warning: Console.ForegroundColor = ConsoleColor.Yellow; break;
                case LogType.Error: Console.ForegroundColor = ConsoleColor.Red; break;
            }

            Console.WriteLine(fullMessage);
            if (oldColor != Console.ForegroundColor)
                Console.ForegroundColor = oldColor;
        }

        /// <summary>
        /// The task, its lock and the three events are static, so one output task serves the whole
        /// process however many instances exist.
        /// </summary>
        private static readonly object _logOutputTaskLck = new object();
        private static Task _logOutputTask;
        /// <summary>
        /// Starts signaled so the first wait of a new task drains items queued before it started.
        /// </summary>
        private static readonly AutoResetEvent _logOutputBufferDirty = new AutoResetEvent(true);
        private static readonly ManualResetEvent _stopOutputTask = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so StopLogging returns true at once if logging was never started.
        /// </summary>
        private static readonly ManualResetEvent _stoppedOutputTask = new ManualResetEvent(true);

        public void StartLogging()
        {
            // Clears both events so an earlier stop no longer blocks SetOutputBufferDirty, then
            // starts or wakes the task.
            _stopOutputTask.Reset();
            _stoppedOutputTask.Reset();
            SetOutputBufferDirty();
        }
        /// <summary>
        /// Stop background thread.
        /// </summary>
        /// <param name="timeoutMS">Timeout in Millisekunden, default 10000</param>
        /// <returns>True wenn innerhalb des Timeout gestoppt wurde, sonst false </returns>
        public bool StopLogging(int timeoutMS = 10000)
        {
            // Queued before stop is set, because SetOutputBufferDirty ignores signals once stop is
            // set.
            AddToLogBuffer("Beende Logging Task...");
            _stopOutputTask.Set();
            // weaken dependency from mscorlib
            try { return WaitForSingleObject(_stoppedOutputTask.SafeWaitHandle, timeoutMS) == 0; }
            catch (DllNotFoundException) { return _stoppedOutputTask.WaitOne(timeoutMS); } // kein kernel32 (Mono)
        }

        private void SetOutputBufferDirty()
        {
            // After StopLogging, items are still queued, but no task is started or woken.
            if (_stopOutputTask.WaitOne(0))
                return;
            // Checked again under the lock so concurrent callers start only one task.
            if (_logOutputTask == null)
            {
                lock (_logOutputTaskLck)
                {
                    if (_logOutputTask == null)
                    {
                        _stoppedOutputTask.Reset();
                        _logOutputBufferDirty.Set();
                        // The continuation runs however the task ends; an end without a stop
                        // request is queued as an error item, then the field is cleared so the
                        // next signal starts a new task.
                        _logOutputTask = Task.Run((Action)LogOutputTask).ContinueWith(t =>
                        {
                            try
                            {
                                if (!_stopOutputTask.WaitOne(0))
                                    _logOutputBuffer.Enqueue(CreateLogOutputBufferItem(LogType.Error,
                                        $"FileLogProcessor log output terminated unexpectedly. The log item, which caused this, is lost.{$" At the moment there are approximately {_logOutputBuffer.Count} log items queued."}",
                                        ex: t.Exception));
                            }
                            catch (Exception)
                            {
                                // ignored
                            }

                            lock (_logOutputTaskLck) { _logOutputTask = null; }
                        });
                    }
                    else
                        _logOutputBufferDirty.Set();
                }
            }
            else
                _logOutputBufferDirty.Set();
        }

        private void AddToLogBuffer(string message, LogType logType = LogType.Info)
        {
            AddToLog(CreateLogOutputBufferItem(logType, message));
        }

        private static LogOutputBufferItem CreateLogOutputBufferItem(LogType logType, string message, Exception ex = null)
        {
            // Stamps the calling thread's id, so items created on the output task carry that
            // task's thread.
            return new LogOutputBufferItem(Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId, logType, message, ex);
        }

        public void AddToLog(LogOutputBufferItem logItem)
        {
            _logOutputBuffer.Enqueue(logItem);
            SetOutputBufferDirty();
        }

        private static string LogTypeToString(LogType logType)
        {

            switch (logType)
            {
                case LogType.Info: return "Info";
                case LogType.Debug: return "Debug";
                case LogType.Success: return "Success";
                case LogType.Trace: return "Trace";
                case LogType.Warning: return "Warning";
                case LogType.Error: return "Error";
                // Unknown types print as Info, whereas MapLogLevel throws for them.
                default: return "Info";
            }
        }
    }
}
