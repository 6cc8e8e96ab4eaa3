/*
 * Extends the v2 Wareneingang query contract with a parameterless GetRueckstaende that returns
 * WareneingangDtoV1 items.
 */
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v1;
using JALRINIX.Contracts.ERP.Service.v2;

namespace JALRINIX.Contracts.ERP.Service.v3
{
  [ServiceContract]
  public interface IWareneingangsServiceQuery : v2.IWareneingangsServiceQuery
  {
      [OperationContract]
      List<WareneingangDtoV1> GetRueckstaende();
  }
}
