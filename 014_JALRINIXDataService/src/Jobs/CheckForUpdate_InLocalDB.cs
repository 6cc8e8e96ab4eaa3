/*
 * Installs an update package held in the database onto the local machine. DoExecute works through
 * a series of gates: a process-wide "already started" flag, a configuration switch, elevation,
 * running program processes and active database users. It then asks JobHelper whether an update
 * exists, loads the package from the file store and re-checks activity. Finally it extracts the
 * MSI and CAB from the zip, writes them to the update directory and launches msiexec. Each exit
 * path records in _shouldUpdateSyncState whether the run should count for the sync state, and
 * ShouldUpdateSyncState reads that value afterwards.
 */
using JALRINIX.Common;
using JALRINIX.Common.DB;
using JALRINIX.Common.DB.FileStore;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.Commands;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Modules;
using JALRINIX.DataService.Modules.Legacy;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
	public class CheckForUpdate_InLocalDB : PeriodicJobBase
	{
		protected override SyncStatePoco.SyncTypeEnum? SyncType
		{
			get
			{
				return SyncStatePoco.SyncTypeEnum.PeriodicCheckUpdateLocalDB;
			}
		}

		/// <summary>
		/// Static, so it is shared by every instance in the process. Any run that finds it set
		/// returns silently at once. It is reset on the early exits after it is claimed and in the
		/// catch, but stays set once the installer has been launched or the package was reported
		/// damaged.
		/// </summary>
		private static volatile bool _bUpdateStarted = false;
		/// <summary>
		/// Per-instance result of the latest DoExecute, read by ShouldUpdateSyncState.
		/// </summary>
		private bool _shouldUpdateSyncState;

		public CheckForUpdate_InLocalDB()
		{
		}

		/// <summary>
		/// The sync state is written only when the last run asked for it and the process runs in
		/// server mode.
		/// </summary>
		protected override bool ShouldUpdateSyncState(JobResult r) => _shouldUpdateSyncState && Fixwerte.IsServerMode();

		protected override JobResult DoExecute(PeriodicJobArgs args)
		{
			// The hostname is null unless the arguments are PeriodicJobUpdateArgs. In that case
			// the machine-name comparison below is always unequal, so the process check applies
			// unless the run is forced.
			string? strHostName = (args as PeriodicJobUpdateArgs)?.Hostname;
			_shouldUpdateSyncState = false;
			try
			{
				if (_bUpdateStarted)
				{
					_shouldUpdateSyncState = false;
					return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = true, Status = "Update bereits gestartet" };
				}
				if (Fixwerte.DisableDoUpdate)
				{
					_shouldUpdateSyncState = true;
					return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Update ist deaktiviert" };
				}
				if (Helper.IsElevated == false)
				{
					_shouldUpdateSyncState = false;
					return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Kein Update da der aktuelle Prozess nicht Elevated (Admin) ist." };
				}
				// Claimed before the slow checks so that a parallel run stops at the first gate;
				// every later early return must clear it again.
				_bUpdateStarted = true;
				// Program processes block the update only on an unforced run on a machine other
				// than the named host.
				if (args.Force == false && Environment.MachineName != strHostName)
				{
					if (JobHelper.CheckRunningProcs())
					{
						_bUpdateStarted = false;
						_shouldUpdateSyncState = true;
						return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Kein Update wegen Programmaktivität" };
					}
				}
				if (args.Force == false && DB.IsUserInDBActive(false, strHostName))
				{
					_bUpdateStarted = false;
					_shouldUpdateSyncState = true;
					return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Kein Update wegen DB-Aktivität" };
				}
				byte[] baUpd = null;
				using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString()))
				{
					cn.Open();
					// A null dui means no update is recorded at all, while a non-null one means
					// nothing newer. Both count as a successful, completed check.
					if (!JobHelper.UpdateAvailable(Logger, cn, out var dui))
					{
						_bUpdateStarted = false;
						_shouldUpdateSyncState = true;
						return new JobResult { ActionResult = true, MarkAsCompleted = true, BeSilent = false, Status = (dui == null) ? "Kein Update verfügbar" : "Kein neueres Update verfügbar" };
					}
					// A client installation waits until dui.Eingespielt is set and returns not
					// completed, so a later run tries again.
					if (!dui.Eingespielt && Fixwerte.IsClientInstallation())
					{
						_bUpdateStarted = false;
						_shouldUpdateSyncState = false;
						return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Aktuelles Update am Server noch nicht eingespielt, daher wird es noch nicht eingespielt." };
					}
					baUpd = FileStoreDAL.GetFile(dui.FileId);
					if (baUpd == null)
					{
						_bUpdateStarted = false;
						_shouldUpdateSyncState = false;
						return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Update-Datei nicht gefunden" };
					}
				}
				// Checked again after the download, since processes may have started in the
				// meantime. On another machine a forced run kills them instead of giving up; on
				// the named host they are ignored.
				if (JobHelper.CheckRunningProcs())
				{
					if (Environment.MachineName != strHostName)
					{
						if (args.Force)
						{
							JobHelper.KillRunningProcs(Logger);
						}
						else
						{
							_bUpdateStarted = false;
							_shouldUpdateSyncState = true;
							return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Kein Update wegen Programmaktivität {2}" };
						}
					}
				}
				// Only reached when Force is false, so the flag passed on is always false here.
				if (args.Force == false && DB.IsUserInDBActive(args.Force, strHostName))
				{
					_bUpdateStarted = false;
					_shouldUpdateSyncState = true;
					return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Kein Update wegen DB-Aktivität {2}" };
				}
				_bUpdateStarted = true;
				//Dateien aus dem Zip holen
				ZipInManager z = new ZipInManager(baUpd);
				List<ZipFileInfo> lstFiles = z.GetFilesFromFolder();
				ZipFileInfo? f = lstFiles.FirstOrDefault(n => n.FileName == Fixwerte.SETUP_MSI);
				ZipFileInfo? f2 = lstFiles.FirstOrDefault(n => n.FileName == Fixwerte.SETUP_CAB);
				// Both entries must match SETUP_MSI and SETUP_CAB by exact file name. The status
				// shows which are missing, e.g. "{False, True}" when only the CAB is absent.
				if (f == null || f2 == null)
				{
					_shouldUpdateSyncState = false;
					return new JobResult { ActionResult = true, MarkAsCompleted = true, BeSilent = false, Status = "Update beschädigt {" + (f == null) + ", " + (f2 == null) + "}" };
				}
				string strDir = Constants.BaseDir + @"\" + Fixwerte.UPDATE_DIR + @"\";
				if (Directory.Exists(strDir) == false)
				{
					Directory.CreateDirectory(strDir);
				}
				// FileMode.Create overwrites copies left from an earlier run. Both files are
				// written and flushed before the installer is started.
				using (FileStream fs = new FileStream(strDir + Fixwerte.SETUP_CAB, FileMode.Create))
				{
					fs.Write(f2.Content, 0, f2.Content.Length);
					fs.Flush();
				}
				using (FileStream fs = new FileStream(strDir + Fixwerte.SETUP_MSI, FileMode.Create))
				{
					fs.Write(f.Content, 0, f.Content.Length);
					fs.Flush();
				}
				// The run ends silently as completed; the flag stays set so later runs do not
				// start a second install.
				JobHelper.StartMSIExecSetup(strDir, Logger);
				_shouldUpdateSyncState = true;
				return new JobResult { ActionResult = true, MarkAsCompleted = true, BeSilent = true, Status = "Update gestartet, Dienst wartet" };
			}
			catch (Exception ex)
			{
				// Clearing the flag lets a later run retry after any failure, including one in the
				// file writes or the installer start.
				_bUpdateStarted = false;
				QUAVABEXEventlog.LogWarning(6000, ex, "Es ist ein Fehler beim Starten des Updates aufgetreten.");
				_shouldUpdateSyncState = false;
				return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Exception (" + ex.GetType().ToString() + ") beim Starten des Updates" };
			}
		}

		public override void Dispose()
		{
		}
	}
}
