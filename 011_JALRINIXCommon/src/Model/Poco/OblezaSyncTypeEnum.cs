/*
 * Sync types numbered one to seven. Each English name is an alias sharing a German member's value,
 * for example Deliveries equals Alphaschein, and Aktionen has no alias. ToString on such a value
 * may return either name.
 */
namespace JALRINIX.Common.Model.Poco {
   public enum OblezaSyncTypeEnum {
      Alphaschein                = 1,
      Rechnung                   = 2,
      Dokumente                  = 3,
      Rueckstaende               = 4,
      Rueckstaende_Absagen       = 5,
      Rueckrufe                  = 6,
      Aktionen                   = 7,
      Deliveries = Alphaschein,
      Invoice = Rechnung,
      ArchArchiveDocsDownload = Dokumente,
      Backorderupload = Rueckstaende,
      PendingBackorderCancelling = Rueckstaende_Absagen,
      BatchRecalls = Rueckrufe,
   }
}
