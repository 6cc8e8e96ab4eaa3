/*
 * Manages promotion alternatives in two scopes. Standard entries can be filtered by an optional
 * type and have group numbers and int-keyed warnings. Per-session entries come back as an
 * immutable dictionary from int to a parent with its children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model;

namespace JALRINIX.Common.Services {

   public interface IAlternativenService {
      // Standard
      List<AktionenAlternativePoco> GetAlternativen(AktionenAlternativeTyp? typ = null);
      bool UpdateAlternative(AktionenAlternativePoco poco);
      AktionenAlternativePoco InsertAlternative(AktionenAlternativePoco alternative);
      void DeleteAlternative(AktionenAlternativePoco alternative);
      int NeueGruppenNummer();
      Dictionary<int, string> CalculateWarnings();

      // In Session
      ImmutableDictionary<int,(AktionenAlternativeInSessionPoco, List<AktionenAlternativeInSessionPoco>)> GetAlternativenInSession(AktionenSessionPoco session);
      AktionenAlternativeInSessionPoco InsertAlternativeInSession(AktionenAlternativeInSessionPoco poco);
      bool UpdateAlternativeInSession(AktionenAlternativeInSessionPoco poco);
      /// <summary>
      /// Both month bounds are nullable, and one range is passed for the whole list.
      /// </summary>
      void UpdateSelectedMonthsForGroup(
         List<AktionenAlternativeInSessionPoco> alternativen, 
         DateTime?                              fromMonth, 
         DateTime?                              toMonth);
   }
}
