/*
 * Exception type that adds no fields to Exception. Its four constructors pass the message and
 * inner exception straight to the base, and the protected one is used for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Exceptions;

[Serializable]
public class OfflineModusException : Exception
{
    public OfflineModusException()
    {
    }

    public OfflineModusException(string message)
        : base(message)
    {
    }

    public OfflineModusException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected OfflineModusException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
