using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Creates balancing positions when header totals and position sums differ, and checks
    /// documents for tax segmentation and booking differences.
    /// </summary>
    public interface ISAPRechnungskontrolleImportService
    {

        /// <summary>
        /// Occurs when the element is added, when the TaxSegmentation module is on.
        /// </summary>
        AlphascheinPositionPoco CreateDifferenzPosition(AlphascheinPoco kopf, decimal kopfWert, decimal wertSummePositionen);
        /// <summary>
        /// The difference is derived from wertSummePositionen against the header; e.g. header
        /// 100.00 and position sum 97.50 leave 2.50 to balance.
        /// </summary>
        AlphascheinPoco CreateDifferenzPosition(TageslieferscheinPoco kopf, decimal wertSummePositionen);
       /// <summary>
       /// Occurs when the element is added, when the TaxSegmentation module is on.
       /// </summary>
        TageslieferscheinPoco CreateDifferenzPosition(RechnungPoco kopf, decimal wertSummePositionen);

        /// <summary>
        /// Occurs when the element is added, when the TaxSegmentation module is off.
        /// </summary>
        AlphascheinPositionPoco CreateDifferenzBuchungsdatenPosition(AlphascheinPoco kopf);
        /// <summary>
        /// Occurs when the element is added, when the TaxSegmentation module is off.
        /// </summary>
        AlphascheinPositionPoco CreateDifferenzBuchungsdatenPosition(GutschriftPoco kopf);
        /// <summary>
        /// Occurs when the element is added, when the TaxSegmentation module is off.
        /// </summary>
        TageslieferscheinPoco CreateDifferenzBuchungsdatenPosition(RechnungPoco kopf);


        /// <summary>
        /// Occurs when the element is added, when the TaxSegmentation module is off.
        /// </summary>
        AlphascheinPoco CreateDifferenzBuchungsdatenPosition(TageslieferscheinPoco kopf);

        /// <summary>
        /// interne vereinbarte Annahme (final bei Fixes 12.2.23-13.2.23): Wenn im Elternbeleg  keine Belegsumme des Typs Buchungssumme vorliegt, werden alle Elemente als Validierungsfehler angesehen und der Beleg wird nicht, von der unten stehenden Prüfungen (HatTaxSegmentation + IstDifferenzBuchungsdaten) betroffen.
        /// </summary>
        (bool hatTaxSegmentation, string buchungsTaxSegmentationError) HatKeineTaxSegmentation(List<BelegSummenPoco> belegsummen, IRekoElement beleg, bool isFunktionsRabatt);

        /// <summary>
        /// interne vereinbarte Annahme (final bei Fixes 12.2.23-13.2.23): Wenn im Elternbeleg  keine Belegsumme des Typs Buchungssumme vorliegt, werden alle Elemente als Validierungsfehler angesehen und der Beleg wird nicht, von der unten stehenden Prüfungen (HatTaxSegmentation + IstDifferenzBuchungsdaten) betroffen.
        /// </summary>
        (bool ergebnis, string text) IstDifferenzBuchungsdaten(List<BelegSummenPoco> belegsummen, IRekoElement beleg, bool isFunktionsRabatt);
        (bool ergebnis, string text) IstKopfWerteInkonsistent(IRekoElement beleg);
    }
}
