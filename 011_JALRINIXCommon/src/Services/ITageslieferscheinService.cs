/*
 * Declares the service contract for Tageslieferschein documents. It covers matching them against
 * Alphascheine, loading them eagerly by key, filtered search, counting open ones, and walking the
 * document chain to predecessors and successors. It also covers release and release reversal, and
 * keeping a Sammellieferschein per Beleg up to date. The release and reversal methods take
 * MatchingRequiredInfo by ref, so a caller can pass one instance through several calls and read
 * whatever they assign to it.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Services
{
    public interface ITageslieferscheinService
    {
        /// <summary>
        /// Perform matching between Tageslieferscheinen and their Alphascheine.
        /// </summary>
        /// <returns>False if there are no matches at all, true if we found at least one</returns>
        bool PerformMatching();

        /// <summary>
        /// The key is given as a TageslieferscheinPoco, not as a bare id; the overload below loads
        /// several at once.
        /// </summary>
        TageslieferscheinPoco FindByPkEager(TageslieferscheinPoco primaryKey);

        ICollection<TageslieferscheinPoco> FindByPkEager(ICollection<TageslieferscheinPoco> primaryKeys);

        /// <summary>
        /// Only freigegeben has a non-null default (false); typen, von, bis and nurMitDifferenzen
        /// default to null.
        /// </summary>
        IEnumerable<TageslieferscheinPoco> Find(ArchiveNodePoco rekoLieferant,
            // in
            TageslieferscheinTyp[] typen = null,
            bool? freigegeben = false,
            System.DateTime? von = default(System.DateTime?),
            System.DateTime? bis = default(System.DateTime?),
            bool? nurMitDifferenzen = default(bool?)
        );

        /// <summary>
        /// Returns one tuple per (rekoLieferant, typ) pair with its count; rekoLieferant may be
        /// omitted, as it defaults to null.
        /// </summary>
        ICollection<(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp typ, int anzahl)>
            CountOffene(ArchiveNodePoco rekoLieferant = null);

        /// <summary>
        /// belegkette is an ordinary reference parameter, not a C# out parameter, so the caller
        /// creates the cache instance that gets filled.
        /// </summary>
        void FillBelegkette(
            // out
            BelegketteCache belegkette,
            // in
            TageslieferscheinPoco[] startBelege);

        ICollection<RechnungPoco> FindNachfolger(ICollection<TageslieferscheinPoco> primaryKeys);

        ICollection<AlphascheinPoco> FindVorgaenger(ICollection<TageslieferscheinPoco> primaryKeys);

        void UpdateBemerkung(TageslieferscheinPoco poco);
        IEnumerable<EvidenzPoco> GetEvidenzen(TageslieferscheinPoco poco);
        /// <summary>
        /// The agenda entries created by the update come back through the out parameter
        /// AgendaErstellt.
        /// </summary>
        void UpdateEvidenzen(TageslieferscheinPoco poco, List<EvidenzPoco> list, out IEnumerable<AgendaPoco> AgendaErstellt);
        TageslieferscheinPoco Freigeben(TageslieferscheinPoco poco, UserPoco loggedInUser, bool forErwRechnung, ref MatchingRequiredInfo matchInfo);

        /// <summary>
        /// Gibt alle Alphascheine frei, bei denen eine Tageslieferscheinkopf markiert ist (ProtokollPositionLink.Left is string).
        /// </summary>
        IEnumerable<AlphascheinPoco> Freigeben(
            // in
            IEnumerable<AlphascheinPoco> alphascheine,
            UserPoco loggedInUser,
            // out
            out IEnumerable<TageslieferscheinPoco> tageslieferscheinKopf,
            ref MatchingRequiredInfo matchInfo);

        void SammelFreigeben(
            // in
            IEnumerable<TageslieferscheinPoco> pocos, UserPoco user,
            ref MatchingRequiredInfo matchInfo);

        /// <summary>
        /// The Obsolete attribute marks every call with a warning; its message limits use to
        /// RechnungService. sammelFreigabeNummer is nullable.
        /// </summary>
        [System.Obsolete("Nicht obsolet, sollte aber nur im RechnungService verwendet werden.")]
        TageslieferscheinPoco UpdateFreigabeInternal(TageslieferscheinPoco tageslieferschein,
            // als-letzter-Schritt-Parameter
            System.DateTime? freigabeDatum, UserPoco freigegebenDurch,
            bool forErwRechnung, int? sammelFreigabeNummer, ref MatchingRequiredInfo matchInfo);

        /// <summary>
        /// The single overload returns one poco, while the collection overloads return an ISet,
        /// which holds each Tageslieferschein at most once.
        /// </summary>
        TageslieferscheinPoco FreigabeAufheben(TageslieferscheinPoco tageslieferscheinPoco, ref MatchingRequiredInfo matchInfo);
        ISet<TageslieferscheinPoco> FreigabeAufheben(ICollection<TageslieferscheinPoco> sammelLieferscheine, ref MatchingRequiredInfo matchInfo);
        ISet<TageslieferscheinPoco> FreigabeAufheben(ICollection<AlphascheinPoco> positionen, ref MatchingRequiredInfo matchInfo);
        List<RechnungPoco> FindFolgebelegeFreigabe(List<TageslieferscheinPoco> tageslieferscheine);
        (ISet<TageslieferscheinPoco> warenbegleitbelege, ISet<RechnungPoco> folgebelege, ISet<TageslieferscheinPoco> eingangsbelege)
            FindZusammenhaengendeBelegeFreigabeAufheben(ICollection<TageslieferscheinPoco> tageslieferscheine, bool includePositionen = false);

        /// <summary>
        /// Returns the counter document
        /// </summary>
        TageslieferscheinPoco GetStornoBelegZu(TageslieferscheinPoco tageslieferschein);
        /// <summary>
        /// The methods below react to Alphaschein receipt and split, and create, update or delete
        /// the Sammellieferschein tied to a Beleg; delete takes a forBelegRelocation flag.
        /// </summary>
        void HandleReceivedAlphaschein(AlphascheinPoco alph);
        void HandleAlphascheinSplit(AlphascheinPoco alph);
        TageslieferscheinPoco CreateSammellieferscheinForBeleg(BelegPoco beleg);
        void UpdateSammellieferscheinForBeleg(BelegPoco beleg);
        void DeleteSammellieferscheinForBeleg(BelegPoco beleg, bool forBelegRelocation);
    }
}
