/*
 * WCF query contract with one parameterless operation that returns a list of LieferantDtoV1.
 */
using JALRINIX.Contracts.ERP.Data;
using System.Collections.Generic;
using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v4
{
    [ServiceContract]
    public interface IGeschaeftspartnerServiceQuery
    {
        [OperationContract]
        List<LieferantDtoV1> ReadAllGH();
    }
}
