using System.IO;
using JALRINIX.Common.Model;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// File system access for folder checks and writing export files.
    /// </summary>
    public interface ISystemFileService
    {

        /// <summary>
        /// Es wird geprüft, ob der angegebene Pfad existiert und ob er auch in Unterordner zugreifen oder Dateien einlesen darf, sobald das der Fall ist, wird 
        /// Fullccess zurückgeliefert, passiert die eigentliche Abfrage im Hintergrund, diese erfasst auch etwaige Exceptions-Typen die dabei Auftreten können 
        /// und gibt siein Form von PathEnums aus falls der Pfad nicht zur Gänze gültig ist aber eines der Recht hat (sei es Lesen, Schreiben etc.)
        /// 
        /// Rückgabewerte ErrorOutput
        /// Undefined = Fehler beim Einlesen oder Identifizieren des Fehlers ist nicht bekannt/unbekannter Fehlertyp kann nicht von Fehlanzeigebox richtig ausgewertet werden
        /// UnauthorizedAccessException = Windows DIrectory Rechte zum Zugriff unvollständig gesetzt
        /// PathTooLongException = Pfad ist zu lang
        /// PathDoesNotExist = Pfad existiert nicht
        /// NotAccaccsibleWithoutNetwork = Pfad erfordert Netzwerk mit dem Fehler das es nicht verfügbar ist.
        /// </summary>
        PathEnum VerifyPath(string folderPath);

        /// <summary>
        /// Returns false rather than throwing when the file cannot be written.
        /// </summary>
        bool CreateFile(string FileName, string path, byte[] Data);
    }
}
