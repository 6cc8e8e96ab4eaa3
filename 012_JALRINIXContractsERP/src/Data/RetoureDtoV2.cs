/*
 * Second return header contract with the same members as RetoureDtoV1, except that LieferantGpNr
 * is nullable and Positionen holds RetourePositionDtoV2 items.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class RetoureDtoV2
{
    [DataMember]
    [Key]
    public virtual string VorgangsNummer { get; set; }

    [DataMember]
    public virtual string ExterneNummer { get; set; }

    [DataMember]
    public virtual int? LieferantGpNr { get; set; }

    [DataMember]
    public virtual string Lieferant { get; set; }

    [DataMember]
    public virtual string IDF { get; set; }

    [DataMember]
    public virtual string GHKennung { get; set; }

    /// <summary>
    /// The list may be null or empty; nothing here requires at least one position.
    /// </summary>
    [DataMember]
    public virtual List<RetourePositionDtoV2> Positionen { get; set; }
}
