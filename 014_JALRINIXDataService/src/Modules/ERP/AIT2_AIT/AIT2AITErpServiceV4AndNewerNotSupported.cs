/*
 * Stubs out the four operations that need interface version 4, for implementations below that
 * version. Each call throws OperationNotSupportedInVersionException with the instance's _version
 * and 4 as the required version, and each _IsSupported method answers No_NotByThisVersion. Because
 * it derives from the V5 stub class, a subclass also inherits the version 5 stubs.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    public abstract class AIT2AITErpServiceV4AndNewerNotSupported : AIT2AITErpServiceV5AndNewerNotSupported
    {
        /// <summary>
        /// Only forwards the version number, previous implementation and ERP type. Subclasses
        /// choose which stubs to override.
        /// </summary>
        protected AIT2AITErpServiceV4AndNewerNotSupported(int version, IErpServiceAbstract previousVersionImpl, WawiTyp erpType) : 
            base(version, previousVersionImpl, erpType)
        {
        }

        /// <inheritdoc />
        public override List<LieferantPoco> GetAllGrosshandelsLieferanten()
        {
            // Example: a subclass built with version 3 throws here with 3 and 4, naming
            // GetAllGrosshandelsLieferanten.
            throw new OperationNotSupportedInVersionException(_version, 4, nameof(GetAllGrosshandelsLieferanten));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported()
        {
            return OperationSupportedEnum.No_NotByThisVersion;
        }

        /// <inheritdoc />
        public override List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel)
        {
            throw new OperationNotSupportedInVersionException(_version, 4, nameof(FindArtikelByKey));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum FindArtikelByKey_IsSupported()
        {
            return OperationSupportedEnum.No_NotByThisVersion;
        }

        /// <inheritdoc />
        public override List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            throw new OperationNotSupportedInVersionException(_version, 4, nameof(OffeneArtikelNachfragenFor));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported()
        {
            return OperationSupportedEnum.No_NotByThisVersion;
        }

        /// <inheritdoc />
        public override List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            throw new OperationNotSupportedInVersionException(_version, 4, nameof(InventoryInfoForArtikel));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum InventoryInfoForArtikel_IsSupported()
        {
            return OperationSupportedEnum.No_NotByThisVersion;
        }
    }
}
