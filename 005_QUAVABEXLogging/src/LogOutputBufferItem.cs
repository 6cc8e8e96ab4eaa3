using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QUAVABEX.DataModel;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Ein einzelner Log-Eintrag, wie er gepuffert und später ausgegeben wird. Zeitpunkt, Prozess
    /// und Thread werden bei der Erstellung festgehalten.
    /// </summary>
    public class LogOutputBufferItem
    {
        private static readonly IReadOnlyList<object> NoScopes = new object[0];

        public LogOutputBufferItem(int processId, int managedThreadId, LogType logType, string message, Exception exception,
            string categoryName = null, string eventName = null, IReadOnlyList<object> scopes = null)
        {
            Timestamp = DateTime.Now;
            ProcessId = processId;
            ManagedThreadId = managedThreadId;
            LogType = logType;
            Message = message;
            Exception = exception;
            CategoryName = categoryName;
            EventName = eventName;
            Scopes = scopes ?? NoScopes;
        }

        /// <summary>
        /// Lokale Zeit der Erstellung.
        /// </summary>
        public DateTime Timestamp { get; }

        public int ProcessId { get; }

        public int ManagedThreadId { get; }

        public LogType LogType { get; }

        public string Message { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Name des Loggers, der den Eintrag erzeugt hat (kann null sein).
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// Name der EventId (kann null sein).
        /// </summary>
        public string EventName { get; }

        /// <summary>
        /// Die beim Erzeugen aktiven Scopes, äußerster zuerst.
        /// </summary>
        public IReadOnlyList<object> Scopes { get; }

        /// <summary>
        /// Ersetzt, wenn gesetzt, die Ausgabe der Data der äußeren Exception; ein leerer Wert unterdrückt sie.
        /// </summary>
        public OptionalValue<string> ExceptionData { get; set; }

        /// <summary>
        /// Hängt die Einträge von <see cref="System.Exception.Data"/> zeilenweise an.
        /// </summary>
        public static void AddData(Exception exception, StringBuilder strBuilder)
        {
            var data = exception?.Data;
            if (data == null || data.Count == 0)
                return;

            strBuilder.AppendLine("Data von " + exception.GetType().FullName + ":");
            foreach (DictionaryEntry entry in data)
            {
                strBuilder.Append("   ").Append(entry.Key).Append(" = ").Append(entry.Value).AppendLine();
            }
        }
    }
}
