/*
 * Runs a daily SQL Server backup of each database in the backup history once the configured time
 * of day has passed, or at once when forced, and keeps only the newest configured number of .bak
 * files per database. When the copy route (Sicherungsstrecke) is active, it first finishes pending
 * copies from earlier runs, then copies each new backup to the remote path, through a mapped UNC
 * share or under impersonation, and prunes old remote generations there too. A static per-day
 * error counter stops non-forced runs after repeated failures. _shouldUpdateSyncState, set by
 * DoExecute, decides whether the sync state is written. TestSicherungsstrecke separately checks
 * the route by copying and deleting a test file.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.DAL;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Modules.Legacy;
using JALRINIX.DataService.Modules.Permissions;
using Polly;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
	/// <summary>
	/// Prüft, ob das Datum der letzten Sicherung ungleich des aktuellen Datums ist und führt die Sicherung nach der angegebenen Uhrzeit aus!
	/// Außerdem können die alten Backups gelöscht werden!
	/// </summary>
	public class CheckForBackup : PeriodicJobBase
	{
		/// <summary>
		/// Static, so every instance of this job shares it. It counts runs with a failed backup and
		/// is reset by the first run on a new date (ErrorCounter_Date).
		/// </summary>
		static int ErrorCounter = 0;
		static DateTime ErrorCounter_Date = DateTime.Now.Date;
		/// <summary>
		/// DoExecute sets this on every return path, and ShouldUpdateSyncState combines it with
		/// server mode; true lets the sync state be written for that run.
		/// </summary>
		bool _shouldUpdateSyncState = false;

		/// <summary>
		/// Step codes that TestSicherungsstrecke reports to show where the route test failed. They
		/// are identifiers, not the order of the steps: connect (3) runs before copy (2).
		/// </summary>
		public const int STATE_CREATE_SOURCE = 1;
		public const int STATE_COPY_TARGET = 2;
		public const int STATE_CONNECT_TARGET = 3;
		public const int STATE_DELETE_SOURCE = 4;
		public const int STATE_DELETE_TARGET = 5;

		public CheckForBackup() {}

		protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.LastCheckForBackup;

		/// <summary>
		/// Reads the flag left by the latest DoExecute on this instance, and counts it only in
		/// server mode.
		/// </summary>
		protected override bool ShouldUpdateSyncState(JobResult r)
		{
			return _shouldUpdateSyncState && Fixwerte.IsServerMode();
		}

		protected override JobResult DoExecute(PeriodicJobArgs args)
		{
			bool bBackupErfolgreich = true;
			bool bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen = false;
			var iBackupAnzahl = 0;
			_shouldUpdateSyncState = false;

			bool bProgramDBRunning = false;

			// Day rollover: the first run on a new date clears the shared error counter.
			if (ErrorCounter_Date != DateTime.Now.Date)
			{
				ErrorCounter = 0;
				ErrorCounter_Date = DateTime.Now.Date;
			}

			// After MAX_ERRORCOUNT failed runs on the same day, only forced runs still try; the
			// run is marked completed and leaves the sync state alone.
			if (!args.Force && ErrorCounter >= JobHelper.MAX_ERRORCOUNT)
			{
				_shouldUpdateSyncState = false;
				return new JobResult() { MarkAsCompleted = true, ActionResult = false, BeSilent = false, Status = $"Aufgrund von zu vielen Fehlern beendet" };
			}

			// A non-forced run where IsProgramRunningOnServer is false stops here but still
			// updates the sync state. Forced runs continue, and only they reach the branches below
			// that test bProgramDBRunning for false.
			bProgramDBRunning = DB.IsProgramRunningOnServer();
			if (!args.Force && !bProgramDBRunning)
			{
				_shouldUpdateSyncState = true;
				return new JobResult() { BeSilent = false, ActionResult = false, MarkAsCompleted = true, Status = "Client führt keine Sicherung durch" };
			}

			var settings = DB.GetBackupSettings();
			NetworkDrive nd = null;
			bool bErrorNetworkDrive = false;

			// Catch-up for pending copies. Each entry is finished with result 1 or 0, so it is
			// handled once; if the share could not be mapped, entries are closed with 0 without a
			// copy attempt.
			if (settings != null && settings.SicherungsstreckeAktiv && bProgramDBRunning)
			{
				using (SqlConnection con = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
				{
					con.Open();
					var LateCopyDBs = DB.GetSicherungsstreckeToDo();

					if (LateCopyDBs.Count > 0)
					{
						Logger.LogInformation($"LateCopySicherungsstrecke: Noch zu duplizierende Files gefunden ... {{{LateCopyDBs.Count}}}");
						PrepareNetworkDrive(settings, ref nd, ref bErrorNetworkDrive);

						foreach (var db in LateCopyDBs)
						{
							if (!bErrorNetworkDrive)
							{
								try
								{
									Logger.LogInformation($"LateCopySicherungsstrecke: Kopiere {{\"{db.FromPath}\"}} -> {{\"{db.ToPath}\"}}");
									// The "_at_" separator must match the one in backup file
									// names, because remote pruning parses names with it.
									var bSuccess = DoSicherungsstrecke(Logger, settings, nd, db, "_at_", db.FromPath, db.ToPath);
									Logger.LogInformation($"LateCopySicherungsstrecke: Ergebnis: " + bSuccess);
									DB.FinishSicherungsstreckeHistory(con, db.SicherungsstreckeHistoryNr, DateTime.Now, Result: 1);
								}
								catch (Exception ex)
								{
									Logger.LogInformation($"LateCopySicherungsstrecke: Fehler: " + ex.ToString());
									DB.FinishSicherungsstreckeHistory(con, db.SicherungsstreckeHistoryNr, DateTime.Now, Result: 0);
								}
							}
							else
							{
								DB.FinishSicherungsstreckeHistory(con, db.SicherungsstreckeHistoryNr, DateTime.Now, Result: 0);
							}
						}
					}
				}
			}

			List<DB.DBBackupStatus> dbs = DB.GetBackupHistory();

			// This check comes after the catch-up block, so pending copies are still handled when
			// Time or Path is missing; this result is not marked completed.
			if (settings == null || !settings.Time.HasValue || string.IsNullOrWhiteSpace(settings.Path))
			{
				_shouldUpdateSyncState = true;
				return new JobResult() { MarkAsCompleted = false, ActionResult = false, BeSilent = false, Status = "Ungültige Parameter" };
			}

			foreach (var db in dbs)
			{
				bool bSichern = false;

				// A forced run, or a database never backed up, gets a backup whatever the time.
				if (args.Force || !db.LastBackup.HasValue)
				{
					bSichern = true;
				}
				else
				{
					var now_date_min = DateTime.Today; // today at midnight
					var now_date = DateTime.Now;
					var backup_time_datetime = new DateTime(now_date_min.Year, now_date_min.Month, now_date_min.Day, settings.Time.Value.Hour, settings.Time.Value.Minute, settings.Time.Value.Second);

					// Due when the last backup is from an earlier day, or from today but before
					// the configured time, and the clock has reached that time. Example with Time
					// 22:00: last backup yesterday 22:05 and now 21:00 gives no backup, but at
					// 22:10 it gives one. Last backup today 21:00 and now 22:10 gives another
					// backup; last backup today 22:05 gives none.
					if (db.LastBackup.Value.Date < now_date_min || (db.LastBackup.Value.Date == now_date_min && db.LastBackup.Value < backup_time_datetime))
					{
						if (now_date >= backup_time_datetime)
						{
							bSichern = true;
						}
					}
				}

				if (bSichern)
				{
					// PrepareNetworkDrive leaves nd null when the route is off or the path is not
					// a UNC path. This check can then repeat for each due database, but it does
					// nothing new.
					if (nd == null)
					{
						PrepareNetworkDrive(settings, ref nd, ref bErrorNetworkDrive);
					}

					try
					{
						// A failure here is only logged as event 160, and the backup is still
						// attempted.
						DB.CreateSubFolder(settings.Path);
					}
					catch (Exception ex)
					{
						QUAVABEXEventlog.WriteError(160, "Fehler beim Anlegen des Sicherungsordners {" + settings.Path + "}" + ex.ToString());
					}

					try
					{
						using (SqlConnection con = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
						{
							con.Open();

							// The name is the database name, "_at_" and a 14-digit local
							// timestamp. Local and remote pruning parse names with the same
							// separator and format, so these must change together.
							var strFileName = $"{db.DBName}_at_{DateTime.Now:yyyyMMddHHmmss}.bak";
							var strFullLocalPath = Path.Combine(settings.Path, strFileName);

							// The database name and path are passed as parameters, and the
							// 900-second timeout bounds long backups.
							using (SqlCommand cmd = new SqlCommand("BACKUP DATABASE @dbName TO DISK = @path"))
							{
								cmd.Parameters.AddWithValue("@dbName", db.DBName);
								cmd.Parameters.AddWithValue("@path", strFullLocalPath);
								cmd.CommandTimeout = 900; //15*60
								cmd.Connection = con;
								cmd.ExecuteNonQuery();
							}

							// Alle Backups derselben Datenbank:
							var files = DB.GetBackupFiles(settings.Path);
							// Names that don't parse, or that belong to another database, are
							// dropped before counting; the name comparison ignores case.
							files.ForEach(n => n.Parsed = n.Parse("_at_", "yyyyMMddHHmmss"));
							files = files.Where(n => n.Parsed).Where(n => n.DBName.ToLower() == db.DBName.ToLower()).ToList();

							// Keeps the newest Generations files. Example: 7 files with
							// Generations 5 delete the 2 oldest by parsed timestamp; 5 or fewer
							// delete nothing.
							if (files.Count > settings.Generations)
							{
								foreach (var file in files.OrderBy(n => n.DateTime_DateTime).Take(files.Count - settings.Generations).ToList())
								{
									var strFullLocalFilePath = Path.Combine(settings.Path, file.Name);

									try
									{
										// Without a running program this branch is reached only
										// through Force, and deletion then goes through
										// DB.DeleteFile instead of File.Delete.
										if (bProgramDBRunning)
										{
											Logger.LogInformation($"CleanBackupGenerations2: Lösche alte Backup-Datei: " + strFullLocalFilePath);
											File.Delete(strFullLocalFilePath);
											Logger.LogInformation($"CleanBackupGenerations2: Alte Backup-Datei gelöscht: " + strFullLocalFilePath);
										}
										else
										{
											Logger.LogInformation($"CleanBackupGenerations2: Lösche alte Backup-Datei: " + strFullLocalFilePath);
											DB.DeleteFile(strFullLocalFilePath);
											Logger.LogInformation($"CleanBackupGenerations2: Alte Backup-Datei gelöscht: " + strFullLocalFilePath);
										}
									}
									catch (Exception ex)
									{
										// A failed local delete sets the same flag as a failed
										// copy, so the run reports event 56 and ActionResult false
										// while the backup still counts.
										bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen = true;
										Logger.LogError($"CleanBackupGenerations2: Fehler beim Löschen einer alten Backup-Datei {{{strFullLocalFilePath}}}");
										Logger.LogError(ex, "CleanBackupGenerations2");
									}
								}
							}

							// Kopiere die Datei ins Remote-Dir
							if (settings.SicherungsstreckeAktiv)
							{
								var bSuccess = true;

								try
								{
									// Without a running program no copy is made here; a history
									// row with result 2 is written instead.
									if (!bProgramDBRunning)
									{
										DB.InsSicherungsstreckeHistory(con, db.DBName, strFullLocalPath, Path.Combine(settings.SicherungsstreckePfad, strFileName), DateTime.Now, Result: 2);
									}
									else
									{
										// If mapping the share failed, no copy is tried and the
										// history row records 0.
										if (bErrorNetworkDrive)
											bSuccess = false;
										else
											bSuccess = DoSicherungsstrecke(Logger, settings, nd, db, "_at_", strFullLocalPath, Path.Combine(settings.SicherungsstreckePfad, strFileName));

										DB.InsSicherungsstreckeHistory(con, db.DBName, strFullLocalPath, Path.Combine(settings.SicherungsstreckePfad, strFileName), DateTime.Now, Result: (bSuccess) ? 1 : 0);

										if (!bSuccess)
											bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen = true;
									}
								}
								catch (Exception ex)
								{
									// An exception from the copy or from remote pruning, such as
									// File.Copy finding the target already there, is recorded as
									// result 0 and does not undo the local backup.
									Logger.LogError($"Fehler beim Kopieren/Bereinigen der Sicherungsstrecke:\r\n" + ex.ToString());
									DB.InsSicherungsstreckeHistory(con, db.DBName, strFullLocalPath, Path.Combine(settings.SicherungsstreckePfad, strFileName), DateTime.Now, Result: 0);
									bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen = true;
								}
							}
						}

						// Counts each database whose BACKUP command finished, even when pruning or
						// copying failed afterwards.
						iBackupAnzahl++;
					}
					catch (Exception ex)
					{
						// A failing database is logged as event 155, and the loop goes on with the
						// rest.
						QUAVABEXEventlog.WriteError(155, "Fehler beim Sichern {" + db.DBName + "}: \r\n" + ex.ToString());
						bBackupErfolgreich = false;
					}
				}
			}

			// nd is non-null even when mapping failed, so an unmap is still tried; errors here are
			// only logged.
			if (settings.SicherungsstreckeAktiv && nd != null)
			{
				try
				{
					nd.UnMapDrive();
				}
				catch (Exception ex)
				{
					Logger.LogError($"Fehler beim Schließen der Netzwerkverbindung der Sicherungsstrecke:\r\n" + ex.ToString());
				}
			}

			// GeneralExceptions gib ein Event-Log:

			if (!bBackupErfolgreich)
			{
				// Raised at most once per run, however many databases failed.
				ErrorCounter++;
			}

			if (bBackupErfolgreich && iBackupAnzahl > 0)
			{
				QUAVABEXEventlog.WriteInfo(155, iBackupAnzahl + " Datenbanke(n) erfolgreich um " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " gesichert!");
			}

			// BackupSparte Error:

			if (bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen)
			{
				QUAVABEXEventlog.WriteInfo(56, "Fehler bei der Sicherungsstrecke um " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " aufgetreten!");
			}

			// Status:

			if (bBackupErfolgreich && iBackupAnzahl > 0)
			{
				_shouldUpdateSyncState = true;
				// Completed with backups made; ActionResult turns false only if a delete or copy
				// problem was flagged.
				return new JobResult() { MarkAsCompleted = true, ActionResult = (bBackupErfolgreich && iBackupAnzahl > 0 && !bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen), BeSilent = false, Status = "Sicherung erfolgreich (" + iBackupAnzahl + " DBs)" };
			}
			else if (!bBackupErfolgreich && iBackupAnzahl > 0)
			{
				// Partial success leaves the run uncompleted and the sync state untouched.
				_shouldUpdateSyncState = false;
				return new JobResult() { MarkAsCompleted = false, ActionResult = (bBackupErfolgreich && iBackupAnzahl > 0 && !bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen), BeSilent = false, Status = "Einige, aber nicht alle Sicherungen erfolgreich (" + iBackupAnzahl + " DBs)" };
			}
			else if (!bBackupErfolgreich && iBackupAnzahl <= 0)
			{
				_shouldUpdateSyncState = false;
				return new JobResult() { MarkAsCompleted = false, ActionResult = false, BeSilent = false, Status = "Keine Sicherung erfolgreich!" };
			}
			// Reached only when no database was due, so the copy flag is still false and
			// ActionResult is true.
			_shouldUpdateSyncState = true;
			return new JobResult() { MarkAsCompleted = true, ActionResult = (!bBackupErfolgreich_aber_Sicherungsstrecke_fehlgeschlagen), BeSilent = false, Status = "Keine Sicherung erforderlich!" };
		}

		/// <summary>
		/// Acts only when the route is active and the path starts with a backslash. It creates the
		/// NetworkDrive even when mapping then fails, so the caller still unmaps it.
		/// </summary>
		private void PrepareNetworkDrive(DB.BackupSettings settings, ref NetworkDrive nd, ref bool bErrorNetworkDrive)
		{
			if (settings.SicherungsstreckeAktiv)
			{
				if (settings.SicherungsstreckePfad.StartsWith("\\"))
				{
					nd = new NetworkDrive();
					nd.ShareName = settings.SicherungsstreckePfad;
					nd.PromptForCredentials = false;

					try
					{
						// Drops any earlier connection so MapDrive starts fresh; errors here are
						// ignored.
						nd.UnMapDrive();
					}
					catch
					{
					}

					try
					{
						nd.MapDrive(settings.SicherungsstreckeBenutzer, settings.SicherungsstreckeKennwort);
					}
					catch (Exception ex)
					{
						Logger.LogError($"{nameof(PrepareNetworkDrive)}: Fehler beim Verbinden der Sicherungsstrecke: " + settings.SicherungsstreckePfad + Environment.NewLine + ex.ToString());
						// The callers then skip every copy in this run and record result 0.
						bErrorNetworkDrive = true;
					}
				}
			}
		}

		/// <summary>
		/// With a mapped share (nd set) it copies directly. Otherwise it impersonates the
		/// configured user when one is set, or copies as the current account. The result comes from
		/// CopyAndDeleteOldFiles, and its exceptions reach the caller.
		/// </summary>
		private static bool DoSicherungsstrecke(Microsoft.Extensions.Logging.ILogger _logger, DB.BackupSettings settings, JALRINIX.DataService.DAL.NetworkDrive nd, DB.DBBackupStatus db, string SEPERATOR, string strFullLocalPath, string strFullRemotePath)
		{
			bool bSuccess;
			var strDBName = db.DBName;

			if (nd == null)
			{
				var strRemoteUser = "";
				var strRemoteDomain = ".";

				// A user with a backslash is split into domain and name, keeping only the first
				// two parts; without a backslash the domain stays ".".
				if (settings.SicherungsstreckeBenutzer.Contains('\\'))
				{
					strRemoteDomain = settings.SicherungsstreckeBenutzer.Split('\\')[0];
					strRemoteUser = settings.SicherungsstreckeBenutzer.Split('\\')[1];
				}
				else
				{
					strRemoteUser = settings.SicherungsstreckeBenutzer;
				}

				if (!string.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
				{
					using (new Impersonator(strRemoteUser, strRemoteDomain, settings.SicherungsstreckeKennwort))
					{
						bSuccess = CopyAndDeleteOldFiles(_logger, settings, strDBName, SEPERATOR, strFullLocalPath, strFullRemotePath);
					}
				}
				else
				{
					bSuccess = CopyAndDeleteOldFiles(_logger, settings, strDBName, SEPERATOR, strFullLocalPath, strFullRemotePath);
				}
			}
			else
			{
				bSuccess = CopyAndDeleteOldFiles(_logger, settings, strDBName, SEPERATOR, strFullLocalPath, strFullRemotePath);
			}

			return bSuccess;
		}

		/// <summary>
		/// Copies without overwrite, so an existing remote file of the same name throws. It then
		/// lists remote files matching the separator and .bak, keeps parsable names of this
		/// database and deletes the oldest beyond Generations. The first failed delete returns
		/// false and leaves the rest in place.
		/// </summary>
		private static bool CopyAndDeleteOldFiles(Microsoft.Extensions.Logging.ILogger _logger, DB.BackupSettings settings, string strDBName, string SEPERATOR, string strFullLocalPath, string strFullRemotePath)
		{
			_logger.LogInformation($"CleanBackupGenerationsRemote: Kopiere Backup-Datei nach: " + strFullRemotePath);
			File.Copy(strFullLocalPath, strFullRemotePath, false);

			var remoteFiles = new DirectoryInfo(settings.SicherungsstreckePfad).GetFiles("*" + SEPERATOR + "*.bak").Select(n => new DB.DSQLBackupFile() { Name = n.Name }).ToList();
			remoteFiles.ForEach(n => n.Parsed = n.Parse(SEPERATOR, "yyyyMMddHHmmss"));
			remoteFiles = remoteFiles.Where(n => n.Parsed).Where(n => n.DBName.ToLower() == strDBName.ToLower()).ToList();

			if (remoteFiles.Count > settings.Generations)
			{
				foreach (var file in remoteFiles.OrderBy(n => n.DateTime_DateTime).Take(remoteFiles.Count - settings.Generations).ToList())
				{
					var strFullRemoteFilePath = Path.Combine(settings.SicherungsstreckePfad, file.Name);

					try
					{
						_logger.LogInformation($"CleanBackupGenerationsRemote: Lösche alte Backup-Datei: " + strFullRemoteFilePath);
						File.Delete(strFullRemoteFilePath);
						_logger.LogInformation($"CleanBackupGenerationsRemote: Alte Backup-Datei gelöscht: " + strFullRemoteFilePath);
					}
					catch (Exception ex)
					{
						_logger.LogError($"Fehler beim Löschen einer alten Remote-Backup-Datei {{{strFullRemoteFilePath}}}" + ex.ToString());
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns (false, 0) without settings and (true, 0) when the route is off or the test
		/// passed. On failure it returns false with the step code that was current when the
		/// exception occurred.
		/// </summary>
		public static Tuple<bool, int> TestSicherungsstrecke(Microsoft.Extensions.Logging.ILogger logger)
		{
			var curSTATE = 0;

			try
			{
				var settings = JALRINIX.DataService.DAL.DBM.DB.GetBackupSettings();
				if (settings == null)
				{
					return new Tuple<bool, int>(false, 0);
				}

				if (settings.SicherungsstreckeAktiv)
				{
					var TMP_backupname = "HD_Upd_at_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".baktest";

					if (settings.SicherungsstreckePfad.StartsWith("\\"))
					{
						NetworkDrive nd = null;

						// A NetworkDrive is created and mapped only when a user is configured;
						// without one, the copy uses the current account's access to the share.
						if (!string.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
						{
							nd = new NetworkDrive();
							nd.ShareName = settings.SicherungsstreckePfad;
							nd.PromptForCredentials = false;
							nd.Force = true;

							try { nd.UnMapDrive(); } catch { }
						}

						curSTATE = STATE_CREATE_SOURCE;
						// Creates an empty test file in the local backup folder.
						File.Create(Path.Combine(settings.Path, TMP_backupname)).Close();

						curSTATE = STATE_CONNECT_TARGET;
						if (nd != null)
							nd.MapDrive(settings.SicherungsstreckeBenutzer, settings.SicherungsstreckeKennwort);

						curSTATE = STATE_COPY_TARGET;
						File.Copy(Path.Combine(settings.Path, TMP_backupname), Path.Combine(settings.SicherungsstreckePfad, TMP_backupname), true);

						curSTATE = STATE_DELETE_TARGET;
						File.Delete(Path.Combine(settings.SicherungsstreckePfad, TMP_backupname));

						curSTATE = STATE_DELETE_SOURCE;
						File.Delete(Path.Combine(settings.Path, TMP_backupname));

						if (nd != null)
						{
							nd.UnMapDrive();
						}
					}
					else
					{
						var strRemoteUser = "";
						var strRemoteDomain = ".";

						if (settings.SicherungsstreckeBenutzer.Contains('\\'))
						{
							strRemoteDomain = settings.SicherungsstreckeBenutzer.Split('\\')[0];
							strRemoteUser = settings.SicherungsstreckeBenutzer.Split('\\')[1];
						}
						else
						{
							strRemoteUser = settings.SicherungsstreckeBenutzer;
						}

						curSTATE = STATE_CREATE_SOURCE;
						File.Create(Path.Combine(settings.Path, TMP_backupname)).Close();

						curSTATE = STATE_CONNECT_TARGET;
						if (!string.IsNullOrWhiteSpace(settings.SicherungsstreckeBenutzer))
						{
							using (new Impersonator(strRemoteUser, strRemoteDomain, settings.SicherungsstreckeKennwort))
							{
								curSTATE = STATE_COPY_TARGET;
								File.Copy(Path.Combine(settings.Path, TMP_backupname), Path.Combine(settings.SicherungsstreckePfad, TMP_backupname), true);

								curSTATE = STATE_DELETE_TARGET;
								File.Delete(Path.Combine(settings.SicherungsstreckePfad, TMP_backupname));
							}
						}
						else
						{
							curSTATE = STATE_COPY_TARGET;
							File.Copy(Path.Combine(settings.Path, TMP_backupname), Path.Combine(settings.SicherungsstreckePfad, TMP_backupname), true);

							curSTATE = STATE_DELETE_TARGET;
							File.Delete(Path.Combine(settings.SicherungsstreckePfad, TMP_backupname));
						}

						curSTATE = STATE_DELETE_SOURCE;// auch hier, falls delete target wieder exception bekommt
						File.Delete(Path.Combine(settings.Path, TMP_backupname));
					}

					curSTATE = STATE_DELETE_SOURCE;
					try { File.Delete(Path.Combine(settings.SicherungsstreckePfad, TMP_backupname)); } catch { }
					return new Tuple<bool, int>(true, 0);
				}

				return new Tuple<bool, int>(true, 0);
			}
			catch (Exception ex)
			{
				// The log includes the output of running net use, to show the current connections.
				logger.LogError("Fehler {" + curSTATE + "} beim Prüfen der Sicherungsstrecke!\r\n" + Helper.StartProcessReturnStdOut("net", "use", 30000) + "\r\n" + ex.ToString());
				return new Tuple<bool, int>(false, curSTATE);
			}
		}

		/// <summary>
		/// Nothing to release here, because DoExecute already unmaps the share.
		/// </summary>
		public override void Dispose()
		{
		}
	}
}
