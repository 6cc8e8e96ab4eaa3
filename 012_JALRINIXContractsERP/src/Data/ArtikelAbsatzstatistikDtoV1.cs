/*
 * Data contract holding twelve nullable monthly counts for one article and year.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ArtikelAbsatzstatistikDtoV1
{
    /// <summary>
    /// PZN and Jahr are both marked with Key, so together they form the composite key.
    /// </summary>
    [DataMember]
    [Key]
    public int PZN { get; set; }

    [DataMember]
    [Key]
    public int Jahr { get; set; }

    /// <summary>
    /// Each month value is nullable, so a missing value travels as null rather than as 0.
    /// </summary>
    [DataMember]
    public int? Monat1 { get; set; }

    [DataMember]
    public int? Monat2 { get; set; }

    [DataMember]
    public int? Monat3 { get; set; }

    [DataMember]
    public int? Monat4 { get; set; }

    [DataMember]
    public int? Monat5 { get; set; }

    [DataMember]
    public int? Monat6 { get; set; }

    [DataMember]
    public int? Monat7 { get; set; }

    [DataMember]
    public int? Monat8 { get; set; }

    [DataMember]
    public int? Monat9 { get; set; }

    [DataMember]
    public int? Monat10 { get; set; }

    [DataMember]
    public int? Monat11 { get; set; }

    [DataMember]
    public int? Monat12 { get; set; }
}
