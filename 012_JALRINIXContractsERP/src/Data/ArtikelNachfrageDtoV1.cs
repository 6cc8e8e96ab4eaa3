/*
 * Data contract linking an ArtikelKeyDtoV1 to a Menge, a Datum and optional Kunde and Bemerkung
 * strings.
 */
using System;
using System.Runtime.Serialization;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ArtikelNachfrageDtoV1
{
    [DataMember]
    public ArtikelKeyDtoV1? Artikel { get; set; }

    [DataMember]
    public int Menge { get; set; }

    [DataMember]
    public DateTime Datum { get; set; }

    [DataMember]
    public string? Kunde { get; set; }

    [DataMember]
    public string? Bemerkung { get; set; }
}
