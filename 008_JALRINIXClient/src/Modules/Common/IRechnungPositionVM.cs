/*
 * Combines IFreigabeVM and IPositionVM into a position contract with a settable reference to its
 * full IRechnungVM, the underlying IRechnungPositionPoco, search texts, matching and difference
 * flags, expected, matched and difference values, and Freigabe status. Several members repeat ones
 * from the base interfaces with the same shape, such as Status and ShowDokumentStatusSymbol, so
 * one public property in an implementing class satisfies both declarations.
 */
using System;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Rechnungskontrolle;


using JALRINIX.Common;
using JALRINIX.Common.Model;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Common
{
    public interface IRechnungPositionVM : IFreigabeVM, IPositionVM
    {
        IRechnungVM RechnungFull { get; set; }

        // suchtext auf Positionebene
        string SuchtextPosition { get; }
        // Damit FilterUpdate (Neufilterung nach Anlegen, löschen der Suchttexte) gehen muß die set-Methode existieren
        string SuchtextKopf { get; set; }

        // wenn true, Anzeige von Match_* anstelle von Expected_*
        bool Match_Freigegeben { get; }

        IRechnungPositionPoco RechnungPositionPoco { get; }

        bool DidMatchRechnung { get; }
        bool IstDifferenz { get; }
        bool IstDifferenzBuchungsdaten { get; }
        decimal Wert { get; }
        string Suchtext { get; }

        bool Status_NochEtwasZuErledigen { get; }
        
        bool EditedWhileFilterActive { get; set; }

        bool RechnungPositionsMarker { get; }

        string BelegnummerText { get; }

        RechnungskontrolleCommon.BelegStatus Status { get; set; }
        DateTime Belegdatum { get; set; }
        decimal? Expected_Wert { get; }
        /// <summary>
        /// Matches_Wert is settable here, while Expected_Wert and Diff_Wert stay read-only.
        /// </summary>
        decimal? Matches_Wert { get; set; }
        decimal? Diff_Wert { get; }
        string Vereinbarung { get; }
        string BemerkungBeide { get; }

        RechnungskontrolleCommon.FreigabeStatus Freigabe { get; set; }

        bool IstManuelleEvidenzPosition { get; }
        bool ShowDokumentStatusSymbol { get; }


    }

}
