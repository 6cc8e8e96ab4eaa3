/*
 * Contract for one return position keyed by VorgangsPositionNummer. It carries ErstelltAm and
 * BearbeitetAm, a credited flag, ArtikelTypNr and PZN, Bezeichnung, three nullable quantities and
 * Grund.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class RetourePositionDtoV1
{
    [DataMember]
    [Key]
    public virtual int VorgangsPositionNummer { get; set; }

    [DataMember]
    public virtual DateTime ErstelltAm { get; set; }

    [DataMember]
    public virtual DateTime BearbeitetAm { get; set; }

    /// <summary>
    /// Unlike the other members, IstGutgeschrieben, Bezeichnung and Grund are not virtual, so
    /// derived types cannot override them.
    /// </summary>
    [DataMember]
    public bool IstGutgeschrieben { get; set; }

    [DataMember]
    public virtual int ArtikelTypNr { get; set; }

    [DataMember]
    public virtual int PZN { get; set; }

    [DataMember]
    public string Bezeichnung { get; set; }

    [DataMember]
    public virtual int? MengeRetoure { get; set; }

    [DataMember]
    public virtual int? MengeRetoureNaturalrabatt { get; set; }

    [DataMember]
    public virtual int? MengeRetoureUEV { get; set; }

    [DataMember]
    public string Grund { get; set; }
}
