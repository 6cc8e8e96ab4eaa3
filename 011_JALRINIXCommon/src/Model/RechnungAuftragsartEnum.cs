namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Die WAWI-Auftragsarten, soweit uns derzeit bekannt...
    /// </summary>
    public enum RechnungAuftragsartEnum
    {
        /// <summary>
        /// Unknown is zero, so an order type that is not recognised stays at zero.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Direktbelieferung durch den Hersteller.
        /// </summary>
        ZTA1 = 1,

        /// <summary>
        /// Sammelbestellung, die Ware kommt auf Lager.
        /// </summary>
        ZSE1 = 2,

        /// <summary>
        /// Rücksendungen.
        /// </summary>
        ZFRB = 3,

        /// <summary>
        /// Tarif UWG-Medikamente
        /// </summary>
        ZTUW = 4,

        /// <summary>
        /// Tarif Arzneispezialitäten
        /// </summary>
        ZTAS = 5,

        /// <summary>
        /// Bestellungen zum Pauschalpreis, die Ware kommt auf Lager.
        /// </summary>
        ZBP = 6,

        /// <summary>
        /// From here the values keep counting on by one. L, D and A are only for credit notes, and
        /// their one-letter names stand as they are.
        /// </summary>
        ZTA4 = 7,

        // Merkzettel, der einen eigenen Nummernkreis hat.
        ZTS2 = 8,

        // zusätzliche Auftragsarten für Rechnungstyp Gutschrift
        /// <summary>
        /// Gutschrift für Rechnung
        /// </summary>
        L = 9,

        /// <summary>
        /// Gutschrift für Alpha
        /// </summary>
        D = 10,

        /// <summary>
        /// Warengutschrift siehe WAWI TA - eigene Gutschrift
        /// </summary>
        A = 11,
        Nicht_gesetzt = Unknown,
        Express = 12,
        Hkp = 1000,
    }
}
