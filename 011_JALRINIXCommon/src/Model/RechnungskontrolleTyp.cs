namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Der Typ der Rechnungskontrolle (d.h. Implementierung der IRechnungskontrolle-Schnittstelle)
    /// </summary>
    public enum RechnungsKontrolleTyp
    {
        /// <summary>
        /// Manuelle Rechnungskontrolle (Standard)
        /// </summary>
        Manual = 1,

        /// <summary>
        /// SAP-Rechnungskontrolle
        /// </summary>
        SAP = 2,

        /// <summary>
        /// ePharmGH-Rechnungskontrolle
        /// </summary>
        ePharmGH = 3,
        Standard = Manual,
        HandelsRechnungObleza = SAP,
        GeHe = 4,
        HandelsRechnungHersteller = 5,
        DefaultPapierrechnung = 1000,
    }
}
