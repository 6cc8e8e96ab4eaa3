using System;
using System.Runtime.Serialization;

namespace JALRINIX.Clients.ERP.Exceptions
{
    /// <summary>
    /// Eigene Exception, welche den generischen Fehlerumstand der nicht aufgebauten/verfügbaren 
    /// Verbindung zum ERP signalisiert.
    /// </summary>
    public class ErpDataServiceNotReadyException : System.Exception
    {
        /// <summary>
        /// This is the base type of ErpDataServiceLoadingException. A catch clause for that type
        /// must come before one for this type, or the compiler rejects it.
        /// </summary>
        public ErpDataServiceNotReadyException() : base() { }

        public ErpDataServiceNotReadyException(string message) : base(message) { }

        public ErpDataServiceNotReadyException(string message, System.Exception innerException) : base(message, innerException) { }

        protected ErpDataServiceNotReadyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
