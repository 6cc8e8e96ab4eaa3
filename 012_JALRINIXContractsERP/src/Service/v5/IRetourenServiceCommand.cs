using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v5
{
    /// <summary>
    /// Inherits from the v4 command contract and adds recall returns under the same fault
    /// contracts.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand : v4.IRetourenServiceCommand
    {

      ///<summary>
      ///Erstellt eine neue Rueckruf-Retoure  mit der PZN aus <paramref name="retoureDto"/>.
      ///<exception cref="ElementNotFoundException">Falls der Belegnummer nicht im System existiert.</exception>
      ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
      ///</summary>
      [OperationContract]
      [FaultContract(typeof(ElementNotFoundException))]
      [FaultContract(typeof(DataModificationException))]
      RetoureDtoV2 CreateRueckrufRetoure(RetoureDtoV2 retoureDto, string erpUserId);

    }
}
