/*
 * Stubs out the version 5 operations: Rueckstand order creation and update, plus
 * CreateLieferantenRetoureRueckruf. Each call throws OperationNotSupportedInVersionException with
 * the instance's _version and 5 as the needed version, and each _IsSupported returns
 * No_NotByThisVersion.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    public abstract class AIT2AITErpServiceV5AndNewerNotSupported : AIT2AITErpServiceV6AndNewerNotSupported
    {
        /// <summary>
        /// Only forwards version, previous implementation and ERP type to the next base.
        /// </summary>
        protected AIT2AITErpServiceV5AndNewerNotSupported(int version, IErpServiceAbstract previousVersionImpl, WawiTyp erpType) : 
            base(version, previousVersionImpl, erpType)
        {
        }

        /// <inheritdoc />
        public override OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported()
        {
            return OperationSupportedEnum.No_NotByThisVersion;
        }

        /// <inheritdoc />
        public override void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            // Example: AIT2AITErpServiceV4 derives from this class with version 4, so calling this
            // method on it throws with 4 and 5.
            throw new OperationNotSupportedInVersionException(_version, 5, nameof(CreateOrderForRueckstand));
        }

        /// <inheritdoc />
        public override void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            throw new OperationNotSupportedInVersionException(_version, 5, nameof(UpdateRueckstand));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported()
        {
            // Returns the version refusal, unlike V5's override, which answers by ERP type.
            return OperationSupportedEnum.No_NotByThisVersion;
        }

        /// <inheritdoc />
        public override IErpServiceData.RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId)
        {
            throw new OperationNotSupportedInVersionException(_version, 5, nameof(CreateLieferantenRetoureRueckruf));
        }
    }
}
