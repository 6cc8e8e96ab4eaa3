/*
 * Exception for a failed client creation that wraps the underlying error, with a German message
 * naming the calling member when no message is given.
 */
#pragma warning disable CS1591
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace JALRINIX.Clients.SyncService
{
    [Serializable()]
    public class AIT2WCFClientCreationException : Exception
    {
        /// <summary>
        /// CallerMemberName fills callerName, so a call from CreateClient yields "Fehler beim
        /// Erstellen eines 'CreateClient'.".
        /// </summary>
        public AIT2WCFClientCreationException(Exception ex, [CallerMemberName] string callerName = "")
            : this($"Fehler beim Erstellen eines '{callerName}'.", ex) { }

        public AIT2WCFClientCreationException(string msg, Exception ex) : base(msg, ex) { }

        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        public AIT2WCFClientCreationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
