/*
 * Exception for a locked element. It records whether a business lock applies and, if so, which
 * user and workstation hold it, and carries these three values through runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Exceptions;

[Serializable]
public class ElementLockedException : Exception
{
    public readonly bool BusinessLock;

    public readonly string Benutzer;

    public readonly string Arbeitsplatz;

    public ElementLockedException(string message)
        : base(message)
    {
        // In this message-only form, Benutzer and Arbeitsplatz stay null.
        BusinessLock = false;
    }

    public ElementLockedException(string message, string benutzer, string arbeitsplatz)
        : base(message)
    {
        // BusinessLock is true only when a user and a workstation are supplied.
        BusinessLock = true;
        Benutzer = benutzer;
        Arbeitsplatz = arbeitsplatz;
    }

    protected ElementLockedException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // These keys must match the ones GetObjectData writes, or deserialization throws.
        BusinessLock = info.GetBoolean("BusinessLock");
        Benutzer = info.GetString("Benutzer");
        Arbeitsplatz = info.GetString("Arbeitsplatz");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("BusinessLock", BusinessLock, typeof(bool));
        info.AddValue("Benutzer", Benutzer, typeof(string));
        info.AddValue("Arbeitsplatz", Arbeitsplatz, typeof(string));
    }
}
