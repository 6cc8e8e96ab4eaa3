/*
 * Alphaschein service covering matching against goods receipts and Evidenz entries, release and
 * undoing release for whole notes, positions or batches, lookups of open and related documents,
 * and a Lieferschein replacement for a BelegPoco. Several release methods take
 * MatchingRequiredInfo by ref, so one object threads through consecutive calls. Evidenz lookups
 * for a position return an EvidenzNotPossible reason beside the result. The split methods validate
 * a part, process stored parts and build a system remark.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services {

   public interface IAlphascheinService {
      /// <summary>
      /// Returns a bool, whereas PerformWareneingangAndEvidenzMatching returns nothing, so only
      /// this variant reports an outcome.
      /// </summary>
      bool PerformWareneingangMatching();
      void PerformWareneingangAndEvidenzMatching();
      (List<EvidenzPoco> matchingList, EvidenzNotPossible reason) GetEvidenzen(AlphascheinPositionPoco alphascheinPositionPoco, ArchiveNodePoco rekoLieferant);
      List<EvidenzPoco>                            GetEvidenzen(AlphascheinPoco alphascheinPoco);
      (EvidenzPoco matchingList, EvidenzNotPossible reason) GetEvidenzVorschlag(AlphascheinPositionPoco alphascheinPositionPoco, ArchiveNodePoco rekoLieferant);
      decimal                                      GetSummeZuschlaege(AlphascheinPositionPoco poco);
      (List<EvidenzPoco> matchingList, EvidenzNotPossible reason) ModifyEvidenzVorschlag(AlphascheinPositionPoco alphascheinPositionPoco, List<EvidenzPoco> evidenzen, ArchiveNodePoco rekoLieferant);
      /// <summary>
      /// Both overloads report created agenda entries through an out parameter. The position
      /// overload also returns a position and an out flag, newPositionsEligibleForMatching, that
      /// the caller must receive, even if only as a discard.
      /// </summary>
      AlphascheinPositionPoco                      UpdateEvidenzen(
         ArchiveNodePoco         rekoLieferant,
         AlphascheinPositionPoco alphascheinPosition, 
         List<EvidenzPoco>       evidenzen, 
         out bool newPositionsEligibleForMatching,
         out IEnumerable<AgendaPoco> AgendaErstellt);
      void UpdateEvidenzen(
         AlphascheinPoco          alphaschein,
         List<EvidenzPoco> evidenzen,
         out IEnumerable<AgendaPoco> AgendaErstellt);
      void                                         UpdateBemerkung(AlphascheinPoco alphaschein);
      void                                         UpdateBemerkung(AlphascheinPositionPoco position);
      void                                         UpdateAlphascheinPosition(AlphascheinPositionPoco poco);
      /// <summary>
      /// preview defaults to false; menge and createPosBelow must always be given, and the affected
      /// positions come back as a list.
      /// </summary>
      List<AlphascheinPositionPoco>                VerschiebeWareneingang(AlphascheinPositionPoco von, AlphascheinPositionPoco nach, int menge, bool createPosBelow, bool preview = false);
      AlphascheinPositionPoco                      FindManualMatch(AlphascheinPositionPoco pos, List<AlphascheinPositionPoco> list);
      bool                                         CanMatchManually(AlphascheinPositionPoco pos1, AlphascheinPositionPoco pos2);
      /// <summary>
      /// SammelFreigeben, both Freigeben overloads and all three FreigabeAufheben overloads take
      /// MatchingRequiredInfo by ref, so the implementation can update or replace the caller's
      /// variable. Pass the same variable along a call sequence.
      /// </summary>
      void                                         SammelFreigeben(IEnumerable<AlphascheinPoco> pocos, UserPoco user, ref MatchingRequiredInfo matchInfo);
      AlphascheinPoco                              Freigeben(AlphascheinPoco alphaschein, UserPoco user, ref MatchingRequiredInfo matchInfo);
      /// <summary>
      /// Also returns, through out, the AlphascheinPoco notes reported as autoFreigegeben.
      /// </summary>
      IEnumerable<AlphascheinPositionPoco>         Freigeben(IEnumerable<AlphascheinPositionPoco> alphascheinPosList, UserPoco user, out IEnumerable<AlphascheinPoco> autoFreigegeben, ref MatchingRequiredInfo matchInfo);
      AlphascheinPoco FreigabeAufheben(AlphascheinPoco alphaschein, ref MatchingRequiredInfo matchInfo);
      ISet<AlphascheinPoco> FreigabeAufheben(ICollection<AlphascheinPoco> lieferscheine, ref MatchingRequiredInfo matchInfo);
      ISet<AlphascheinPoco> FreigabeAufheben(ICollection<AlphascheinPositionPoco> positionen, ref MatchingRequiredInfo matchInfo);
      (List<TageslieferscheinPoco> tagesLiFoundInWA, List<RechnungPoco> rechFoundInWA) FindFolgebelegeFreigabe(List<AlphascheinPoco> alphascheine);
      (ISet<AlphascheinPoco> alphaScheine, 
       ISet<TageslieferscheinPoco> tageslieferscheine, 
       ISet<RechnungPoco>        rechnungen,
       ISet<TageslieferscheinPoco> tagesLiFoundInWA) FindZusammenhaengendeBelegeFreigabeAufheben(ICollection<AlphascheinPoco> tageslieferscheine, bool includePositionen = false);
      /// <summary>
      /// All filters are optional. A call with only rekoLieferant uses typen null, freigegeben
      /// false, and null for von, bis and nurMitDifferenzen.
      /// </summary>
      IEnumerable<AlphascheinPoco> FindOffene(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen = null, bool? freigegeben = false, DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null);
      /// <summary>
      /// rekoLieferant defaults to null; each tuple carries a node, a type and a count.
      /// </summary>
      ICollection<(ArchiveNodePoco rl, AlphascheinTyp at, int count)> CountOffene(ArchiveNodePoco rekoLieferant = null);
      AlphascheinPoco FindByPkEager(AlphascheinPoco primaryKey);
      ICollection<AlphascheinPoco> FindByPkEager(ICollection<AlphascheinPoco> primaryKeys);
      AlphascheinPoco      FindByGutschrift(GutschriftPoco poco);
      List<AlphascheinPositionPoco>                FindPositionenByKopf(AlphascheinPoco poco);
      void                                         FillBelegkette(BelegketteCache belegkette, AlphascheinPoco[] startBelege);
      (ICollection<TageslieferscheinPoco> tagesLiFoundInWA, ICollection<TageslieferscheinPoco> tagesLiFoundInRE) FindNachfolger(ICollection<AlphascheinPoco> primaryKeys);
      List<AlphaPosMatchInformation> GetMatchingInformation(AlphascheinPositionPoco pos);
      Dictionary<AlphascheinPositionPoco, List<AlphaPosMatchInformation>> GetMatchingInformation(List<AlphascheinPositionPoco> alphaPositionen);
      // Lieferscheinersetzung für neue Belege (ohne Lieferschein)
      AlphascheinPoco CreateLieferscheinForBeleg(BelegPoco beleg);
      void UpdateLieferscheinForBeleg(BelegPoco beleg);
      /// <summary>
      /// forBelegRelocation has no default, so every caller must state it.
      /// </summary>
      void DeleteLieferscheinForBeleg(BelegPoco beleg, bool forBelegRelocation);
      // Lieferscheinersetzung für neue Belege (ohne Lieferschein)
      void ValidateLieferscheinSplitAendern(AlphascheinPoco teil, ArchiveTreeModel treeModel);

      /// <summary>
      /// Soll nach dem Speichern der <para>teile</para> bei Erfolg aufgerufen werden.
      /// </summary>
      void ProcessLieferscheinSplit(AlphascheinPoco quelle, ICollection<AlphascheinPoco> teile, ICollection<AlphascheinPoco> geloeschteTeile, UserPoco freigegebenVon, ArchiveTreeModel treeModel);
      /// <summary>
      /// Überprüft, ob überhaupt Handlungsbedarf besteht, vor dem Löschen des letzten Splitlieferscheins
      /// </summary>
      ICollection<AlphascheinPoco> GetSplitLieferscheineFor(AlphascheinPoco quelle);
      string GetSplitSystembemerkung(AlphascheinPoco alpha, ArchiveTreeModel treeModel);
   }
}
