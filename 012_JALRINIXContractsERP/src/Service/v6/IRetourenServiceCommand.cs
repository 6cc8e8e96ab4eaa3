using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Exceptions;
using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v6
{
    /// <summary>
    /// Declares all of its operations itself instead of inheriting them. The create operations
    /// return a result DTO in place of the full return record.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand
    {
        ///<summary>
        ///Erstellt eine neue Lieferanten-Retoure ohne Entgelt mit der PZN aus <paramref name="retoureDto"/>.
        ///Gibt einen Kopf mit Vorgang-Id zurück. Position-Elemente werden nicht verwendet.
        ///<exception cref="ElementNotFoundException">Falls der Belegnummer nicht im System existiert.</exception>
        ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
        ///</summary>
        [OperationContract]
        [FaultContract(typeof(ElementNotFoundException))]
        [FaultContract(typeof(DataModificationException))]
        CreateRetoureResultDtoV1 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId);

        ///<summary>
        ///Erstellt eine neue Rückruf-Retoure mit der PZN aus <paramref name="retoureDto"/>.
        ///Gibt einen Kopf mit Vorgang-Id zurück. Position-Elemente werden nicht verwendet.
        ///<exception cref="ElementNotFoundException">Falls der Belegnummer nicht im System existiert.</exception>
        ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
        ///</summary>
        [OperationContract]
        [FaultContract(typeof(ElementNotFoundException))]
        [FaultContract(typeof(DataModificationException))]
        CreateRetoureResultDtoV1 CreateRueckrufRetoure(RetoureDtoV2 retoureDto, string erpUserId);

        ///<summary>
        ///Setzt eine Retourene-Position auf gutgeschrieben.
        ///<exception cref="ElementNotFoundException">Falls der Belegnummer nicht im System existiert.</exception>
        ///<exception cref="DataModificationException">Falls der Datensatz nicht mehr den erwarteten Wert hat.</exception>
        ///</summary>
        [OperationContract]
        [FaultContract(typeof(ElementNotFoundException))]
        [FaultContract(typeof(DataModificationException))]
        void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retourenPositionDtoPk, string erpUserId, string belegnummer, decimal wert);
    }
}
