/*
 * Defines the exception for a faulty ERP data service configuration; its four constructors pass
 * their arguments unchanged to System.Exception and add no state.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Clients.ERP.Exceptions
{
    // Die spezielle Ausnahme bekommt den Standard-Konstruktor und die drei geforderten Konstruktoren.
    [Serializable()]
    public class ErpDataServiceConfigurationException : System.Exception
    {
        public ErpDataServiceConfigurationException() : base() { }
        public ErpDataServiceConfigurationException(string message) : base(message) { }
        public ErpDataServiceConfigurationException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception from serialized data, as the Serializable attribute requires.
        /// </summary>
        protected ErpDataServiceConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
