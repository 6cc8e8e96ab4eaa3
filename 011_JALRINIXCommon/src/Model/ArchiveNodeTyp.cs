/*
 * Lists archive node types as integer codes. Many names are aliases that share the value of an
 * earlier member, so a stored 7 reads back the same whether it was written as Lieferschein,
 * Alphascheine, BelegLieferschein or Service.
 */
namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Navigationstypen beschreiben die Funktionen die für einen bestimmten Knotentyp im Archiv zur Verfügung stehen müssen
    /// </summary>
    public enum ArchiveNodeTyp
    {
        Node = 1,
        RekoLieferantNode = 2,
        OtherLeaf = 3,
        Fibu = 4,
        Rueckruf = 5,
        Agenda = 6,
        Lieferschein = 7,
        SammelLieferschein = 8,
        Lastschrift = 9,
        Gutschrift = 10,
        Rechnung = 11,
        Evidenz = 12,
        Suchtgift = 13,
        Gift = 14,
        Alkohol = 15,
        /// <summary>
        /// Members from here that are set to another member's name have no value of their own. A
        /// switch therefore cannot hold separate cases for pairs such as Ordner and Node, because
        /// they are the same constant.
        /// </summary>
        Ordner = Node,
        Lieferanten = RekoLieferantNode,
        FibuExport = Fibu,
        Rückrufliste = Rueckruf,
        Alphascheine = Lieferschein,
        Tageslieferscheine = SammelLieferschein,
        Abbuchungen = Lastschrift,
        Gutschriften = Gutschrift,
        Rechnungen = Rechnung,
        Evidenzen = Evidenz,
        Suchtgiftschein = Suchtgift,
        Giftschein = Gift,
        Alkoholschein = Alkohol,
        BelegLieferschein = Lieferschein,
        BelegNarcoticNote = Suchtgift,
        BelegPoisonNote = Gift,
        BelegAlcoholNote = Alkohol,
        /// <summary>
        /// mangel_rl takes 20, outside the 1 to 15 run. No member has 1004, 1007, 1008, 1010, 1013
        /// or 1014.
        /// </summary>
        mangel_rl = 20,
        GutschriftEinkauf = 1001,
        GutschriftFaktura = 1002,
        Migrationsfehler = 1003,
        RechnungFaktura = Rechnung,
        RekoGenericOrdnerArchiv = 1005,
        RekoGenericOrdnerRechnung = 1006,
        RekoLieferantProdukt = 1009,
        RekoTab = 1011,
        Scanner = 1012,
        Service = Lieferschein,
        Warengruppe = 1015,
    }
}
