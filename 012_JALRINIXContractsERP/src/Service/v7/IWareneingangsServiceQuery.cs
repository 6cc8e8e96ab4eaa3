using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v1;

namespace JALRINIX.Contracts.ERP.Service.v7
{
  /// <summary>
  /// Inherits all v6 query operations and adds order info for a date range.
  /// </summary>
  [ServiceContract]
  public interface IWareneingangsServiceQuery : v6.IWareneingangsServiceQuery
  {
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
