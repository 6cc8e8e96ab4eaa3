using JALRINIX.Common.DB;
using JALRINIX.Common.DB.FileStore;
using JALRINIX.Common.Module.Logging;
using static JALRINIX.Common.Module.Logging.LoggerHelper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace JALRINIX.Common
{
    public static class JobHelper
    {
        public const int MAX_ERRORCOUNT = 3;
        public const string DT_FORMATSTRING = "yyyyMMddHHmmss";

        public const string SEPERATOR = "_at_";

        public static bool UpdateAvailable(ILogger log, SqlConnection cn, out DUpdateInfo di)
        {

            // Hole letzte Eingetragene Version aus der DB
            di = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn);
            if (di == null)
            {
                log.LogDebug("UpdateAvailable: Keine verfügbare Version in lokaler DB");
                return false;
            }

            Version vFile = GetVersionFromFile(log);
            Version vDB = new Version(di.FileInfoVersion);

            log.LogDebug(String.Format("UpdateAvailable: Programmversion({0}); UpdateDB-Version({1})", vFile, vDB));

            if (vFile < vDB) { return true; }
            return false;
        }
        public static bool SetCurrentVersionAsEingespielt(ILogger log)
        {
            // Hole letzte Eingetragene Version aus der DB
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
            {
                cn.Open();

                DUpdateInfo di = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn);
                if (di == null)
                {
                    log.LogError("Keine verfügbare Version in lokaler DB");
                    return false;
                }

                Version vFile = GetVersionFromFile(log);
                Version vDB = new Version(di.FileInfoVersion);
                log.LogDebug(String.Format("SetCurrentVersionAsEingespielt: Programmversion({0}); UpdateDB-Version({1})", vFile, vDB));

                // Wenn die Programmversion der letzten Version in der DB entspricht, setze den letzten Eintrag auf Eingespielt = true
                if (vFile == vDB)
                {
                    log.LogInformation(String.Format("Die Version '{0}' wurde auf 'Eingespielt' gesetzt.", vDB));
                    using (SqlTransaction tr_upd = cn.BeginTransaction())
                    {
                        DUpdateInfo.SetUpdateInfoEingespielt(cn, tr_upd, di.UpdateInfoId);                  
                        tr_upd.Commit();
                    }
                }                               
                else
                {
                    log.LogError("Die neueste Version in der UpdateDB stimmt nicht mit der Programmversion überein. Daher wird das IsEingespielt-Flag nicht verändert.");
                }
            }

            return false;
        }

        private static Version GetVersionFromFile(ILogger log)
        {
            string strInstallPath = Fixwerte.GetInstallationFolder();
            if (strInstallPath != null)
            {
                log.LogDebug("UpdateAvailable: strInstallPath != null");
                string strMainExePath = Path.Combine(strInstallPath, Consts.MAIN_EXE);
                if (File.Exists(strMainExePath))
                {
                    // Frage die Versionsdaten der Programm-Datei ab.
                    log.LogDebug("UpdateAvailable: FileExists");
                    log.LogDebug("UpdateAvailable: strMainExePath: " + strMainExePath);
                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(strMainExePath);
                    return new Version(myFileVersionInfo.FileVersion);
                }
                else
                {
                    log.LogError("Es ist keine entsprechende Version verfügbar.");
                    return null;  
                }
            }
            else
            {
                log.LogError("Es ist keine entsprechende Version verfügbar.");
            }
            return null;
        }


        public static bool CheckRunningProcs()
        {
            Process[] pExes = Process.GetProcessesByName(Fixwerte.MAIN);
            if (pExes.Length != 0)
            {
                DisposeProcArray(pExes);
                return true;
            }
            return false;
        }

        public static bool KillRunningProcs(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            Process[] pExes = Process.GetProcessesByName(Fixwerte.MAIN);
            if (pExes.Length != 0)
            {
                KillAndDisposeProcArray(logger, pExes);
            }
            return false;
        }

        public static void DisposeProcArray(Process[] pExes)
        {
            for (int i = 0; i < pExes.Length; i++)
            {
                pExes[i].Dispose();
            }
        }

        public static void KillAndDisposeProcArray(ILogger logger, Process[] pExes)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            foreach (Process proc in pExes)
            {
                logger.LogWarning("Killing process with id {0}.", proc.Id);
                proc.Kill();
                proc.Dispose();
            }
        }

        public static bool CheckRunningProcsSetup()
        {
            Process[] pExes_setup = Process.GetProcessesByName(Fixwerte.SETUP);
            if (pExes_setup.Length != 0)
            {
                DisposeProcArray(pExes_setup);
                return true;
            }
            return false;
        }
        // löscht alte Updates aus dem FileStore

        /// <summary>
        /// Löscht die ältesten Dateien aus dem FileStore soweit möglich (max. 5 auf einmal).
        /// </summary>
        public static void DeleteOldFiles()
        {
            using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
            {
                cn.Open();
                string filestoreConnString = Fixwerte.GetConnString(3, true);

                // Holt die ältesten (max. 5) zu löschenden DUpdateInfo-Instanzen.
                using (SqlTransaction tr_upd = cn.BeginTransaction())
                {
                    HashSet<DUpdateInfo> to_delete = DUpdateInfo.GetOldFilesToDelete(5, cn,tr_upd);

                    using (SqlConnection filestoreCn = new SqlConnection(filestoreConnString))
                    {
                        filestoreCn.Open();

                        // Holt die FileIds, die aktuell noch in der FileStore-DB stehen.
                        var fileIdsFoundInCompserveFilesApplication = FileStoreDAL.GetFileIdsInUPB(filestoreCn);
                        fileIdsFoundInCompserveFilesApplication.IntersectWith(to_delete.Select(x => x.FileId));

                        foreach (var fileId in fileIdsFoundInCompserveFilesApplication)
                        {
                            using (SqlTransaction tr_fs = filestoreCn.BeginTransaction())
                            {
                                FileStoreDAL.DeleteFile(fileId, filestoreCn, tr_fs);
                                tr_fs.Commit();
                            }
                        }
                    }
                }

                FileStoreDAL.ShrinkUpdDatabase(filestoreConnString);
            }
        }

        public static (bool Success, bool CheckedOk, string Message) VerarbeiteProgZip(DateTime dtLastChanged, long lContentLength, byte[] baNewFile, string strFileName, bool storeUpdateInTempFolder = false, Microsoft.Extensions.Logging.ILogger logger = null)
        {
            ZipInManager zip = new ZipInManager(baNewFile, "Info.txt");
            var infoFiles = zip.GetFilesFromFolder("");
            ZipFileInfo infoFile = infoFiles.FirstOrDefault(n => n.FileName == "Info.txt");
            if (infoFile == null)
            {
                return (false, true, "ZIP - File enthielt keine Info - Datei");
            }

            // Version und BuildType lesen
            string strVersion = "";
            string strBuildType = "";
            using (MemoryStream memstr = new MemoryStream(infoFile.Content))
            {
                using (StreamReader oReader = new StreamReader(memstr))
                {
                    var strInfoTokens = oReader.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    if (strInfoTokens.Length >= 2)
                    {
                        strVersion = strInfoTokens[0];
                        strBuildType = strInfoTokens[1];
                    }
                    else
                    {
                        // Inhalt der Info-Datei nicht wie gewünscht
                        return (false, true, "Unbekannter Info-Dateiaufbau");
                    }
                }
            }

            if (strBuildType != "SANODAT")
            {
                return (false, false, "Falscher Buildtyp");
            }

            if (!storeUpdateInTempFolder)
            {
                using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                {
                    cn.Open();
                    DUpdateInfo last = DUpdateInfo.GetLastUpdateInfoFromStore('X', cn);
                    if (last != null)
                    {
                        Version vFile = new Version(strVersion);
                        Version vDB = new Version(last.FileInfoVersion);

                        if (vFile < vDB)
                        {
                            return (true, true, "Update-ZIP übersprungen, da älter als die Version der DB {" + strVersion + ", " + strBuildType + ", DB: " + vDB + "}");
                        }
                    }
                }

                using (SqlConnection cnUpdFS = new SqlConnection(Fixwerte.GetConnString(3, true)))
                {
                    cnUpdFS.Open();

                    using (SqlTransaction trUpdFS = cnUpdFS.BeginTransaction())
                    {
                        // Datei ablegen
                        var guid = Guid.NewGuid();
                        string strFileId = "HD_zip_" + guid.ToString("D");
                        FileStoreDAL.AddFile("HD_zip_" + strVersion, "", strFileId, baNewFile, cnUpdFS, trUpdFS);

                        using (SqlConnection cn = new SqlConnection(Fixwerte.GetConnString(1)))
                        {
                            cn.Open();

                            // UpdateInfo ablegen
                            using (SqlTransaction trUpd = cn.BeginTransaction())
                            {
                                if (DUpdateInfo.InsLastUpdate(strFileId, strFileName, lContentLength, dtLastChanged, 'X', strVersion, cn, trUpd))
                                {
                                    trUpd.Commit();
                                    trUpdFS.Commit();
                                    return (true, true, "Update-ZIP erfolgreich in den Datenspeicher eingespielt {" + strVersion + ", " + strBuildType + "}");
                                }
                                else
                                {
                                    return (false, false, "Fehler beim Speichern des Update-ZIPs in den Datenspeicher.");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Update wird von einem Client empfangen und muss eingespielt werden
                var zipUpdateManager = new ZipInManager(baNewFile, null);
                var files = zipUpdateManager.GetFilesFromFolder("");

                var setupFileCab = files.FirstOrDefault(n => n.FileName == Fixwerte.SETUP_CAB);
                var setupFileMsi = files.FirstOrDefault(n => n.FileName == Fixwerte.SETUP_MSI);

                string strLogPath = GetLogPath("Uninstall");

                string updDir = Fixwerte.GetAssemblyPath() + "\\" + Fixwerte.UPDATE_REINSTALL_DIR + "\\";

                if (!Directory.Exists(updDir))
                {
                    Directory.CreateDirectory(updDir);
                }

                File.WriteAllBytes(updDir + Fixwerte.SETUP_CAB, setupFileCab.Content);
                File.WriteAllBytes(updDir + Fixwerte.SETUP_MSI, setupFileMsi.Content);

                var p = PrepareMSIExecProcess(updDir);

                string[] commands =
                {
                    "net stop JALRINIX.Dataservice",
                    "wmic path win32_product where \"name = 'Obleza Digital'\" call Uninstall > \"" + strLogPath + "\"",
                    "\"" + p.StartInfo.FileName + "\" " + p.StartInfo.Arguments


                    + " COMMANDLINEARG_INSTALLFOLDER=\"" + Fixwerte.GetInstallationFolder() +
                    "\" COMMANDLINEARG_DATABASEFOLDER=\"" + Fixwerte.GetDatabaseFolder() +
                    "\" COMMANDLINEARG_SETUPTYPECLIENT=\"" + (Fixwerte.IsClientInstallation() ? "1" : "0") +
                    "\" COMMANDLINEARG_SETUPTYPESERVER=\"" + (Fixwerte.IsServerInstallation() ? "1" : "0") +
                    "\" COMMANDLINEARG_SETUPTYPESINGLE=\"" + (Fixwerte.IsEPInstallation() ? "1" : "0") + "\""};

                File.WriteAllLines(updDir + "reinstall.bat", commands);

                logger.LogDebug("Versuche Uninstall-Install mit Skript:{0}", commands.Select(l => $"{Environment.NewLine}  {l}"));

                Process reinstallProcess = new Process();
                reinstallProcess.StartInfo.FileName = updDir + "reinstall.bat";
                reinstallProcess.StartInfo.CreateNoWindow = true;
                reinstallProcess.StartInfo.UseShellExecute = false;
                reinstallProcess.Start();



                return (true, false, "Dateien für Setup abgelegt und msiexec gestartet.");
            }
        }

        public static void StartMSIExecSetup(string updDir, ILogger logger)
        {
            var p = PrepareMSIExecProcess(updDir);
            logger?.LogDebug("Starte Programmupdate mit Befehl: '{0}' {1}", p.StartInfo.FileName, p.StartInfo.Arguments);

            p.Start();
            Fixwerte.MSIExecPId = p.Id;
        }

        public static Process PrepareMSIExecProcess(string updDir)
        {
            string strLogPath = GetLogPath("InstallMSI");
            Process p = new Process();
            p.StartInfo.FileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), "system32", "msiexec.exe");
            p.StartInfo.Arguments = "/i \"" + updDir + Fixwerte.SETUP_MSI + "\" /qn /norestart /l*vx \"" + strLogPath + "\"";
            return p;
        }

        private static string GetLogPath(string kind)
        {
            string filename = $"HD_{kind}_{DateTime.Now:yyyyMMdd_HHmmss}.log";
            string logPath = Path.Combine(HDLogConfig.BaseOutputDir, HDLogConfig.OutputDir);
            if (!Directory.Exists(logPath))
            {
                logPath = Path.GetTempPath();
            }
            return Path.Combine(logPath, filename);
        }
    }
}
