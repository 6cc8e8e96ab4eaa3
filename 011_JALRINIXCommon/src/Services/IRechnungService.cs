using System;
using System.Collections.Generic;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service für die Verwaltung von Rechnungen.
    /// </summary>
    public interface IRechnungService
    {
        /// <summary>
        /// Matcht alle noch nicht gematchten Rechnungen.
        /// </summary>
        /// <returns>true, wenn Änderungen vorgenommen wurden; false sonst</returns>
        bool PerformMatching();

        /// <summary>
        /// nurFreigegeben defaults to false; passing null presumably drops the release filter.
        /// </summary>
        IEnumerable<IRechnungPoco> Find(ArchiveNodePoco rekoLieferant, bool? nurFreigegeben = false,
            DateTime? vonDatum = null, DateTime? bisDatum = null, bool? nurMitDiff = null);

        /// <summary>
        /// bestimmte Anzahl aller offenen Rechnungen gruppiert nach <see cref="RekkoLieferant"/> abfragen.
        /// wenn als Parameter ein <see cref="RekoLieferant"/> mitgegeben wurde, nur für diesen Lieferanten.
        /// </summary>
        /// <param name="rekoLieferant"></param>
        ICollection<(ArchiveNodePoco, VariantValue<RechnungTyp, TageslieferscheinTyp>, int)> CountOffene(
            ArchiveNodePoco rekoLieferant = null);

        /// <summary>
        /// Lädt die Rechnung.
        /// </summary>
        /// <param name="primaryKey"></param>
        RechnungPoco FindByPkEager(RechnungPoco primaryKey);

        ICollection<RechnungPoco> FindByPkEager(ICollection<RechnungPoco> primaryKeys);

        void FillBelegkette(
            BelegketteCache belegkette,
            IRechnungPoco[] startBelege);

        (ICollection<TageslieferscheinPoco> tageslieferscheinPocos, ICollection<GutschriftPoco> gutschriftPocos) FindVorgaenger(
            ICollection<RechnungPoco> primaryKeys);

        void UpdateBemerkung(RechnungPoco poco);

        /// <summary>
        /// Every release method takes matchInfo by reference and adds to it, so one instance can
        /// collect results across calls.
        /// </summary>
        void FreigebenLieferscheinIstRechnung(TageslieferscheinPoco erwRechnung, RechnungPoco rechnung, UserPoco user,
            ref MatchingRequiredInfo matchInfo);
        RechnungPoco Freigeben(RechnungPoco poco, UserPoco loggedInUser,
            ref MatchingRequiredInfo matchInfo);

        /// <summary>
        /// Releases individual lines and returns the set of invoices they belong to.
        /// </summary>
        ISet<IRechnungPoco> Freigeben(ICollection<IRechnungPositionPoco> positionen, UserPoco user,
            ref MatchingRequiredInfo matchInfo);

        /// <summary>
        /// Releases invoices together with the two groups of daily delivery notes in one call.
        /// </summary>
        void SammelFreigeben(IEnumerable<RechnungPoco> pocos,
            IEnumerable<TageslieferscheinPoco> tlEr,
            IEnumerable<TageslieferscheinPoco> tlErw,
            UserPoco user,
            ref MatchingRequiredInfo matchInfo);

        /// <summary>
        /// Undoing a release can return further linked invoices; see
        /// FindZusammenhaengendeBelegeFreigabeAufheben.
        /// </summary>
        RechnungPoco FreigabeAufheben(RechnungPoco rechnungPoco,
            ref MatchingRequiredInfo matchInfo);

        ISet<IRechnungPoco> FreigabeAufheben(ICollection<IRechnungPoco> rechnungen,
            ref MatchingRequiredInfo matchInfo);

        ISet<IRechnungPoco> FreigabeAufheben(ICollection<IRechnungPositionPoco> positionen,
            ref MatchingRequiredInfo matchInfo);

        (ISet<RechnungPoco>, ISet<TageslieferscheinPoco>) FindZusammenhaengendeBelegeFreigabeAufheben(
            ICollection<IRechnungPoco> rechnungPocos, bool includePositionen = false);
        /// <summary>
        /// Soll für die Rechnung der StornoBeleg für das Storno sein
        /// </summary>
        /// <param name="zu"></param>
        /// <returns></returns>
        RechnungPoco GetStornoBelegZu(RechnungPoco rechnung);


        #region Import

        /// <summary>
        /// Reacts to newly imported documents so the invoice side stays in step.
        /// </summary>
        void HandleReceivedTageslieferschein(TageslieferscheinPoco tageslieferscheinPoco);

        void HandleReceivedGuLa(GutschriftPoco gutschriftPoco);
        #endregion
         

        /// <summary>
        /// Keeps the invoice in step with its BelegPoco; forBelegRelocation marks a delete during a
        /// move.
        /// </summary>
        RechnungPoco CreateRechnungForBeleg(BelegPoco beleg);

        void UpdateRechnungForBeleg(BelegPoco beleg);

        void DeleteRechnungForBeleg(BelegPoco beleg, bool forBelegRelocation);
    }
}
