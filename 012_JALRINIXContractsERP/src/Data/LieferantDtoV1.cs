/*
 * Supplier data contract with GpNr, IDF, GHKennung and Name, any of which may be null.
 */
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class LieferantDtoV1
{
    [DataMember]
    public int? GpNr { get; set; }

    [DataMember]
    public string? IDF { get; set; }

    [DataMember]
    public string? GHKennung { get; set; }

    [DataMember]
    public string? Name { get; set; }
}
