/*
 * Looks up ArtikelDtoV1 data by position or int PZN, and answers Suchtgift checks for an article
 * or a position.
 */
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Common.Services {
   public interface IArtikelService {
      ArtikelDtoV1 FindOneErpInfoByKeyNullOnFailures(AlphascheinPositionPoco artikel);
      ArtikelDtoV1 FindOneErpInfoByKeyNullOnFailures(int pzn);
      bool IsSuchtgiftPos(AlphascheinPositionPoco alphaPos);
      bool IsSuchtgift(ArtikelDtoV1 artikel);
   }
}
