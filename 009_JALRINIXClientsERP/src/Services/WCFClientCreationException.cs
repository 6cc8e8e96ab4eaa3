/*
 * Wraps a failure from creating a WCF client as the inner exception and carries a message naming
 * the creating member.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace JALRINIX.Clients.ERP.Services
{

    [Serializable]
    public class WCFClientCreationException : Exception
    {

        /// <summary>
        /// The compiler fills callerName with the calling member's name, so a call from
        /// CreateClient yields "Fehler beim Erstellen eines 'CreateClient'.".
        /// </summary>
        public WCFClientCreationException(Exception ex, [CallerMemberName] string callerName = "")
            : this($"Fehler beim Erstellen eines '{callerName}'.", ex) { }

        public WCFClientCreationException(string msg, Exception ex)
            : base(msg, ex) { }

        public WCFClientCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
