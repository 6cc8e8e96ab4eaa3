/*
 * Repeats every property of WareneingangDtoV1 with the same names and types and adds
 * AuftragsNummer. It is a separate class, not derived from V1, so objects of the two types cannot
 * be assigned to each other and must be copied field by field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class WareneingangDtoV2 {
    /// <summary>
    /// VorgangsNummer remains the [Key], as in V1.
    /// </summary>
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
    /// Positionen is still typed WareneingangPositionDtoV1; WareneingangDtoV3 is where the item
    /// type changes.
    /// </summary>
    [DataMember]
    public virtual List<WareneingangPositionDtoV1> Positionen { get; set; }
    /// <summary>
    /// AuftragsNummer is the only property not in V1; it is null when not set.
    /// </summary>
    [DataMember]
    public virtual string AuftragsNummer { get; set; }
}
