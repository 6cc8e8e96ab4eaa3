/*
 * Imports a program-update zip from disk: the file is read once, its signed hashes are checked,
 * and only then are the bytes handed to JobHelper.VerarbeiteProgZip. Afterwards old update files
 * are deleted, and in server mode the current version is marked as applied. ImportFile reports its
 * outcome as a German status text instead of throwing. CheckZipFileSignature returns "OK" or a
 * text naming the first check that failed.
 */
using System;
using System.Linq;
using System.IO;
using JALRINIX.Common;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.DB.FileStore
{ 
    public static class ImportUpdate
    {
        /// <summary>
        /// Key handed to Helper.SetKey before the MSI and CAB hashes are verified.
        /// </summary>
        const string sPublic = "<RSAKeyValue><Modulus>tIORIDbi8F0hdt5KNu2+YedLN7MyFWsMuLkwdpBTe5UUsXL0XPSIilaAbvMK5wsLP1XGO3HJMFkwEXRdpEB5cmezkTpYPiwBpp4jdvorf+ZRJfWYyg8hmqMluEaVSSvn4AGOJfwNrtPuwmGWgHiX7f+TNEowy5zy6T9LTHl7A8IkMuzFWpC5mWelFvnYqvM25dLzBbcWvtysNRoXeY9sXsXZO5pY96cEt7Jz/zudspVhknXK5NZMezQoPa7QfdXU+fSm6Ms91KfnNgcuANLXlJQa7e81rKV7CSFBHGcJM4HxwnulExvyNzxLUsZ5GrzydbRlwwiny4Gj0cWPBPvSIw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static string ImportFile(Microsoft.Extensions.Logging.ILogger logger, string filePath)
        {
            var strRes = "";

            try
            {
                logger.LogInformation("ImportFile beginne import von '{filePath}'", filePath);

                // Removes leading and trailing double quotes so that a quoted path still opens.
                filePath = filePath.Trim('"');

                byte[] data = File.ReadAllBytes(filePath);

                // Read-only stream over the same array later passed to VerarbeiteProgZip, so the
                // file is read from disk only once.
                using (MemoryStream ms = new MemoryStream(data, false))
                {
                    strRes = CheckZipFileSignature(ms);
                    if (strRes != "OK")
                    {
                        return strRes;
                    }
                }

                FileInfo fi = new FileInfo(filePath);

                // Item1 is the success flag tested below; Item2 and Item3 are only logged.
                var sRes = JobHelper.VerarbeiteProgZip(fi.CreationTime, fi.Length, data, Path.GetFileName(filePath), logger: logger);

                logger.LogDebug("ImportFile VerarbeiteProgZip Resultat: sRes.MarkAsCompleted = {MarkAsCompleted} sRes.ActionResult = {ActionResult} sRes.Status = {Status}", sRes.Item2, sRes.Item1, sRes.Item3);

                // Cleanup errors are logged and do not change the import result.
                try
                {
                    JobHelper.DeleteOldFiles();
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Fehler beim Löschen der nicht benötigten HD_Upd-Files!");
                }

                if (sRes.Item1)
                {
                    logger.LogInformation("Erfolgreich importiert '{filePath}'", filePath);
                    if (Fixwerte.IsServerMode())
                    {
                        JobHelper.SetCurrentVersionAsEingespielt(logger);
                    }
                    strRes = "Alles OK!";
                }
                else
                {
                    logger.LogError("Fehler beim importieren von '{filePath}'", filePath);
                    strRes = "Fehler beim Einspielen!";
                }

            }
            catch (Exception e)
            {
                // Any exception, such as a missing file or an archive that cannot be opened, is
                // logged and ends in this generic text.
                logger.LogError(e, "Fehler beim importieren von '{filePath}'", filePath);
                strRes = "Unbekannter Fehler ...";
            }

            return strRes;
        }

        public static string CheckZipFileSignature(Stream stream)
        {

            // With no extension filter, every entry is unpacked into memory.
            ZipInManager mgr = new ZipInManager(stream, null);
            var fi = mgr.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == "Hashes.txt");
            if (fi == null)
            {
                return "Kein Hashfile gefunden!";
            }
            string[] lines;
            using (var tr = new StreamReader(new MemoryStream(fi.Content, false)))
            {
                string txt = tr.ReadToEnd();
                lines = txt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            }

            if (lines.Length < 2)
            {
                return "Falsches Hashfile gefunden!";
            }

            Helper.SetKey(sPublic);

            var fiMsi = mgr.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == Fixwerte.SETUP_MSI);
            var fiCab = mgr.GetFilesFromFolder("").FirstOrDefault(n => n.FileName == Fixwerte.SETUP_CAB);
            if (fiCab == null || fiMsi == null)
            {
                return "CAB/MSI fehlt!";
            }
            if (!Helper.VerifySignedHash(fiMsi.Content, lines[0]))
            {
                return "MSI-File beschädigt!";
            }
            if (!Helper.VerifySignedHash(fiCab.Content, lines[1]))
            {
                return "CAB-File beschädigt!";
            }

            return "OK";
        }
    }
}
