/*
 * Inventory data contract for one ArtikelChargeKeyDtoV1, with LetzterBezug, LetzteBewegung,
 * Lagerstand, LetzterLieferant and Lagerorte, all nullable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class InventoryInfoDtoV1
{
    /// <summary>
    /// Fixed date of 1 January 1900. As a static field without DataMember it is never serialized,
    /// so both ends need this type to compare against it.
    /// </summary>
    public static readonly DateTime LetzteBewegungExistsButUnknown = new DateTime(1900, 1, 1);

    [DataMember]
    public ArtikelChargeKeyDtoV1? Artikel { get; set; }

    [DataMember]
    public DateTime? LetzterBezug { get; set; }

    [DataMember]
    public DateTime? LetzteBewegung { get; set; }

    [DataMember]
    public int? Lagerstand { get; set; }

    [DataMember]
    public string? LetzterLieferant { get; set; }

    [DataMember]
    public List<string>? Lagerorte { get; set; }
}
