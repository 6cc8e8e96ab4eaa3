/*
 * Describes one position of a WareneingangDtoV3 as a data contract, keyed by
 * VorgangsPositionNummer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class WareneingangPositionDtoV3 {
    [DataMember]
    [Key]
    public virtual int VorgangsPositionNummer { get; set; }
    [DataMember]
    public virtual int ArtikelTypNr { get; set; }
    [DataMember]
    public virtual int PZN { get; set; }
    /// <summary>
    /// Unlike the other properties, Bezeichnung and MWSt are not virtual, so a subclass cannot
    /// override them.
    /// </summary>
    [DataMember]
    public String Bezeichnung { get; set; }
    [DataMember]
    public int MWSt { get; set; }
    /// <summary>
    /// The three Menge properties are nullable, so a missing quantity (null) stays distinct from 0.
    /// </summary>
    [DataMember]
    public virtual int? MengeBestellt { get; set; }
    [DataMember]
    public virtual int? MengeWareneingang { get; set; }
    [DataMember]
    public virtual int? MengeWeDavonNaturalrabatt { get; set; }
    /// <summary>
    /// decimal keeps both Wert amounts exact in base ten.
    /// </summary>
    [DataMember]
    public virtual decimal WertAep { get; set; }
    [DataMember]
    public virtual decimal WertKonditioniert { get; set; }
    /// <summary>
    /// The tuple parts have no names: Item1 is the string and Item2 the int. The list is null until
    /// assigned.
    /// </summary>
    [DataMember]
    public virtual List<Tuple<string, int>> ChargenMitMengen { get; set; }
}
