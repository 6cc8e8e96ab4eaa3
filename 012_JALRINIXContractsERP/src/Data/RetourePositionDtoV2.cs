/*
 * Second return position contract, like RetourePositionDtoV1 but with a nullable ArtikelTypNr,
 * quantity members renamed with Davon, and an added decimal GesamtWert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class RetourePositionDtoV2
{
    [DataMember]
    [Key]
    public virtual int VorgangsPositionNummer { get; set; }

    [DataMember]
    public virtual DateTime ErstelltAm { get; set; }

    [DataMember]
    public virtual DateTime BearbeitetAm { get; set; }

    [DataMember]
    public bool IstGutgeschrieben { get; set; }

    [DataMember]
    public virtual int? ArtikelTypNr { get; set; }

    [DataMember]
    public virtual int PZN { get; set; }

    [DataMember]
    public string Bezeichnung { get; set; }

    [DataMember]
    public virtual int? MengeRetoure { get; set; }

    /// <summary>
    /// DataMember takes the property name, so these renamed members do not match V1's
    /// MengeRetoureNaturalrabatt and MengeRetoureUEV on the wire.
    /// </summary>
    [DataMember]
    public virtual int? MengeRetoureDavonNaturalrabatt { get; set; }

    [DataMember]
    public virtual int? MengeRetoureDavonUEV { get; set; }

    [DataMember]
    public string Grund { get; set; }

    /// <summary>
    /// Not nullable, so it defaults to 0 when absent.
    /// </summary>
    [DataMember]
    public virtual decimal GesamtWert { get; set; }
}
