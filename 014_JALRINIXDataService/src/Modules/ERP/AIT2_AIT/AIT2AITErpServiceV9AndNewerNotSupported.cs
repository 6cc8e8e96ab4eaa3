/*
 * Abstract class that adds no members of its own; its constructor passes the version, the
 * previous-version implementation and the ERP type unchanged to
 * AIT2AITErpServiceV10AndNewerNotSupported.
 */
using QUAVABEX.Logging;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

#nullable enable
namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    public abstract class AIT2AITErpServiceV9AndNewerNotSupported : AIT2AITErpServiceV10AndNewerNotSupported
    {
        protected AIT2AITErpServiceV9AndNewerNotSupported(int version, IErpServiceAbstract? previousVersionImpl, WawiTyp erpType) : base(version, previousVersionImpl, erpType)
        {
        }
    }
}
