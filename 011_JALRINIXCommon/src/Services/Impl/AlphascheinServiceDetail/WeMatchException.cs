/*
 * Exception type with no fields of its own; its four constructors match those of Exception and
 * pass every argument to the base.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    public class WeMatchException : Exception
    {
        public WeMatchException() { }

        public WeMatchException(string message) : base(message) { }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public WeMatchException(string message, Exception innerException) : base(message, innerException) { }

        protected WeMatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
