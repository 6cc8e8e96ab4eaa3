/*
 * Applies the newest stored update of kind 'D' from the local database once. It reads the update
 * record, writes the stored file into the update folder, runs JALRINIX.Import.exe with
 * /importdatendienst on it and waits. On an accepted exit code it marks the record as applied in a
 * transaction; missing pieces return a not-completed result, and exceptions are logged as warning
 * 6001.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.Modules.Legacy;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace JALRINIX.DataService.Jobs
{
	public class CheckForDatendienst_InLocalDB : PeriodicJobBase
	{
		public CheckForDatendienst_InLocalDB() { }

		protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.LastCheckForDatendienst_InLocalDB;

		protected override JobResult DoExecute(PeriodicJobArgs args)
		{
			try
			{
				byte[] ba = null;

				using (var con = new System.Data.SqlClient.SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, false)))
				{
					con.Open();

					var ui = Common.DB.DUpdateInfo.GetLastUpdateInfoFromStore('D', con, null, false);

					if (ui == null)
					{
						return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Kein Datendienst-Update in lokaler DB" };
					}
					// An applied record ends the job as completed without importing again.
					if (ui.Eingespielt)
					{
						return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Aktuellster Datendienst bereits eingespielt" };
					}

					// A null installation folder leaves strPathImportEXE null, and
					// File.Exists(null) returns false, so that case ends with the not-found
					// result.
					var importdir = Fixwerte.GetInstallationFolder() ?? "[null]";
					string strPathImportEXE = null;

					if (importdir != "[null]")
					{
						strPathImportEXE = Path.Combine(importdir, "JALRINIX.Import.exe");
					}

					if (!File.Exists(strPathImportEXE))
					{
						return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "JALRINIX.Import-EXE nicht gefunden" };
					}

					var strDir = Commands.Constants.BaseDir + "\\" + Fixwerte.UPDATE_DIR + "\\";

					if (!Directory.Exists(strDir))
					{
						Directory.CreateDirectory(strDir);
					}

					ba = Common.DB.FileStore.FileStoreDAL.GetFile(ui.FileId);

					// A missing stored file ends the run as not completed.
					if (ba == null)
					{
						return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Datendienst-Datei nicht gefunden" };
					}

					// Overwrites any earlier file of the same name in the update folder.
					File.WriteAllBytes(strDir + Fixwerte.DATENDIENST_XLSX, ba);

					var process = new Process();
					process.StartInfo = new ProcessStartInfo()
					{
						FileName = strPathImportEXE,
						Arguments = "/importdatendienst \"" + strDir + Fixwerte.DATENDIENST_XLSX + "\"",
					};
					process.Start();
					// Waits without a timeout, so the job blocks until the importer exits.
					process.WaitForExit();

					int iExitCode = process.ExitCode;

					// Three exit codes count as success, 0 among them; any other code returns a
					// not-completed result that carries the code.
					if (iExitCode == ((int)ExitCodeConstants.Import_NichtsGemacht) || iExitCode == ((int)ExitCodeConstants.Import_Success) || iExitCode == 0)
					{
						ui.Eingespielt = true;

						using (var tran = con.BeginTransaction())
						{
							Common.DB.DUpdateInfo.SetUpdateInfoEingespielt(con, tran, ui.UpdateInfoId);
							tran.Commit();
						}

						return new JobResult() { BeSilent = false, ActionResult = true, MarkAsCompleted = true, Status = "Datendienst erfolgreich importiert" };
					}
					else
					{
						return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Datendienst fehlerhaft {" + iExitCode + "}" };
					}
				}
			}
			catch (Exception ex)
			{
				// The returned status carries only the exception type; the details go to the event
				// log.
				QUAVABEXEventlog.LogWarning(6001, ex, "Es ist ein Fehler beim Import des Datendienstes aufgetreten.");
				return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = false, Status = "Fehler beim Importieren des Datendienstes: {" + ex.GetType() + "}" };
			}
		}

		public override void Dispose()
		{
		}
	}
}
