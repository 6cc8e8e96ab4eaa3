/*
 * Exception type with no state beyond Exception. It offers the usual constructors, including the
 * protected one the runtime uses to rebuild it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Exceptions;

[Serializable]
public class DataModificationException : Exception
{
    public DataModificationException()
    {
    }

    public DataModificationException(string message)
        : base(message)
    {
    }

    public DataModificationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected DataModificationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
