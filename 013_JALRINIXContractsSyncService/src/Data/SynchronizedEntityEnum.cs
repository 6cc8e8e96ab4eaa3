using System;

namespace JALRINIX.Contracts.SyncService.Data
{
    public enum SynchronizedEntityEnum
    {
        /// <summary>
        /// Numbering starts at 1, so the default zero matches no entity.
        /// </summary>
        Alphaschein = 1,
        Dokument = 2,
        Wareneingang = 3,
        Retouren = 4,
        Rechnung = 5,
        RetourenPush = 6,
        RueckstaendeSAP = 7,
        RueckstaendeERP = 8,
        RueckstaendePushSAP = 9,
        RueckstaendePushERP = 10,
        Rueckrufe = 11,
        ApoInfo = 12,
        WaWiTyp = 13,
        RetourenGutschreibenPush = 14,
        AktionenBestellenPush = 15,
        Aktionen = 16,
        AktionenERP = 17,
        /// <summary>
        /// Value 100 lies outside the per-entity ranges.
        /// </summary>
        MatchAll = 100,

        // Dynamic ePharmGH
        EPharmGH_HER_Documents = 400,
        /// <summary>
        /// Each wholesaler gets its own block of ten: Documents ends in 0, Deliveries in 1.
        /// </summary>
        EPharmGH_HER_Delivieries = 401,
        EPharmGH_JGM_Documents = 410,
        EPharmGH_JGM_Delivieries = 411,
        EPharmGH_KWI_Documents = 420,
        EPharmGH_KWI_Delivieries = 421,

        // Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben
        [Obsolete("Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben")]
        EPharmGH_PHA_Documents = 430,
        /// <summary>
        /// Values stay reserved so existing serialized numbers keep their meaning.
        /// </summary>
        [Obsolete("Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben")]
        EPharmGH_PHA_Delivieries = 431,

        EPharmGH_PHO_Documents = 440,
        EPharmGH_PHO_Delivieries = 441,
        EPharmGH_RIC_Documents = 450,
        EPharmGH_RIC_Delivieries = 451
    }
}
