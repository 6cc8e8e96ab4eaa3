using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;

namespace JALRINIX.Contracts.ERP.Service.v7
{
  /// <summary>
  /// Inherits the v6 backorder commands and adds order creation for promotions.
  /// </summary>
  [ServiceContract]
  public interface IWareneingangsServiceCommand : v6.IWareneingangsServiceCommand
  {
    ///<summary>
    ///Erstellt neue Bestellungen und Belege für Aktionen aus der Liste mit Angebots-Artikeln.
    ///<exception cref="ElementNotFoundException">Falls der Belegnummer/Vertreter nicht im System existiert.</exception>
    ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
    ///<exception cref="ElementLockedException">Falls der Bestellvorgang bereits in der ERP-Oberfläche aktiv ist.</exception>
    ///</summary>
    [OperationContract]
    [FaultContract(typeof(ElementNotFoundException))]
    [FaultContract(typeof(DataModificationException))]
    [FaultContract(typeof(ElementLockedException))]
    void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, string erpUserId, string positionsNotiz);
  }
}
