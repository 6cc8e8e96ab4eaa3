/*
 * Settable PZN, Bestellnummer and Bezeichnung strings shared by SAP and WaWi types.
 */
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco {
   public interface IRueckstandSapWaWi {
      string PZN { get; set; }
      string Bestellnummer { get; set; }
      string Bezeichnung { get; set; }
   }
}
