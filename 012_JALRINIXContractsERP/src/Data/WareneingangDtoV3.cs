/*
 * Matches WareneingangDtoV2 property for property, except that Positionen holds
 * WareneingangPositionDtoV3 items. Those items carry type number, Bezeichnung, MWSt, quantities,
 * values and ChargenMitMengen for each position. The class is independent of V1 and V2, so
 * converting between versions means copying each field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class WareneingangDtoV3 {
    [DataMember]
    [Key]
    public virtual string VorgangsNummer { get; set; }
    [DataMember]
    public virtual DateTime? SollLieferDatum { get; set; }
    [DataMember]
    public virtual DateTime BearbeitetAm { get; set; }
    [DataMember]
    public virtual int LieferantGpNr { get; set; }
    [DataMember]
    public virtual string Lieferant { get; set; }
    [DataMember]
    public virtual string IDF { get; set; }
    [DataMember]
    public virtual string GHKennung { get; set; }
    [DataMember]
    public virtual bool IstDirektbestellung { get; set; }
    /// <summary>
    /// This is the one type change from V2: each item is a WareneingangPositionDtoV3. The list is
    /// null until assigned.
    /// </summary>
    [DataMember]
    public virtual List<WareneingangPositionDtoV3> Positionen { get; set; }
    /// <summary>
    /// Kept as in V2; it is null when not set.
    /// </summary>
    [DataMember]
    public virtual string AuftragsNummer { get; set; }
}
