using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Microsoft.Logging;
using Xunit;

namespace QUAVABEX.Logging.Tests
{
    public class Worker
    {
        public Worker(ILogger logger, ILogger<Worker> typedLogger)
        {
            Logger = logger;
            TypedLogger = typedLogger;
        }

        public ILogger Logger { get; }
        public ILogger<Worker> TypedLogger { get; }
    }

    public class LogCompartmentTests
    {
        private static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "QUAVABEX.Logging.Tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Compartment_WritesFilteredEntriesOfOwnAndContainerLoggersToLogFile()
        {
            var baseDir = NewTempDir();
            var compartment = new LogCompartment(new LogConfig { BaseOutputDir = baseDir, OutputDir = "Logs" }, "UnitTest",
                new Dictionary<string, LogLevel> { { "Default", LogLevel.Information }, { "Noisy", LogLevel.Error } });
            var container = new UnityContainer();
            container.AddExtension(new LoggingExtension(compartment.LoggerFactory));
            var worker = container.Resolve<Worker>();

            compartment.Logger.LogInformation("Start {Nr}", 7);
            compartment.Logger.LogDebug("zu fein");
            worker.Logger.LogWarning("vom Worker");
            worker.TypedLogger.LogError(new InvalidOperationException("kaputt"), "Fehler");
            compartment.LoggerFactory.CreateLogger("Noisy.Sub").LogWarning("unterdrückt");
            Assert.True(compartment.StopLogging());

            var file = Directory.GetFiles(Path.Combine(baseDir, "Logs"), "UnitTest_*.log").Single();
            var text = File.ReadAllText(file, Encoding.Unicode);
            var start = text.IndexOf("Info: UnitTest Start 7", StringComparison.Ordinal);
            var warning = text.IndexOf("Warning: QUAVABEX.Logging.Tests.Worker vom Worker", StringComparison.Ordinal);
            Assert.True(start >= 0 && warning > start, text);
            Assert.Contains("Error: QUAVABEX.Logging.Tests.Worker Fehler", text);
            Assert.Contains("System.InvalidOperationException: kaputt", text);
            Assert.DoesNotContain("zu fein", text);
            Assert.DoesNotContain("unterdrückt", text);
            Assert.Contains("Logging Task beendet!", text);
            Directory.Delete(baseDir, true);
        }

        [Fact]
        public void Compartment_StartedAfterAStoppedOne_WritesItsStartMessageWithoutFurtherEntries()
        {
            var firstDir = NewTempDir();
            Assert.True(new LogCompartment(new LogConfig { BaseOutputDir = firstDir, OutputDir = "Logs" }, "UnitTest").StopLogging());
            // the stopped output task ends
            Thread.Sleep(300);
            var baseDir = NewTempDir();
            var compartment = new LogCompartment(new LogConfig { BaseOutputDir = baseDir, OutputDir = "Logs" }, "UnitTest");
            var file = Directory.GetFiles(Path.Combine(baseDir, "Logs"), "UnitTest_*.log").Single();
            string Text()
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream, Encoding.Unicode))
                    return reader.ReadToEnd();
            }

            var written = SpinWait.SpinUntil(() => Text().Contains(" gestartet"), 5000);
            Assert.True(compartment.StopLogging());
            Assert.True(written);
            Directory.Delete(firstDir, true);
            Directory.Delete(baseDir, true);
        }

        [Fact]
        public void DeleteOldLogFiles_DeletesOnlyExpiredFilesOfPrefixThatAreNotKept()
        {
            var dir = NewTempDir();
            string Create(string name, int ageDays, bool readOnly = false)
            {
                var path = Path.Combine(dir, name);
                File.WriteAllText(path, "x");
                File.SetLastWriteTime(path, DateTime.Now.AddDays(-ageDays));
                if (readOnly)
                    File.SetAttributes(path, FileAttributes.ReadOnly);
                return path;
            }

            var old = Create("App_M_1.log", 10);
            var oldReadOnly = Create("App_M_2.log", 10, true);
            var kept = Create("App_M_3.log", 10);
            var recent = Create("App_M_4.log", 1);
            var otherPrefix = Create("Other_M_1.log", 10);
            var otherEnding = Create("App_M_5.txt", 10);
            var messages = new List<LogOutputBufferItem>();

            FileLogProcessor.DeleteOldLogFiles(dir, "App_", "log", 5, new HashSet<string> { kept }, messages.Add);

            Assert.False(File.Exists(old));
            Assert.False(File.Exists(oldReadOnly));
            Assert.True(File.Exists(kept) && File.Exists(recent) && File.Exists(otherPrefix) && File.Exists(otherEnding));
            Assert.Equal(2, messages.Count(m => m.LogType == LogType.Debug && m.Message.Contains("erfolgreich gelöscht")));
            Assert.Contains(messages, m => m.Message == "1 Logs für aktuellen Prozess wurden nicht gelöscht.");
            Directory.Delete(dir, true);
        }
    }
}
