/*
 * Downloads a new program update zip from the update server, on the SQL Server host only. It uses
 * the same HEAD-based change check as the data-service job, but against records of type 'X'. After
 * downloading it verifies the zip signature, removes old update files and passes the bytes to
 * JobHelper.VerarbeiteProgZip. With StoreUpdateInTempFolder set, the duplicate checks are skipped
 * and no download records are written. The channel read from the registry selects the download
 * path.
 */
using JALRINIX.Common;
using JALRINIX.Common.DB;
using JALRINIX.Common.DB.FileStore;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Modules;
using JALRINIX.DataService.Modules.Legacy;

using Microsoft.Extensions.Logging;

using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;

namespace JALRINIX.DataService.Jobs
{
	public class CheckNewVersionHTTPs : PeriodicJobBase
	{
		protected override SyncStatePoco.SyncTypeEnum? SyncType
		{
			get
			{
				return SyncStatePoco.SyncTypeEnum.PeriodicCheckVersion;
			}
		}

		public CheckNewVersionHTTPs()
		{
		}

		protected override JobResult DoExecute(PeriodicJobArgs args)
		{
			try
			{
				if (Fixwerte.DisableGetUpdate)
				{
					// Ends as completed, so the disabled state is not retried.
					return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Update deaktiviert" };
				}

				//es darf kein Update geladen werden, am den unter Updates zu versuchen
				if (string.Compare(DB.GetSQLHostName(), Environment.MachineName, true) != 0)
				{
					// The comparison ignores case; any machine whose name differs from the SQL
					// host name stops here as completed.
					return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Client darf keine Updates herunterladen" };
				}

				//stat laufende setup nicht update saugen
				if (JobHelper.CheckRunningProcsSetup())
				{
					// Not completed, so the check runs again once the setup has finished.
					return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Setup läuft noch" };
				}

				HttpWebRequest huReq = (HttpWebRequest)WebRequest.Create(GetDownloadURL());
				huReq.Timeout = 20000;
				huReq.Method = "HEAD";
				string? strLastModified = null;
				string? strLength = null;
				using (WebResponse webResponse = huReq.GetResponse())
				{
					strLength = webResponse.Headers.Get("Content-Length");
					strLastModified = webResponse.Headers.Get("Last-Modified");
					webResponse.Close();
				}
				// Both headers must parse; otherwise the run ends not completed at the end of the
				// try block.
				if (DateTime.TryParse(strLastModified, out DateTime lastChanged) && long.TryParse(strLength, out long lLength))
				{
					using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString()))
					{
						cn.Open();

						if (!args.StoreUpdateInTempFolder)
						{
							//wenn die Datei älter als die vorhandene ist ->nix
							//Wenn die dateilänge des Downloads == Dateilänge der Datenbankdatei ist -> nicht downloaden
							var dui = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn);
							var dd = DB.GetLastDownloadInfo('X');
							// DU1: a stored update of equal size with no download record is
							// treated as current.
							if (dui != null && dd == null && dui.FileSize == lLength)
							{
								return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Keine neuere Version verfügbar {DU1, " + strLength + ", " + strLastModified + "}" };
							}
							if (dd != null && dd.LastModifiedDate == lastChanged && dd.FileSize == lLength)
							{
								// Same date and size as the last download: only a forced run whose
								// record still reads "Downloaded" continues. A record reading
								// "Processed" always stops here.
								if (args.Force == false || (dd != null && dd.ResultText != "Downloaded"))
								{
									return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Keine neuere Version verfügbar {DI, " + strLength + ", " + strLastModified + "}" };
								}
							}
							// DU2: the stored update matches both size and date.
							if (dui != null && dui.FileSize == lLength && dui.LastModifiedDate == lastChanged)
							{
								return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Keine neuere Version verfügbar {DU2, " + strLength + ", " + strLastModified + "}" };
							}
						}


						byte[]? newFile = null;
						using (WebClient webClient = new WebClient())
						{
							newFile = webClient.DownloadData(GetDownloadURL());
						}
						// Temp-folder runs leave no download record, so they do not affect later
						// duplicate checks.
						if (!args.StoreUpdateInTempFolder)
						{
							DB.SetLastDownloadInfo(new DB.DDownloadInfo { CheckedTime = System.DateTime.Now, FileSize = lLength, FileName = "HDUpdate.zip", LastModifiedDate = lastChanged, ResultText = "Downloaded", Typ = 'X' });
						}
						// The stream is read-only over the downloaded bytes. Anything other than
						// the exact string "OK" stops the run, and that string is shown in the
						// status. A "Downloaded" record may already exist, so a forced rerun with
						// the same headers downloads again.
						using (MemoryStream ms = new MemoryStream(newFile, false))
						{
							try
							{
								var sRes = ImportUpdate.CheckZipFileSignature(ms);
								if (sRes != "OK")
								{
									return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Fehler bei der Hashprüfung der Datei {" + sRes + "}" };
								}
							}
							catch (System.Exception ex2)
							{
								// A thrown check is logged in full and reported as error #2, not
								// completed.
								Logger.LogError("Fehler bei der Signaturprüfung der heruntergeladenen Datei!\r\n" + ex2.ToString());
								return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Fehler #2 bei der Hashprüfung der Datei" };
							}
						}
						if (!args.StoreUpdateInTempFolder)
						{
							try
							{
								//noch nicht benötigte hd_upd Files löschen
								//Aufruf nach Download, da dann zurückverfolgt werden kann, welches File sicher auf den Datenbankserver übertragen wird (ist die Löschung fehlgeschlagen, wird keine Doppelspeicherung gemacht)
								//der Aufruf im Local-Update reicht zum Löschen alter Dateien gänzlich nicht aus, die muss spätestens am Übertragungsserver einmal nach dem Laden gemacht werden
								JobHelper.DeleteOldFiles();
							}
							catch (System.Exception ex3)
							{
								// A failed cleanup is only logged; processing of the new zip goes
								// on.
								Logger.LogError(ex3, "Fehler beim Löschen der nicht benötigten HD_Upd-Files!");
							}
						}
						// The temp-folder flag is passed on so JobHelper can choose where the zip
						// ends up.
						var retValProcess = JobHelper.VerarbeiteProgZip(lastChanged, lLength, newFile, "HDUpdate.zip", args.StoreUpdateInTempFolder, Logger);
						if (!args.StoreUpdateInTempFolder)
						{
							// Marks the record "Processed", so a forced run with unchanged headers
							// stops at the DI check.
							DB.SetLastDownloadInfo(new DB.DDownloadInfo { CheckedTime = System.DateTime.Now, FileSize = lLength, FileName = "HDUpdate.zip", LastModifiedDate = lastChanged, ResultText = "Processed", Typ = 'X' });
						}
						return new JobResult { ActionResult = retValProcess.Item1, MarkAsCompleted = retValProcess.Item2, BeSilent = false, Status = retValProcess.Item3 };
					}
				}
				return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Datum konnte nicht geparsed werden" };
			}
			catch (Exception ex)
			{
				// Any exception, including an unknown release channel from GetDownloadURL, ends
				// not completed so the next period retries.
				QUAVABEXEventlog.LogWarning(6000, ex, "Fehler beim Herunterladen einer neuen Programmversion aus dem Internet.");
				return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Exception (" + ex.GetType().ToString() + ") beim Herunterladen" };
			}
		}

		/// <summary>
		/// Builds the update server base plus "/hd/" and picks the zip path by channel. A null
		/// channel and "Prod" share the root file, and "Beta" and "Praes" share the beta path. The
		/// string switch is case-sensitive, so a value such as "prod" reaches the throw.
		/// </summary>
		private string GetDownloadURL()
		{
			var strStart = Fixwerte.GetUpdateServer("https://updates.example") + "/hd/";
			var strChannel = Fixwerte.GetReleaseChannelFromRegistry();
			if (strChannel == null)
			{
				return strStart + "HDUpdate.zip";
			}
			switch (strChannel)
			{
				case "Prod": return strStart + "HDUpdate.zip";
				case "Beta": return strStart + "beta/HDUpdate.zip";
				case "Praes": return strStart + "beta/HDUpdate.zip";
				case "Test": return strStart + "test/HDUpdate.zip";
				case "Dev": return strStart + "dev/HDUpdate.zip";
			}
			throw new Exception("Release-Channel " + strChannel + " kann nicht verarbeitet werden!");
		}

		public override void Dispose()
		{
		}
	}
}
