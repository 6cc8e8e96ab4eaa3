using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v7
{
  /// <summary>
  /// Inherits all v6 article queries and adds sales statistics for a date range.
  /// </summary>
  [ServiceContract]
  public interface IArtikelServiceQuery : v6.IArtikelServiceQuery
  {
    /// <summary>
    /// Gibt die Absatzstatistik für eine Liste von Artikeln-Pzn innerhalb von Start- und Ende-Datum.
    /// </summary>
    [OperationContract]
    List<ArtikelAbsatzstatistikDtoV1> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum,
      DateTime endDatum);
  }
}
