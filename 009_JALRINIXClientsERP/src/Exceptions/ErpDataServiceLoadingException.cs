using System;
using System.Runtime.Serialization;

namespace JALRINIX.Clients.ERP.Exceptions
{
    /// <summary>
    /// Eine abgeleitete NotReady-Exception: hier die Exception, welche im Falle eines laufenden Ladevorgangs geworfen wird.
    /// </summary>
    public class ErpDataServiceLoadingException : ErpDataServiceNotReadyException
    {
        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        public ErpDataServiceLoadingException() : base() { }

        /// <summary>
        /// Konstruktor mit (spezifischer) Fehlermeldung
        /// </summary>
        public ErpDataServiceLoadingException(string message) : base(message) { }

        /// <summary>
        /// A catch clause for ErpDataServiceNotReadyException also catches this type. A running
        /// load is therefore handled as "not ready" unless this type is caught first.
        /// </summary>
        public ErpDataServiceLoadingException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Passes straight through to the serialization constructor of
        /// ErpDataServiceNotReadyException.
        /// </summary>
        protected ErpDataServiceLoadingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
