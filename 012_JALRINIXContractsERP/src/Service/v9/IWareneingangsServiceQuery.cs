using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    /// <summary>
    /// Declares every operation itself and switches the goods-receipt operations to
    /// WareneingangDtoV3.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceQuery
    {
        [OperationContract]
        List<WareneingangDtoV3> GetWareneingaengeModifiedSince(DateTime since);

        /// <summary>
        /// The argument acts as a lookup key of the same DTO type as the result.
        /// </summary>
        [OperationContract]
        WareneingangDtoV3 FindOneByKey(WareneingangDtoV3 wareneingang);

        [OperationContract]        
        List<WareneingangDtoV3> GetRueckstaende();

        /// <summary>
        /// Gibt für alle Belege zwischen Start und Ende die entsprechenden Bestellmengen zurück.
        /// </summary>
        /// <param name="artikel">Liste von Kennern für die Artikel</param>
        /// <param name="startDatum">Start-Datum des Suchzeitraums</param>
        /// <param name="endDatum">End-Datum des Suchzeitraums</param>
        /// <returns>Ergebnisliste an Bestellinfos mit Status. Hiermit kann geprüft werden ob eine Bestellung für einen Artikel und einen in der Vergangenheit liegenden Termin bestätigt bzw. verbucht wurde</returns>
        [OperationContract]
        List<BestellInfoDtoV1> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum);

    }
}
