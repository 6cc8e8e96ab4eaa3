using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common;
using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.DataService.DAL.DBM;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Unity;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// Runs JALRINIX.DataService.exe as the user does; one empty stand-in data folder per test run,
    /// in which /createtables builds the catalogs JALRINIX and JALRINIX_Upd once for all tests.
    /// </summary>
    public sealed class CreatedDatabase
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "JALRINIX.DataService.Tests." + Guid.NewGuid().ToString("N"));
        public readonly (int ExitCode, string Output) CreateTables;

        public CreatedDatabase()
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DATA", DataFolder);
            Fixwerte.SetConnStr(@"Data Source=(localdb)\JALRINIX;Initial Catalog=JALRINIX;Integrated Security=True");
            CreateTables = Run("/createtables");
        }

        public Process Start(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALRINIX.DataService.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            var startInfo = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            startInfo.EnvironmentVariables["SQLSERVER_STANDIN_DATA"] = DataFolder;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(startInfo);
        }

        public (int ExitCode, string Output) Run(params string[] args)
        {
            using (var process = Start(args))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        public string Versionsnummer(int iDB)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(iDB, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("SELECT Versionsnummer FROM DBVersion", cn))
                {
                    return cmd.ExecuteScalar() as string;
                }
            }
        }
    }

    [Collection("DataService port")]
    public class DataServiceTests : IClassFixture<CreatedDatabase>
    {
        private readonly CreatedDatabase _db;

        public DataServiceTests(CreatedDatabase db) => _db = db;

        [Fact]
        public void Createtables_builds_main_and_update_catalog_up_to_the_last_version()
        {
            Assert.True(_db.CreateTables.ExitCode == 0, _db.CreateTables.Output);
            Assert.Equal(DBUpgradeMgmt.UpgradeInfos.Last().ToVersion, _db.Versionsnummer(Fixwerte.NORM));
            Assert.Equal(DBUpgradeMgmt.UpgradeInfosUPD.Last().ToVersion, _db.Versionsnummer(Fixwerte.UPD));
        }

        [Fact]
        public void Unknown_command_prints_the_help_and_ends_with_the_unknown_exit_code()
        {
            var (exitCode, output) = _db.Run("/gibtesnicht");

            Assert.Equal((int)HDExitCodes.Unkown, exitCode);
            Assert.Contains("/createtables", output);
            Assert.Contains("/match", output);
        }

        [Fact]
        public void Match_command_runs_MatchAll()
        {
            var (exitCode, output) = _db.Run("/match");

            Assert.True(exitCode == 0, output);
            Assert.Contains("Task 'MatchAll' => JobResult Status = OK, ActionResult = True", output);
        }

        [Fact]
        public void Started_service_answers_the_status_and_sync_clients()
        {
            using (var service = _db.Start())
            {
                try
                {
                    var clients = DataServicePortCollection.ClientsOfStarted(service);

                    using (var status = clients.Resolve<IStatusServiceClient>())
                    {
                        Assert.Equal(ServiceStatusEnum.Online, status.GetStatus());
                    }
                    using (var sync = clients.Resolve<ISyncServiceClient>())
                    {
                        Assert.Equal(SyncActionSupportEnum.Supported, sync.GetVersionedCaps(SynchronizedEntityEnum.MatchAll));
                        sync.Sync(new List<SynchronizedEntityEnum> { SynchronizedEntityEnum.MatchAll });
                    }
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }
        }
    }
}
