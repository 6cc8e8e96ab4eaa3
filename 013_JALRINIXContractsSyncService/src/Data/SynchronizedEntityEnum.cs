/*
 * Names the entities and actions a sync can target, used to pick what ISyncService.Sync runs, to
 * ask GetVersionedCaps about one action and to tag errors in SyncException. Every value is set
 * explicitly, so adding or reordering members never shifts an existing number. The later names are
 * aliases for earlier values and add no new entities. Separate ranges start at 100 for matching
 * and at 400 for the ePharmGH sources.
 */
using System;

namespace JALRINIX.Contracts.SyncService.Data
{
    public enum SynchronizedEntityEnum
    {
        /// <summary>
        /// Numbering starts at 1, so default(SynchronizedEntityEnum), which is zero, matches no
        /// member.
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
        AblaeufePruefen = 18,
        BackorderErp = 19,
        BackorderCancelErp = 20,
        BackorderCancelErpPull = 21,
        BatchRecallPull = 22,
        EKAnritzErmittlungenAbrufen = 23,
        ErhalteImportVorgaenge = 24,
        Holidays = 25,
        HolidayJurisdictions = 26,
        Artikellizenzen = 27,
        SapSubstitutionen = 28,
        SapPreisgruppenArtikelPreise = 29,
        ProductUpdate = 30,

        // Names the callers use for the entities above
        ReconSubscriber = RueckstaendeSAP,
        GetRueckstaende = RueckstaendeERP,
        BackorderErpPull = RueckstaendeERP,
        AgendaEintraegeAbsagenSAP = RueckstaendePushSAP,
        AgendaEintraegeERPAnpassen = RueckstaendePushERP,
        BatchRecalls = Rueckrufe,
        ErpRuecknahmeretoure = RetourenPush,
        ErpGutschrift = RetourenGutschreibenPush,
        AktionBestellung = AktionenBestellenPush,
        SAPAktionen = Aktionen,
        AktionenErpPull = AktionenERP,
        /// <summary>
        /// MatchAll opens its own range at 100, and Matching is an alias for it.
        /// </summary>
        MatchAll = 100,
        Matching = MatchAll,

        // Dynamic ePharmGH
        EPharmGH_HER_Documents = 400,
        EPharmGH_HER_Delivieries = 401,
        /// <summary>
        /// Each ePharmGH source takes a block of ten from 400 on: the first value is Documents and
        /// the next is Deliveries, e.g. 410 and 411.
        /// </summary>
        EPharmGH_JGM_Documents = 410,
        EPharmGH_JGM_Delivieries = 411,
        EPharmGH_KWI_Documents = 420,
        EPharmGH_KWI_Delivieries = 421,

        // Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben
        [Obsolete("Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben")]
        EPharmGH_PHA_Documents = 430,
        /// <summary>
        /// The obsolete members keep 430 and 431, so the next block stays at 440, and any use of
        /// them is flagged as obsolete.
        /// </summary>
        [Obsolete("Pharmosan ist kein vollständiges Mitglied der PHAGO, daher wird es keinen ePharmGH-Abruf geben")]
        EPharmGH_PHA_Delivieries = 431,

        EPharmGH_PHO_Documents = 440,
        EPharmGH_PHO_Delivieries = 441,
        EPharmGH_RIC_Documents = 450,
        EPharmGH_RIC_Delivieries = 451,

        /// <summary>
        /// PascalCase aliases with the same values, so either spelling yields the same number.
        /// </summary>
        EPharmGhHerDocuments = EPharmGH_HER_Documents,
        EPharmGhHerDeliveries = EPharmGH_HER_Delivieries,
        EPharmGhJgmDocuments = EPharmGH_JGM_Documents,
        EPharmGhJgmDeliveries = EPharmGH_JGM_Delivieries,
        EPharmGhKwiDocuments = EPharmGH_KWI_Documents,
        EPharmGhKwiDeliveries = EPharmGH_KWI_Delivieries,
        EPharmGhPhoDocuments = EPharmGH_PHO_Documents,
        EPharmGhPhoDeliveries = EPharmGH_PHO_Delivieries,
        EPharmGhRicDocuments = EPharmGH_RIC_Documents,
        EPharmGhRicDeliveries = EPharmGH_RIC_Delivieries
    }
}
