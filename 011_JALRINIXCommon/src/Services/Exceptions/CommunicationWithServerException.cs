/*
 * Exception type that adds no data of its own; every constructor only forwards its arguments to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Services.Exceptions
{
    public class CommunicationWithServerException: Exception
    {
        public CommunicationWithServerException()
        {
        }

        public CommunicationWithServerException(string message): base(message)
        {
        }

        public CommunicationWithServerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, which restores only the base Exception state.
        /// </summary>
        protected CommunicationWithServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
