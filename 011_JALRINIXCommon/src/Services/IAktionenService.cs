/*
 * Promotion service built around AktionenSessionPoco. It fetches the active, prepared or newest
 * closed session, starts a new session from fresh data, loads a session into an AktionsModel, and
 * deletes a session cascading. Discount changes come back as RabattUpdate or RabattReplacement
 * values. Sorting helpers give a fixed display order for contract positions and mix groups. ERP
 * ordering, auto-export and manual fallback work on AgendaPoco entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.Common.Services {

   public interface IAktionenService {
      // SessionManagement
      AktionenSessionPoco GetActiveSession();
      AktionenSessionPoco GetPrepairedSession();
      AktionenSessionPoco GetNewestClosedSession();
      void                CloseSession(AktionenSessionPoco session);
      void UpdateSessionLadeschritt(AktionenSessionPoco session, SessionLadeschritt ladeschritt);

      // SessionData
      Task<List<AgendaPoco>> EnterSessionData(AktionenSessionPoco activeSession);
      AktionsModel GetFullDataFor(AktionenSessionPoco session);
      void DeleteAktionenSessionCascading(AktionenSessionPoco activeSession);

      // SessionHandling
      Task<(AktionenSessionPoco session, SyncActionSupportEnum? retPushCap)> StartNewWithFreshAktionenData(DateTime syncDate);

      // fixed sorting
      IOrderedEnumerable<KontraktPositionPoco> SortDefault(IEnumerable<KontraktPositionPoco> source);
      IOrderedEnumerable<MischgruppePoco>      SortDefault(IEnumerable<MischgruppePoco>      source);
      /// <summary>
      /// Verwende diese Methode um eine liste von KontraktPositionPoco und MischgruppePoco für deren Darstellung zu sortieren.
      /// Zur Verfügung gestellt, weil man sich auf IComparable nicht verlassen möchte.
      /// Es wird übergeben, mit welchem Accessor auf die KontraktPositionPoco bzw MischgruppenPoco zugegriffen wird
      /// </summary>
      IOrderedEnumerable<KpMgT> SortDefault<KpMgT>(IEnumerable<KpMgT> source) where KpMgT:class;
      /// <summary>
      /// Sorts any items by the KontraktPositionPoco or MischgruppePoco reached through accessor.
      /// The class constraint admits any reference type, so the compiler does not restrict KpMgT to
      /// those two pocos.
      /// </summary>
      IOrderedEnumerable<ItemT> SortDefault<ItemT,KpMgT>(IEnumerable<ItemT> source, Func<ItemT,KpMgT> accessor) where KpMgT:class;

      // ZuAenderungen
      IAktionenServiceData.RabattUpdate CalculateRabatt(AktionsModel aktionsModel);
      string DumpModel(AktionsModel aktionsModel);
      /// <summary>
      /// The mix-group overload also needs a distribution mode, sales statistics and the session
      /// alternatives. In both overloads storeInDB has no default, so every caller chooses whether
      /// to store.
      /// </summary>
      IAktionenServiceData.RabattReplacement UpdateRabatt(
         AktionsModel aktionsModel,
         KontraktPositionPoco position, 
         int newMenge, 
         UserPoco user, 
         bool  storeInDB);
      IAktionenServiceData.RabattReplacement UpdateRabatt(
         AktionsModel aktionsModel,
         MischgruppePoco mg,
         int newMenge,
         UserPoco user,
         IAktionenServiceData.MgOrderDistribution art,
         bool storeInDB,
         ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik,
         ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativenDictionary);

      /// <summary>
      /// Takes the RabattUpdate type that CalculateRabatt returns, so computing and applying a
      /// discount are separate calls.
      /// </summary>
      void ApplyUpdate(IAktionenServiceData.RabattUpdate update);

      /// <summary>
      /// Takes prebuilt immutable dictionaries keyed by int. The alternatives dictionary has the
      /// same parent-and-children shape that IAlternativenService.GetAlternativenInSession returns.
      /// </summary>
      void CalculateEkf(AktionenSessionPoco session, AktionsModel aktionsModel, EinstellungenAktionenPoco ekfEinstellungen, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, List<AktionenBestellInfoPoco>> bestellInfos, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativen);

      // Bestellungen
      List<AktionenBestellInfoPoco> GetBestellInfosBySession(AktionenSessionPoco session);
      void AgendaErpChangeToManual(AgendaPoco agenda);
      Task<ImmutableList<AgendaPoco>> AktionenBestellenERP(IEnumerable<AgendaPoco> aktionenPositionen, UserPoco userToSetErledigtVon);

      IEnumerable<AgendaPoco> FindAktionenToAutoExport();

      void SetSessionAbgelaufen(AktionenSessionPoco sessionPoco);

      List<AktionenProduktVerknuepfungPoco> GetProduktVerknuepfungen(AktionenSessionPoco session);
   }
}
