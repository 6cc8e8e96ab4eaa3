/*
 * Pharmacy data contract in which the single IDF and SAP user and password of earlier versions are
 * replaced by a list of GhZugangsdatenDto entries. Each entry has its own GhKennung, CustomerId,
 * Benutzername, password bytes and base URL.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ApothekenInfoDtoV4
{
    [DataContract]
    public class GhZugangsdatenDto
    {
        [DataMember]
        public string? GhKennung { get; set; }

        [DataMember]
        public string? CustomerId { get; set; }

        [DataMember]
        public string? Benutzername { get; set; }

        [DataMember]
        public byte[]? Password { get; set; }

        [DataMember]
        public string? EPharmGHBaseUrl { get; set; }
    }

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

    /// <summary>
    /// Null and an empty list stay distinct on the wire, and this type does not check for duplicate
    /// GhKennung values.
    /// </summary>
    [DataMember]
    public List<GhZugangsdatenDto>? GhZugangsdaten { get; set; }

    [DataMember]
    public string? OblezaPointUser { get; set; }

    [DataMember]
    public byte[]? OblezaPointPassword { get; set; }
}
