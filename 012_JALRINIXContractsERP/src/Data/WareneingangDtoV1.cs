/*
 * Carries one Wareneingang record with its Positionen as a data contract. Only the [DataMember]
 * properties are serialized, and none has an initializer, so every value comes from the caller or
 * the serializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class WareneingangDtoV1 {
    /// <summary>
    /// VorgangsNummer is the only property marked as the DataAnnotations key.
    /// </summary>
    [DataMember]
    [Key]
    public virtual string VorgangsNummer { get; set; }
    [DataMember]
    public virtual DateTime? SollLieferDatum { get; set; }
    /// <summary>
    /// Unlike SollLieferDatum this is not nullable, so an unset value reads as DateTime.MinValue,
    /// never null.
    /// </summary>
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
    /// Holds WareneingangPositionDtoV1 items and is null until assigned.
    /// </summary>
    [DataMember]
    public virtual List<WareneingangPositionDtoV1> Positionen { get; set; }
}
