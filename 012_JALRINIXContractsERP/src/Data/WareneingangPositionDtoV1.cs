/*
 * Data contract for one position row, serialized by WCF through its DataMember-marked properties;
 * VorgangsPositionNummer carries the entity key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Contracts.ERP.Data
{
    [DataContract]
    public class WareneingangPositionDtoV1
    {
        [DataMember]
        [Key]
        public virtual int VorgangsPositionNummer { get; set; }

        [DataMember]
        public virtual int ArtikelTypNr { get; set; }

        [DataMember]
        public virtual int PZN { get; set; }

        [DataMember]
        public string Bezeichnung { get; set; }

        [DataMember]
        public int MWSt { get; set; }

        /// <summary>
        /// Null quantities are distinct from zero, so consumers must check HasValue before using
        /// them.
        /// </summary>
        [DataMember]
        public virtual int? MengeBestellt { get; set; }

        [DataMember]
        public virtual int? MengeWareneingang { get; set; }

        [DataMember]
        public virtual int? MengeWeDavonNatrabatt { get; set; }

        [DataMember]
        public virtual decimal AEPWert { get; set; }

        /// <summary>
        /// Each tuple pairs a string with an int; the list stays null unless a caller sets it.
        /// </summary>
        [DataMember]
        public virtual List<Tuple<string, int>> ChargenMitMengen { get; set; }
    }
}
