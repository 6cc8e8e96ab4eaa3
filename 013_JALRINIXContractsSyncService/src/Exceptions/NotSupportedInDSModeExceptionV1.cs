/*
 * Declares a serializable exception whose constructors all pass their arguments straight to the
 * base Exception, adding no fields or behaviour of their own.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.SyncService.Exceptions
{
#pragma warning disable 618

    [Serializable]
    public class NotSupportedInDSModeExceptionV1 : Exception
    {
        public NotSupportedInDSModeExceptionV1()
        {
        }

        public NotSupportedInDSModeExceptionV1(string message)
          : base(message)
        {
        }

        public NotSupportedInDSModeExceptionV1(string message, Exception innerException)
          : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets binary serialization rebuild the exception from stored data, which keeps the type
        /// usable across serialization boundaries together with the Serializable attribute.
        /// </summary>
        protected NotSupportedInDSModeExceptionV1(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
