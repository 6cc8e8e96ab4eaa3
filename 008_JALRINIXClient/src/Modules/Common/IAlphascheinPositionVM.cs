/*
 * Declares the members a position view model exposes: search texts, two AlphascheinVM header
 * views, quantities, values and prices each in an own, matched and difference form, plus display
 * strings and match tooltip content. Only SuchtextKopf, Suchtext, Bezeichnung and Status have
 * setters; every other member is read-only.
 */
using JALRINIX.Common.Model.Poco;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Rechnungskontrolle;

using JALRINIX.Common;

namespace JALRINIX.Client.Modules.Common
{
    public interface IAlphascheinPositionVM
    {

        string SuchtextPosition { get; }

        /// <summary>
        /// Damit FilterUpdate (Neufilterung nach Anlegen, löschen der Suchttexte) gehen muß die set-Methode existieren
        /// </summary>
        string SuchtextKopf { get; set; }

        AlphascheinVM Kopf { get; }
        AlphascheinVM KopfFull { get; }
        bool IstZuschlag { get; }

        string Suchtext { get; set; }

        bool Status_NochEtwasZuErledigen { get; }

        bool EditedWhileFilterActive { get; }

        decimal PosNrSort { get; }
        bool IsMergedManually { get; }

        string Bezeichnung { get; set; }
        RechnungskontrolleCommon.BelegStatus Status { get; set; }


        /// <summary>
        /// Quantities are non-nullable decimals, so a missing quantity reads as zero.
        /// </summary>
        decimal Menge { get; }
        decimal Matches_Menge { get; }
        decimal Diff_Menge { get; }


        /// <summary>
        /// Values are nullable, unlike the quantity trio, so an absent value stays distinguishable
        /// from zero.
        /// </summary>
        decimal? Expected_Wert { get; }
        decimal? Matches_Wert { get; }
        decimal? Diff_Wert { get; }


        decimal NettoPreis { get; }
        decimal Matches_Preis { get; }
        decimal AVPDisplay { get; }
        string Typ { get; }
        string Code { get; }

        string KisteFormatted { get; }
        string ChargeDisplayed { get; }
        string Matches_Charge { get; }
        string BemerkungBeide { get; }
        MatchInfoTooltipContent MatchingInformation { get; }

    }

}
