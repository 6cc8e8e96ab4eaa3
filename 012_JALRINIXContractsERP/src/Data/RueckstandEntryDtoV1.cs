/*
 * Data contract keyed by VorgangsNummer plus VorgangsPositionNummer, carrying a LieferantDtoV1, a
 * PZN and an int Menge; all members are virtual.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class RueckstandEntryDtoV1
{
    [DataMember]
    [Key]
    public virtual string VorgangsNummer { get; set; }

    [DataMember]
    [Key]
    public virtual int VorgangsPositionNummer { get; set; }

    [DataMember]
    public virtual LieferantDtoV1 Lieferant { get; set; }

    [DataMember]
    public virtual int PZN { get; set; }

    [DataMember]
    public virtual int Menge { get; set; }
}
