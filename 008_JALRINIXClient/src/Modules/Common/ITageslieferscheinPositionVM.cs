/*
 * Combines IIdentifyVM and IPositionVM into a position contract linked to a TageslieferscheinVM
 * twice: Tageslieferschein read-only and TageslieferscheinFull settable. It carries release and
 * match flags, search texts, expected, matched and difference values, status and Freigabe, nearly
 * all read-only. EditedWhileFilterActive is redeclared with the same get/set shape as in
 * IIdentifyVM, so one implementing property covers both; unlike IRechnungPositionVM, Status,
 * Freigabe and Matches_Wert have no setter here.
 */
using System;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Rechnungskontrolle;

using JALRINIX.Common;

namespace JALRINIX.Client.Modules.Common
{
    public interface ITageslieferscheinPositionVM : IIdentifyVM , IPositionVM
    {

        int Id { get; }


        bool Freigegeben { get; }

        DateTime? FreigegebenAm { get; set; }

        bool Match_Freigegeben { get; }

        bool IstZuschlag { get; }

        bool IstDifferenz { get; }

        TageslieferscheinVM Tageslieferschein { get; }

        TageslieferscheinVM TageslieferscheinFull { get; set; }
        bool DidMatchTageslieferschein { get; }
        bool EvidenzAngelegt { get; }

        // suchtext auf Positionebene
        string SuchtextPosition { get; }
        // Damit FilterUpdate (Neufilterung nach Anlegen, löschen der Suchttexte) gehen muß die set-Methode existieren
        string SuchtextKopf { get; set; }
        bool IstManuelleEvidenzPosition { get; }

        string Suchtext { get; }

        bool Status_NochEtwasZuErledigen { get; }

        bool EditedWhileFilterActive { get; set; }

        long Belegnummer_Sort { get; }

        RechnungskontrolleCommon.BelegStatus Status { get; }
        DateTime Belegdatum { get; }
        decimal? Expected_Wert { get; }
        decimal? Matches_Wert { get; }
        decimal? Diff_Wert { get; }
        string Vereinbarung { get; }
        string BemerkungBeide { get; }

        RechnungskontrolleCommon.FreigabeStatus Freigabe { get; }

        bool EigeneDokumenteVorhanden { get; }
        bool ShowDokumentStatusSymbol { get; }


    }

}
