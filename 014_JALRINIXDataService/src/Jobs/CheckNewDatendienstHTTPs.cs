/*
 * Runs on the server only and fetches the remote data-service file when it has changed. A HEAD
 * request reads Content-Length and Last-Modified, which are compared with the last stored update
 * and the last download record, both of type 'D'. If the file is new, it is downloaded and stored
 * by VerarbeiteXlsx. The download record is marked "Downloaded" before storing and "Processed"
 * afterwards.
 */
using JALRINIX.Common;
using JALRINIX.Common.DB;
using JALRINIX.Common.DB.FileStore;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Modules;
using JALRINIX.DataService.Modules.Legacy;

using System;
using System.Data.SqlClient;
using System.Net;

namespace JALRINIX.DataService.Jobs
{
	public class CheckNewDatendienstHTTPs : PeriodicJobBase
	{
		protected override SyncStatePoco.SyncTypeEnum? SyncType
		{
			get
			{
				return SyncStatePoco.SyncTypeEnum.PeriodicCheckDatendienst;
			}
		}

		public CheckNewDatendienstHTTPs()
		{
		}

		protected override JobResult DoExecute(PeriodicJobArgs args)
		{
			try
			{
				// Clients end as completed without contacting the server.
				if (!Fixwerte.IsServerMode())
				{
					return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Client darf keine Updates herunterladen" };
				}
				// HEAD fetches only the headers, with a 20-second timeout, so no body is
				// transferred just to test for changes.
				HttpWebRequest huReq = (HttpWebRequest)WebRequest.Create(Fixwerte.GetDownloadURLFavoriten());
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
				// Both headers must be present and parse, since TryParse fails on null. Otherwise
				// the run ends not completed and is retried.
				if (DateTime.TryParse(strLastModified, out DateTime lastChanged) && long.TryParse(strLength, out long lLength))
				{
					using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString()))
					{
						cn.Open();

						// With StoreUpdateInTempFolder set, every duplicate check is skipped and
						// the file is always downloaded.
						if (!args.StoreUpdateInTempFolder)
						{
							//wenn die Datei älter als die vorhandene ist ->nix
							//Wenn die dateilänge des Downloads == Dateilänge der Datenbankdatei ist -> nicht downloaden
							var dui = DUpdateInfo.GetLastUpdateInfoFromStore('D', cn);
							var dd = DB.GetLastDownloadInfo('D');
							// A stored update of the same size with no download record counts as
							// already present.
							if (dui != null && dd == null && dui.FileSize == lLength)
							{
								return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Keine neuere Datendienst-Datei verfügbar {DU1, " + strLength + ", " + strLastModified + "}" };
							}
							if (dd != null && dd.LastModifiedDate == lastChanged && dd.FileSize == lLength)
							{
								// Same date and size as the last download: only a forced run whose
								// record still reads "Downloaded" goes on. With Force true and
								// "Processed", it still returns here.
								if (args.Force == false || (dd != null && dd.ResultText != "Downloaded"))
								{
									return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Keine neuere Datendienst-Datei verfügbar {DI, " + strLength + ", " + strLastModified + "}" };
								}
							}
							// A stored update matching both size and date also counts as present.
							if (dui != null && dui.FileSize == lLength && dui.LastModifiedDate == lastChanged)
							{
								return new JobResult { ActionResult = false, MarkAsCompleted = true, BeSilent = false, Status = "Keine neuere Datendienst-Datei verfügbar {DU2, " + strLength + ", " + strLastModified + "}" };
							}
						}


						byte[]? newFile = null;
						using (WebClient webClient = new WebClient())
						{
							newFile = webClient.DownloadData(Fixwerte.GetDownloadURLFavoriten());
						}

						// Written before processing, so an interrupted run leaves "Downloaded",
						// which a forced run then processes again.
						DB.SetLastDownloadInfo(new DB.DDownloadInfo { CheckedTime = System.DateTime.Now, FileSize = lLength, FileName = Fixwerte.DATENDIENST_HDT, LastModifiedDate = lastChanged, ResultText = "Downloaded", Typ = 'D' });
						var retValProcess = VerarbeiteXlsx(lastChanged, lLength, newFile, Fixwerte.DATENDIENST_HDT);
						DB.SetLastDownloadInfo(new DB.DDownloadInfo { CheckedTime = System.DateTime.Now, FileSize = lLength, FileName = Fixwerte.DATENDIENST_HDT, LastModifiedDate = lastChanged, ResultText = "Processed", Typ = 'D' });
						return new JobResult { ActionResult = retValProcess.Item1, MarkAsCompleted = retValProcess.Item2, BeSilent = false, Status = retValProcess.Item3 };
					}
				}
				// Reached only when the headers did not parse.
				return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Datum konnte nicht geparsed werden" };
			}
			catch (Exception ex)
			{
				QUAVABEXEventlog.LogWarning(6001, ex, "Es ist ein Fehler beim Download des Datendienstes aufgetreten.");
				return new JobResult { ActionResult = false, MarkAsCompleted = false, BeSilent = false, Status = "Fehler beim Herunterladen des Datendienstes: {" + ex.GetType().ToString() + "}" };
			}
		}

		/// <summary>
		/// Stores the file in the file store and the update row in the main database, each within
		/// its own transaction. The file id is 'D' plus the hyphenated GUID, 37 characters in all.
		/// The name is 'D' plus the yyyyMMddHHmmss timestamp, passed through DALH.TopChars with 50.
		/// </summary>
		public (bool, bool, string) VerarbeiteXlsx(DateTime dtLastChanged, long lContentLength, byte[] baNewFile, string strFileName)
		{
			using (SqlConnection cntfs = new SqlConnection(Fixwerte.GetConnString(DB.CONNSTR.FILESTORE, true)))
			{
				cntfs.Open();
				using (SqlTransaction fstran = cntfs.BeginTransaction())
				{
					var guid = System.Guid.NewGuid();
					var fileguid = 'D' + guid.ToString("D");
					FileStoreDAL.AddFile(DALH.TopChars('D' + dtLastChanged.ToString("yyyyMMddHHmmss"), 50), "", fileguid, baNewFile, cntfs, fstran);
					using (SqlConnection dbcn = new SqlConnection(Fixwerte.GetConnString()))
					{
						dbcn.Open();
						using (SqlTransaction dbtran = dbcn.BeginTransaction())
						{
							// Both transactions commit only when the insert reports success.
							// Otherwise they are disposed uncommitted and the failure tuple is
							// returned.
							if (DUpdateInfo.InsLastUpdate(fileguid, strFileName, lContentLength, dtLastChanged, 'D', dtLastChanged.ToString("yyyyMMddHHmmss"), dbcn, dbtran))
							{
								dbtran.Commit();
								fstran.Commit();
								return (true, true, "HD_Datendienst_Excel erfolgreich in den Datenspeicher eingespielt");
							}
						}
					}
				}
			}
			return (false, false, "Fehler beim Speichern des HD_Datendienst_Excels in den Datenspeicher.");
		}

		public override void Dispose()
		{
		}
	}
}
