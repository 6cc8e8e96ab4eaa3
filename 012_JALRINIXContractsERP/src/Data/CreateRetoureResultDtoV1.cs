/*
 * Result contract pairing the created return with the exceptions recorded for failed positions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JALRINIX.Contracts.ERP.Exceptions;

namespace JALRINIX.Contracts.ERP.Data;

/// <summary>
/// KnownType lets the serializer resolve these three Exception subclasses inside
/// PositionsWithErrors; other subclasses are not registered here.
/// </summary>
[DataContract]
[KnownType(typeof(ElementNotFoundException))]
[KnownType(typeof(ElementLockedException))]
[KnownType(typeof(DataModificationException))]
public class CreateRetoureResultDtoV1
{
    [DataMember]
    public virtual RetoureDtoV2? CreatedRetoure { get; set; }

    [DataMember]
    public virtual List<Exception>? PositionsWithErrors { get; set; }
}
