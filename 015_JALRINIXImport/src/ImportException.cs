using System;

namespace JALRINIX.Import
{
    /// <summary>
    /// Fehler beim Import oder Export; ImportProgram meldet ihn und beendet mit Exit-Code 1.
    /// </summary>
    public class ImportException : Exception
    {
        public ImportException(string message) : base(message)
        {
        }

        public ImportException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
