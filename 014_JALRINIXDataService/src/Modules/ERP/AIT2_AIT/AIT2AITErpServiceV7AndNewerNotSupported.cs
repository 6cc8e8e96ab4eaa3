using JALRINIX.Common.Model;

#nullable enable
namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    /// <summary>
    /// Adds no members of its own; it only links the base chain so that version 7 delegates to the
    /// version 8 layer.
    /// </summary>
    public abstract class AIT2AITErpServiceV7AndNewerNotSupported : AIT2AITErpServiceV8AndNewerNotSupported
    {
        protected AIT2AITErpServiceV7AndNewerNotSupported(int version, IErpServiceAbstract? previousVersionImpl, WawiTyp erpType) : base(version, previousVersionImpl, erpType)
        {
        }
    }
}
