/*
 * Exception naming the entity type that was not found. It carries EntityTypeName alongside the
 * message and through runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Exceptions;

[Serializable]
public class ElementNotFoundException : Exception
{
    public string EntityTypeName { get; }

    /// <summary>
    /// Both leading parameters are strings: the entity type name comes first and the message
    /// second.
    /// </summary>
    public ElementNotFoundException(string entityTypeName, string message)
        : base(message)
    {
        EntityTypeName = entityTypeName;
    }

    public ElementNotFoundException(string entityTypeName, string message, Exception innerException)
        : base(message, innerException)
    {
        EntityTypeName = entityTypeName;
    }

    protected ElementNotFoundException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Read under the same key that GetObjectData writes.
        EntityTypeName = info.GetString("EntityTypeName");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("EntityTypeName", EntityTypeName, typeof(string));
    }
}
