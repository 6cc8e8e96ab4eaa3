/*
 * Describes an in-memory data source that exposes one List per poco type, covering receipts,
 * invoices, returns, agenda, recalls, backlogs, promotions, contracts and settings. For the
 * promotions area it also exposes a lookup dictionary and a nullable date. Load and Persist take
 * no arguments, so an implementation works only on its own backing store and these lists. A few
 * operations act on the held data directly: splitting goods-receipt positions with a passed-in
 * IWareneingangService, and writing alternatives and favourites to a destination.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory {
   public interface IMemorySource {
      /// <summary>
      /// Every collection here is a get-only List property, so the reference cannot be replaced
      /// through the interface, but callers can still add, remove or edit items in place, and every
      /// holder of the same list sees those changes.
      /// </summary>
      List<AlphascheinMatchPoco>          AlphascheinMatchPocos          { get; }
      List<AlphascheinPoco>               AlphascheinPocos               { get; }
      List<AlphascheinPositionPoco>       AlphascheinPositionPocos       { get; }
      List<AlphascheinPositionZuschlagPoco> AlphascheinPositionZuschlagPocos { get; }
      List<WareneingangPoco>              WareneingangPocos              { get; }
      List<WareneingangPositionPoco>      WareneingangPositionPocos      { get; }
      List<TageslieferscheinPoco>         TageslieferscheinPocos         { get; }
      List<TageslieferscheinMatchPoco>    TageslieferscheinMatchPocos    { get; }
      List<RechnungPoco>                  RechnungPocos                  { get; }
      List<RechnungMatchPoco>             RechnungMatchPocos             { get; }
      List<RetourePoco>                   RetourenPocos                  { get; }
      List<EvidenzPoco>                   EvidenzPocos                   { get; }
      List<EvidenzMatchPoco>              EvidenzMatchPocos              { get; }
      List<EinstellungenPoco>             EinstellungenPocos             { get; }
      List<GutschriftPoco>                GutschriftPocos                { get; }
      List<AgendaPoco>                    AgendaPocos                    { get; }
      List<RueckrufPoco>                  RueckrufPocos                  { get; }
      List<RueckrufChargePoco>            RueckrufChargePocos            { get; }
      List<RueckstandSAPPoco>             RueckstandSAPPocos             { get; }
      List<RueckstandSAPInfoPoco>         RueckstandSAPInfoPocos         { get; }
      List<RueckstandWaWiPoco>            RueckstandWaWiPocos            { get; }
      List<RueckstandSessionPoco>         RueckstandSessionPocos         { get; }
      List<RueckstandKopfPoco>            RueckstandKopfPocos            { get; }
      List<ArtikelNachfragePoco>          ArtikelNachfragePocos          { get; }
      List<FibuExportBelegPoco>           FibuExportBelegPocos           { get; }
      List<BelegSummenPoco>               BelegSummenPocos               { get; }
      List<AktionenSessionPoco>           AktionenSessionPocos           { get; }
      List<KonditionPoco>                 KonditionPocos                 { get; }
      List<KonditionStaffelPoco>          KonditionStaffelPocos          { get; }
      List<KontraktPoco>                  KontraktPocos                  { get; }
      List<KontraktPositionPoco>          KontraktPositionPocos          { get; }
      List<MischgruppePoco>               MischgruppePocos               { get; }


      void Load();
      void Persist();
      /// <summary>
      /// The goods-receipt service is supplied on each call rather than held by the source, so the
      /// caller decides which service instance the split uses.
      /// </summary>
      void SplitPositionenMitMixedNR(Services.IWareneingangService wareneingangService);
      /// <summary>
      /// isDatendienstExport defaults to false, so a call that passes only destPath gets the
      /// non-Datendienst behaviour; WriteFavoriten has the same optional flag.
      /// </summary>
      void WriteAlternativen(string destPath, bool isDatendienstExport = false);
      void WriteFavoriten(string        destPath, bool isDatendienstExport = false);
      /// <summary>
      /// Unlike WriteAlternativen and WriteFavoriten, this takes no destination path, so the
      /// implementation decides where it writes.
      /// </summary>
      void WriteFavAlt();
      List<FavoritenPoco> FavoritenPocos { get; }
      #region merkliste
      List<AbsatzstatistikPoco> AbsatzstatistikPocos { get; }
      #endregion merkliste
      #region aktionen
      List<AktionenBestellInfoPoco>                                               AktionenBestellInfoPocos           { get; }
      /// <summary>
      /// Each int key maps to a tuple with the named fields ProdINGROS and
      /// PreisGueltigInGruppenkonditionen, so callers read them by name. A missing key has to be
      /// checked with TryGetValue or ContainsKey, because the indexer throws.
      /// </summary>
      Dictionary<int, (int ProdINGROS, bool PreisGueltigInGruppenkonditionen)>    AktionenLagerInfo                  { get; }
      List<AktionenProduktVerknuepfungPoco>                                       AktionenProduktVerknuepfungPocos   { get; }
      List<AktionenAlternativePoco>                                               AktionenAlternativePocos           { get; }
      List<AktionenAlternativeInSessionPoco>                                      AktionenAlternativeInSessionPocos  { get; }
      List<AktionenAuftragPoco>                                                   AktionenAuftragPocos               { get; }
      List<AktionenAuftragRabattPoco>                                             AktionenAuftragRabattPocos         { get; }
      /// <summary>
      /// Nullable, so readers must handle the case where no date is present.
      /// </summary>
      DateTime?                                                                   AktionenHeuteConfig                { get; }
      #endregion aktionen
      List<ArchiveNodePoco> ArchiveNodePocos { get; }
      List<RekoLieferantConfigPoco>     RekoLieferantConfigPocos     { get; }
      List<RekoLieferantConfigNamePoco> RekoLieferantConfigNamePocos { get; }
      List<BelegPoco>                   BelegPocos                   { get; }
      List<SyncStatePoco>               SyncStatePocos               { get; }
   }
}
