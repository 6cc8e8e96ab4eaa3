/*
 * Invoice position plus settable state: whether the received Matches_Wert was used, and the
 * already matched RechnungPoco.
 */
namespace JALRINIX.Common.Model.Poco {
   public interface ISammelRechnungPositionPoco : IRechnungPositionPoco {
      bool              ReceivedMatchesWertAlreadyUsed { get; set; }
      RechnungPoco      AlreadyMatchedSammelrechnung   { get; set;}
   }
}
