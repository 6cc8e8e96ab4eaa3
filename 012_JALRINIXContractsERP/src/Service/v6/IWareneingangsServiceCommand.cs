using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;

namespace JALRINIX.Contracts.ERP.Service.v6
{
  /// <summary>
  /// Repeats the v5 operations and adds ElementLockedException to both. Clients of this version
  /// must handle the locked fault.
  /// </summary>
  [ServiceContract]
  public interface IWareneingangsServiceCommand
  {
    ///<summary>
    ///Erstellt neue Bestellungen von zu ungeplant abgebauten Bestellpositionen.
    ///<exception cref="ElementNotFoundException">Falls der Belegnummer/Vertreter nicht im System existiert.</exception>
    ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
    ///<exception cref="ElementLockedException">Falls ein Bestellvorgang bereits in der ERP-Oberfläche aktiv ist.</exception>
    ///</summary>
    [OperationContract]
    [FaultContract(typeof(ElementNotFoundException))]
    [FaultContract(typeof(DataModificationException))]
    [FaultContract(typeof(ElementLockedException))]
    void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, string erpUserId);

    ///<summary>
    ///Aktualisiere BestellVorgang und BestellVorgangsPosition mit Mengen aus Rückstand.
    ///<exception cref="ElementNotFoundException">Falls der Belegnummer/Vertreter nicht im System existiert.</exception>
    ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
    ///<exception cref="ElementLockedException">Falls der Bestellvorgang bereits in der ERP-Oberfläche aktiv ist.</exception>
    ///</summary>
    [OperationContract]
    [FaultContract(typeof(ElementNotFoundException))]
    [FaultContract(typeof(DataModificationException))]
    [FaultContract(typeof(ElementLockedException))]
    void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId);
  }
}
