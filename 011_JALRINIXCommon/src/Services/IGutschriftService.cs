using System;
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service für Arbeit mit Gutschriften.
    /// </summary>
    public interface IGutschriftService
    {
        /// <summary>
        /// Matcht alle noch nicht gematchten Gutschriften und Lastschriften.
        /// </summary>
        /// <returns>true, wenn Änderungen vorgenommen wurden; false sonst</returns>
        bool PerformMatching();

        /// <summary>
        /// Credit notes and debit notes share one type and are told apart by GutschriftTyp.
        /// </summary>
        IEnumerable<GutschriftPoco> FindByTyp(GutschriftTyp typ);

        /// <summary>
        /// Gibt die im <paramref name="poco"/> geänderten Felder in die Datenbank.
        /// </summary>
        /// <param name="poco">mit den in alleFelder zu ändernden Werten</param>
        void UpdateGutschrift(GutschriftPoco poco);

        /// <param name="rekoLieferant"></param>
        /// <param name="von">Optionale Untergrenze für Gutschriftdatum</param>
        /// <param name="bis">Optionale Obergrenze für Gutschriftdatum</param>
        /// <param name="typen">Optionales Array zur Filterung nach Typen</param>
        /// <param name="freigegeben">Optionaler Filter: true, wenn bestätigt</param>
        IEnumerable<GutschriftPoco> FindGutschriften(
            ArchiveNodePoco rekoLieferant,
            bool? freigegeben,
            GutschriftTyp[] typen = null,
            DateTime? von = null,
            DateTime? bis = null);

        /// <summary>
        /// bestimmte Anzahl aller offenen Lieferscheine gruppiert nach <see cref="RekkoLieferant"/> abfragen.
        /// wenn als Parameter ein <see cref="RekoLieferant"/> mitgegeben wurde, nur für diesen Lieferanten.
        /// </summary>
        /// <param name="rekoLieferant"></param>
        /// <returns></returns>
        ICollection<(ArchiveNodePoco, GutschriftTyp, int)> CountOffene(ArchiveNodePoco rekoLieferant = null);

        /// <summary>
        /// siehe toplevelfunktion beschrieben
        /// </summary>
        /// <param name="alphaschein"></param>
        /// <returns></returns>
        GutschriftPoco FindByAlphascheinEager(AlphascheinPoco alphaschein);

        /// <summary>
        /// alphascheinPosPoco narrows the result to one delivery note line.
        /// </summary>
        IEnumerable<EvidenzPoco> GetEvidenzen(GutschriftPoco poco,
            AlphascheinPositionPoco alphascheinPosPoco = null);

        /// <summary>
        /// Aktualisiert die Evidenzen.
        /// Nach dem Aktualisieren ist der Informationsgehalt der Evidenzkette korrekt.
        /// </summary>
        /// <param name="poco">relevante GUla</param>
        /// <param name="list">Evidenzen zu dem <paramref name="poco"/></param>
        /// <param name="AgendaErstellt">Parameter zur Rückgabe</param>
        /// <param name="alphascheinPosPoco">Optionale Filterung</param>
        void UpdateEvidenzen(
            GutschriftPoco poco,
            List<EvidenzPoco> list,
            out IEnumerable<AgendaPoco> AgendaErstellt,
            AlphascheinPositionPoco alphascheinPosPoco = null);

        /// <summary>
        /// Finds invoices that follow the given credit notes, for releasing them together.
        /// </summary>
        List<RechnungPoco> FindFolgebelegeFreigabe(List<GutschriftPoco> gutschriften);

        (ISet<RechnungPoco>, ISet<TageslieferscheinPoco>) FindZusammenhaengendeBelegeFreigabeAufheben(
            ICollection<GutschriftPoco> gutschriften, bool includePositionen = false);

        GutschriftPoco FindByPk(GutschriftPoco gutschrift);

        /// <summary>
        /// Findet Gutschriften vorgänger von dem übergebenen Rechnungstyp zu dem selben Rekoliferanten.
        /// Soll für die Gutschrift bzw die Lastschrift der StornoBeleg für das Storno sein
        /// </summary>
        /// <param name="poco"></param>
        /// <param name="stornoTyp"></param>
        /// <returns></returns>
        GutschriftPoco FindStornoVorgaenger(GutschriftPoco poco);

        /// <summary>
        /// Finds the documents matching the given credit note; the result can hold several.
        /// </summary>
        ICollection<GutschriftPoco> FindMatch(GutschriftPoco gutschrift);

        ICollection<GutschriftPoco> FindByPkEager(ICollection<GutschriftPoco> primaryKeys);

        void FillBelegkette(
            BelegketteCache belegkette,
            GutschriftPoco[] startBelege);

        ICollection<RechnungPoco> FindNachfolger(ICollection<GutschriftPoco> primaryKeys);

        (ICollection<GutschriftPoco> gutschriften, ICollection<GutschriftPoco> lastschriften)
            SplitGutschriftenLastschriften(ICollection<GutschriftPoco> gesamt);

        /// <summary>
        ///  Soll für die Gutschrift bzw die Lastschrift der StornoBeleg für das Storno sein
        /// </summary>
        /// <param name="zu"></param>
        /// <returns></returns>
        GutschriftPoco GetStornoBelegZu(GutschriftPoco gutschrift);

        /// <summary>
        /// The ForBeleg methods keep the credit note in step with its BelegPoco; forBelegRelocation
        /// marks a delete that is part of a move.
        /// </summary>
        GutschriftPoco CreateGutschriftForBeleg(BelegPoco beleg, GutschriftTyp gutschriftTyp);

        void UpdateGutschriftForBeleg(BelegPoco beleg);

        void DeleteGutschriftForBeleg(BelegPoco beleg, bool forBelegRelocation);
    }
}
