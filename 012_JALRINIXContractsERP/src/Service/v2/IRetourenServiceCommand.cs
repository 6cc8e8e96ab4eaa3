using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v2
{
    /// <summary>
    /// Returns commands on V2 DTOs. Both operations declare the same two faults, so clients must
    /// handle both.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand
    {

        ///<summary>
        ///Erstellt eine neue Lieferanten-Retoure ohne Entgelt mit der PZN aus <paramref name="retoureDto"/>.
        ///<exception cref="ElementNotFoundException">Falls der Belegnummer nicht im System existiert.</exception>
        ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
        ///</summary>
        [OperationContract]
        [FaultContract(typeof(ElementNotFoundException))]
        [FaultContract(typeof(DataModificationException))]
        RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId);

        ///<summary>
        ///Setzt eine Retourene-Position auf gutgeschrieben.
        ///<exception cref="ElementNotFoundException">Falls der Belegnummer nicht im System existiert.</exception>
        ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
        ///</summary>
        [OperationContract]
        [FaultContract(typeof(ElementNotFoundException))]
        [FaultContract(typeof(DataModificationException))]
        void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId);
    }
}
