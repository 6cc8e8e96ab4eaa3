/*
 * Standalone article query contract that does not derive from earlier versions; it restates the v4
 * operations with FindByKey returning ArtikelDtoV2 and adds GetAbsatzstatistik over a date range.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v8
{
    [ServiceContract]
    public interface IArtikelServiceQuery
    {
        /// <summary>
        /// Clients moving from v4 get ArtikelDtoV2 here, while the key and other result types stay
        /// unchanged.
        /// </summary>
        [OperationContract]
        List<ArtikelDtoV2> FindByKey(List<ArtikelKeyDtoV1> artikel);

        [OperationContract]
        List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel);

        [OperationContract]
        List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor);

        /// <summary>
        /// Gibt die Absatzstatistik für eine Liste von Artikeln-Pzn innerhalb von Start- und Ende-Datum.
        /// </summary>
        [OperationContract]
        List<ArtikelAbsatzstatistikDtoV1> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum,
        DateTime endDatum);
    }
}
