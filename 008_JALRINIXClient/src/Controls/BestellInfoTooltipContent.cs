/*
 * Plain data holders for an order-info tooltip: a class with a headline, extra text and two entry
 * lists, plus two structs whose values are fixed by their constructors.
 */
using System.Collections.Generic;

namespace JALRINIX.Client.Controls
{
    public class BestellInfoTooltipContent
    {
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<BestellInfoTooltipEntry> TooltipEntries { get; set; }

        public List<AlternativenInfoTooltipEntry> AlternativenInfoTooltipEntries { get; set; }

        public string HeadlineText { get; set; }

        public string AdditionalInfoText { get; set; }
    }

    /// <summary>
    /// The get-only properties are set only in the constructor, so an entry cannot change after
    /// creation; a default instance has null strings and zero Menge.
    /// </summary>
    public struct BestellInfoTooltipEntry
    {
        public string Datum { get; }

        public string Lieferant { get; }

        public int Menge { get; }

        public BestellInfoTooltipEntry(string datum, string lieferant, int menge)
        {
            Datum = datum;
            Lieferant = lieferant;
            Menge = menge;
        }
    }

    public struct AlternativenInfoTooltipEntry
    {
        public int PZN { get; }

        public string Bezeichnung { get; }

        public int Menge { get; }

        public AlternativenInfoTooltipEntry(int pzn, string bezeichnung, int menge)
        {
            PZN = pzn;
            Bezeichnung = bezeichnung;
            Menge = menge;
        }
    }
}
