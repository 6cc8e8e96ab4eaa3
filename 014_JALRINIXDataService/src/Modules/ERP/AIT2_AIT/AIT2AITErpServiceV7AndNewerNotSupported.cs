using System;
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

#nullable enable
namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    /// <summary>
    /// Base for adapters older than version 7: the promotion operations (sales statistics, order
    /// infos, promotion orders) throw or report No_NotByThisVersion; the chain goes on to the
    /// version 8 layer.
    /// </summary>
    public abstract class AIT2AITErpServiceV7AndNewerNotSupported : AIT2AITErpServiceV8AndNewerNotSupported
    {
        protected AIT2AITErpServiceV7AndNewerNotSupported(int version, IErpServiceAbstract? previousVersionImpl, WawiTyp erpType) : base(version, previousVersionImpl, erpType)
        {
        }

        /// <inheritdoc />
        public override OperationSupportedEnum AktionsInfos_IsSupported() => OperationSupportedEnum.No_NotByThisVersion;

        /// <inheritdoc />
        public override Dictionary<(int, int), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum) =>
            throw new OperationNotSupportedInVersionException(_version, 7, nameof(GetAbsatzstatistik));

        /// <inheritdoc />
        public override List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum) =>
            throw new OperationNotSupportedInVersionException(_version, 7, nameof(GetBestellInfo));

        /// <inheritdoc />
        public override OperationSupportedEnum CreateOrderForAktionen_IsSupported() => OperationSupportedEnum.No_NotByThisVersion;

        /// <inheritdoc />
        public override void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco>? agendaPositions, string erpUserId, string? positionsNotiz) =>
            throw new OperationNotSupportedInVersionException(_version, 7, nameof(CreateOrderForAktionen));
    }
}
