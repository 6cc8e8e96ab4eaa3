/*
 * Pharmacy data contract holding the V2 fields plus OblezaPointUser and a byte-array
 * OblezaPointPassword. It has no Encrypt or Decrypt helpers, so it does not convert either
 * password array itself. Every member except Betriebsnummer is nullable.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ApothekenInfoDtoV3
{
    [DataMember]
    public Version? DatabaseVersion { get; set; }

    [DataMember]
    public Version? ERPSystemVersion { get; set; }

    [DataMember]
    public int Betriebsnummer { get; set; }

    [DataMember]
    public string? ApothekenName { get; set; }

    [DataMember]
    public string? PLZ { get; set; }

    [DataMember]
    public string? Ort { get; set; }

    [DataMember]
    public string? Strasse { get; set; }

    [DataMember]
    public string? IDF { get; set; }

    [DataMember]
    public string? SAP_Benutzername { get; set; }

    [DataMember]
    public byte[]? SAP_PWD { get; set; }

    [DataMember]
    public string? OblezaPointUser { get; set; }

    [DataMember]
    public byte[]? OblezaPointPassword { get; set; }
}
