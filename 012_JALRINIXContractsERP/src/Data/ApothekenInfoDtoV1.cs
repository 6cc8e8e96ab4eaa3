/*
 * Serializable data contract carrying the database and ERP system versions, the Betriebsnummer and
 * ApothekenName as plain settable members.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ApothekenInfoDtoV1
{
    [DataMember]
    public Version? DatabaseVersion { get; set; }

    [DataMember]
    public Version? ERPSystemVersion { get; set; }

    [DataMember]
    public int Betriebsnummer { get; set; }

    [DataMember]
    public string? ApothekenName { get; set; }
}
