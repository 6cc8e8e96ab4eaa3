using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Xunit;

namespace JALRINIX.Programs.Tests
{
    [CollectionDefinition("Programs")]
    public class ProgramsCollection : ICollectionFixture<Programs>
    {
    }

    /// <summary>
    /// One database on the SQL Server stand-in for all tests, made by the data service's
    /// /createtables; the programs run as processes from their own output folders.
    /// </summary>
    public class Programs : IDisposable
    {
        public readonly string Repo;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "jalrinix-programs-" + Guid.NewGuid().ToString("N"));
        public readonly string Work = Path.Combine(Path.GetTempPath(), "jalrinix-programs-out-" + Guid.NewGuid().ToString("N"));

        public Programs()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "JALRINIX.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            Repo = dir;
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(Work);
            // Mono's registry for this run (LocalMachine under MONO_REGISTRY_PATH, CurrentUser under HOME):
            // the installation folder, where the Import program finds its templates, is its own folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Work, "registry"));
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"Software\Example Vendor\Example Suite"))
            {
                key.SetValue("InstallationFolder", Path.GetDirectoryName(ImportExe));
            }
            // the stand-in's data folder for this process, its application domains and the programs it starts
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DATA", DataFolder);
            var (code, output) = Run(DataServiceExe, "/createtables");
            Assert.True(code == 0, output);
            // /reset stores the default settings row (channel Prod); the Import program reads demo data
            // only in the channels Dev, Test and Praes (EinstellungenService.CanImportDemodata).
            (code, output) = Run(DataServiceExe, "/reset");
            Assert.True(code == 0, output);
            Execute("UPDATE [Einstellungen] SET [Channel] = @c", ("@c", "Test"));
        }

        public string ImportExe => Path.Combine(Repo, "015_JALRINIXImport", "bin", "Debug", "JALRINIX.Import.exe");
        public string ScanExe => Path.Combine(Repo, "016_JALRINIXScan", "bin", "Debug", "JALRINIX.Scan.exe");
        public string DataServiceExe => Path.Combine(Repo, "014_JALRINIXDataService", "bin", "Debug", "JALRINIX.DataService.exe");

        public string Example(params string[] parts) => Path.Combine(new[] { Repo, "examples" }.Concat(parts).ToArray());

        public string ConnectionString => "Data Source=localhost;Initial Catalog=JALRINIX;User ID=ProgHD;Password=x";

        /// <summary>
        /// Runs a program under Mono in its own folder, with the stand-in database of the tests.
        /// </summary>
        public (int, string) Run(string exe, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Path.GetDirectoryName(exe),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["HOME"] = Work;
            var output = new StringBuilder();
            using (var p = new Process { StartInfo = psi })
            {
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                if (!p.WaitForExit(180000))
                {
                    p.Kill();
                    throw new TimeoutException(exe + " " + string.Join(" ", args) + "\n" + output);
                }
                p.WaitForExit();
                return (p.ExitCode, output.ToString());
            }
        }

        public object Scalar(string sql, params (string, object)[] parameters) => Command(sql, parameters, c => c.ExecuteScalar());

        public int Execute(string sql, params (string, object)[] parameters) => Command(sql, parameters, c => c.ExecuteNonQuery());

        private T Command<T>(string sql, (string, object)[] parameters, Func<SqlCommand, T> run)
        {
            using (var cn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                foreach (var (name, value) in parameters)
                {
                    cmd.Parameters.AddWithValue(name, value);
                }
                return run(cmd);
            }
        }

        /// <summary>
        /// The rows of one sheet of a workbook, as text.
        /// </summary>
        public static List<List<string>> Sheet(string path, string name)
        {
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                var wb = doc.WorkbookPart;
                var sheet = wb.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == name);
                var sst = wb.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(i => i.InnerText).ToList();
                return ((WorksheetPart)wb.GetPartById(sheet.Id)).Worksheet.Descendants<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.DataType?.Value == CellValues.SharedString && !string.IsNullOrEmpty(c.CellValue?.Text)
                        ? sst[int.Parse(c.CellValue.Text)] : c.CellValue?.Text ?? c.InnerText).ToList())
                    .ToList();
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            try { Directory.Delete(Work, true); } catch (IOException) { }
        }
    }
}
