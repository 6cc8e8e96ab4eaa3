using System;
using System.Runtime.Serialization;

namespace JALRINIX.Clients.ERP.Exceptions
{
    /// <summary>
    /// Die "lost remote"-Exception ist die WCF-API übergreifende Ursache bei einem 
    /// Verlust der Verbindung zum Service.
    /// </summary>
    [Serializable]
    public class LostWCFRemoteException : Exception
    {
        public LostWCFRemoteException()
            : base() { }

        public LostWCFRemoteException(string message)
            : base(message) { }
        
        /// <summary>
        /// Wraps the underlying WCF failure with a fixed German message, so callers only pass the
        /// cause. For a specific message, use the two-argument constructor.
        /// </summary>
        public LostWCFRemoteException(Exception innerException)
            : base("Abfrage zum Server fehlgeschlagen.", innerException) { }
        
        public LostWCFRemoteException(string message, Exception innerException)
            : base(message, innerException) { }

        protected LostWCFRemoteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
