/*
 * Exception carrying a ServiceModeEnumV1 ServerMode alongside the usual message and inner
 * exception, and keeping it across runtime serialization.
 */
using System;
using System.Runtime.Serialization;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Exceptions;

[Serializable]
public class NotSupportedInDSModeExceptionV1 : Exception
{
    public ServiceModeEnumV1 ServerMode { get; set; }

    /// <summary>
    /// No message is passed here, so Message falls back to the default Exception text.
    /// </summary>
    public NotSupportedInDSModeExceptionV1(ServiceModeEnumV1 serverMode)
    {
        ServerMode = serverMode;
    }

    /// <summary>
    /// Chains to the three-argument constructor with a null inner exception.
    /// </summary>
    public NotSupportedInDSModeExceptionV1(ServiceModeEnumV1 serverMode, string message)
        : this(serverMode, message, null)
    {
    }

    public NotSupportedInDSModeExceptionV1(ServiceModeEnumV1 serverMode, string message, Exception innerException)
        : base(message, innerException)
    {
        ServerMode = serverMode;
    }

    protected NotSupportedInDSModeExceptionV1(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        ServerMode = (ServiceModeEnumV1)info.GetValue("ServerMode", typeof(ServiceModeEnumV1));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // Stored as a boxed enum and read back with GetValue and a cast under the same key.
        info.AddValue("ServerMode", ServerMode);
    }
}
