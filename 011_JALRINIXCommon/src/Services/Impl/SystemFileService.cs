/*
 * Writes a byte array to a new file in a given directory, but only after VerifyPath confirms the
 * current user can read that directory's access rules. Failures are logged and returned as false
 * or a PathEnum value instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using System;
using JALRINIX.Common.Model;
using System.IO;

namespace JALRINIX.Common.Services.Impl
{
    public class SystemFileService : ISystemFileService
    {
        readonly ILogger _Logger;
        public SystemFileService(ILogger logger) => _Logger = logger;
        public bool CreateFile(string FileName, string path, byte[] Data)
        {
            // Joins with a backslash, so path "C:\out" and FileName "a.bin" give "C:\out\a.bin".
            string fileName = $"{path}\\{FileName}";

            if (VerifyPath(path) == PathEnum.ValidPath)
            {
                try
                {
                    // File.Create overwrites any existing file of that name.
                    var bWrite = new BinaryWriter(File.Create(fileName));
                    bWrite.Write(Data);
                    bWrite.Flush();
                    bWrite.Close();
                }
                catch (Exception ex)
                {
                    _Logger.LogError(ex, $"Beim Speichern im folgendem Pfad:'{path}' ist ein Fehler aufgetreten");
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Überprüft den Zielpfad auf Existenz und Zugriffsberechtigung des angemeldeten Users.
        /// </summary>
        public PathEnum VerifyPath(string path)
        {
            try
            {
                // The returned access rules are discarded; only whether reading them throws
                // matters, and the exception type picks the PathEnum returned.
                _ = Directory.GetAccessControl(path);
                return PathEnum.ValidPath;
            }
            catch (DirectoryNotFoundException ex)
            {
                _Logger.LogError(ex, $"Der angegebene Pfad:'{path}' konnte nicht gefunden werden.");
                return PathEnum.PathNotFound;
            }
            catch (UnauthorizedAccessException ex)
            {
                _Logger.LogError(ex, $"Der angemeldete Windows-Benutzer hat keinen Zugriff auf den angegebenen Pfad.");
                return PathEnum.UnauthorizedUserForPath;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a malformed path string, is also reported as
                // PathNotFound.
                _Logger.LogError(ex, $"Bei der Überprüfung des Pfades:'{path}' ist ein Fehler aufgetreten.");
                return PathEnum.PathNotFound;
            }
        }
    }
}
