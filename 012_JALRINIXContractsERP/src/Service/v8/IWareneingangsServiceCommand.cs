using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;

namespace JALRINIX.Contracts.ERP.Service.v8
{
  /// <summary>
  /// Declares every operation itself. CreateOrderForRueckstand gains a positionsNotiz parameter,
  /// which changes the operation's message shape.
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
    void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, string erpUserId, string positionsNotiz);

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
