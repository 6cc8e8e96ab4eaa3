/*
 * Article data contract keyed by PZN, carrying Bezeichnung, Menge, Einheit, Darreichungsform,
 * Lagerstand, three bool flags and Rezeptzeichen. Here Menge is a string, not an int.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ArtikelDtoV1
{
    [DataMember]
    [Key]
    public int PZN { get; set; }

    [DataMember]
    public string? Bezeichnung { get; set; }

    [DataMember]
    public string? Menge { get; set; }

    [DataMember]
    public string? Einheit { get; set; }

    [DataMember]
    public string? Darreichungsform { get; set; }

    /// <summary>
    /// Nullable, so null stays distinct from a stock of 0.
    /// </summary>
    [DataMember]
    public int? Lagerstand { get; set; }

    [DataMember]
    public bool IsFMD { get; set; }

    [DataMember]
    public bool IsSG { get; set; }

    [DataMember]
    public bool IsVeterinaer { get; set; }

    [DataMember]
    public string? Rezeptzeichen { get; set; }
}
