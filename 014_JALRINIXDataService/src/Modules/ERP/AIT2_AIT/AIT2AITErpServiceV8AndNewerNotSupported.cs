using JALRINIX.Common.Model;

#nullable enable
namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    /// <summary>
    /// Adds no members of its own; it only links the base chain so that version 8 delegates to the
    /// version 9 layer.
    /// </summary>
    public abstract class AIT2AITErpServiceV8AndNewerNotSupported : AIT2AITErpServiceV9AndNewerNotSupported
    {
        protected AIT2AITErpServiceV8AndNewerNotSupported(int version, IErpServiceAbstract? previousVersionImpl, WawiTyp erpType) : base(version, previousVersionImpl, erpType)
        {
        }
    }
}
