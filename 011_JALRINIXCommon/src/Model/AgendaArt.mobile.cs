/*
 * Kinds of agenda entries, stored as integers. Values 0 to 17 are distinct; every later name
 * either aliases one of them, such as Evidenz for Nachlieferung (2), or has its own value from
 * 1004 upward.
 */
namespace JALRINIX.Common.Model
{
    public enum AgendaArt
    {
        Manuell = 0,
        RetoureAnlegen = 1,
        Nachlieferung = 2,
        Gutschrift = 3,
        Lastschrift = 4,
        RueckstandAbsageSAP = 5,
        Retoure = 6,
        RueckstandAnpassenERP = 7,
        RetoureGutschreiben = 8,
        FibuExport = 9,
        AktionenBestellen = 10,
        AktionenBestellenGesamtBestellung = 11,
        RueckstandBestellenGesamtBestellung = 12,
        Retourenvorher = 13,
        NichtAbholfaehigeSache = 14,
        NichtAbholfaehigeHaendler = 15,
        DirektbestellungBearbeiten = 16,
        DatenexportBestellInfo = 17,
        /// <summary>
        /// Several names share 5 with RueckstandAbsageSAP and 7 with RueckstandAnpassenERP, so
        /// ToString on such a value may return any of them; compare these by value, not by name.
        /// </summary>
        OffeneLieferungAutoBackorderCancelling = RueckstandAbsageSAP,
        BESTELLUNG_TEILGELIEFERT = RueckstandAnpassenERP,
        Buchhaltung = 1004,
        Compliance = 1005,
        Dispo = 1006,
        Evidenz = Nachlieferung,
        LIEFERUNG_ABGEMELDET = RueckstandAbsageSAP,
        Mangel = 1010,
        Rueckstand = RueckstandAbsageSAP,
        RueckstandBestellungErstbesteller = 1013,
        RueckstandSAP = 1015,
        RueckstandUI_IM = RueckstandAnpassenERP,
        RueckstandWaWi = 1017,
        RueckstandsAbsageObleza = 1018,
        RueckstandsBuchungObleza = 1019,
    }
}
