using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;

namespace JALRINIX.Contracts.ERP.Service.v5
{
  /// <summary>
  /// Backorder commands. Both take a list of entries together with the ERP user performing the
  /// change.
  /// </summary>
  [ServiceContract]
  public interface IWareneingangsServiceCommand
  {
    ///<summary>
    ///Erstellt neue Bestellungen von zu ungeplant abgebauten Bestellpositionen.
    ///<exception cref="ElementNotFoundException">Falls der Belegnummer/Vertreter nicht im System existiert.</exception>
    ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
    ///</summary>
    [OperationContract]
    [FaultContract(typeof(ElementNotFoundException))]
    [FaultContract(typeof(DataModificationException))]
    void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, string erpUserId);

    ///<summary>
    ///Aktualisiere BestellVorgang und BestellVorgangsPosition mit Mengen aus Rückstand.
    ///<exception cref="ElementNotFoundException">Falls der Belegnummer/Vertreter nicht im System existiert.</exception>
    ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
    ///</summary>
    [OperationContract]
    [FaultContract(typeof(ElementNotFoundException))]
    [FaultContract(typeof(DataModificationException))]
    void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId);
  }
}
