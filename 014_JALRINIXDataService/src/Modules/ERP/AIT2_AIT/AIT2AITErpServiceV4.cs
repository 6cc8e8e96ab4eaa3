/*
 * Serves the fourth ERP interface version for the AIT2/AIT systems. It adds four operations:
 * listing suppliers, looking up articles by key, reading open article requests and reading
 * inventory info. It passes version 4 and a V3 instance to its base as the previous
 * implementation, so the versions form a chain. Each operation runs one service call on a stored
 * factory through CreateExecuteDispose and maps the result with a converter where needed. Create
 * fills any missing factory from the container and calls the container constructor, which builds
 * V3 and chains to the constructor that stores the factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v4;
using JALRINIX.DataService.Modules.ERP.Converter;
using Unity;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    /// <summary>
    /// Derives straight from the V5 stub base and overrides its V4 operations. The version 4 given
    /// to the base is what the inherited V5 stubs report when they refuse a call.
    /// </summary>
    public class AIT2AITErpServiceV4 : AIT2AITErpServiceV5AndNewerNotSupported, IErpService
    {
        /// <summary>
        /// Only factories are stored in fields. Every operation hands its lambda to
        /// CreateExecuteDispose on one of them instead of using a client instance held in a field.
        /// </summary>
        private readonly Func<IArtikelServiceQuery> _clientFactoryArtikelQuery;
        private readonly Func<IGeschaeftspartnerServiceQuery> _clientFactoryGPQuery;
        private readonly Func<IRetourenServiceCommand> _clientFactoryRetourenCommand;
        private readonly Func<IRetourenServiceQuery> _clientFactoryRetourenQuery;
        private readonly Func<IWareneingangsServiceQuery> _clientFactoryWareneingang;

        /// <summary>
        /// The base receives 4 and the v3 instance first. Then each of the five factories is
        /// checked, and any null one throws ArgumentNullException, so callers must resolve them
        /// beforehand, as Create does.
        /// </summary>
        public AIT2AITErpServiceV4(AIT2AITErpServiceV3 v3, WawiTyp erpType, Func<IArtikelServiceQuery> clientFactoryArtikelQuery,
            Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery, Func<IRetourenServiceCommand> clientFactoryRetourenCommand,
            Func<IRetourenServiceQuery> clientFactoryRetourenQuery, Func<IWareneingangsServiceQuery> clientFactoryWareneingang) :
                base(4, v3, erpType)
        {
            _clientFactoryArtikelQuery = clientFactoryArtikelQuery ?? throw  new ArgumentNullException(nameof(clientFactoryArtikelQuery));
            _clientFactoryGPQuery = clientFactoryGpQuery ?? throw new ArgumentNullException(nameof(clientFactoryGpQuery));
            _clientFactoryRetourenCommand = clientFactoryRetourenCommand ?? throw new ArgumentNullException(nameof(clientFactoryRetourenCommand));
            _clientFactoryRetourenQuery = clientFactoryRetourenQuery ?? throw new ArgumentNullException(nameof(clientFactoryRetourenQuery));
            _clientFactoryWareneingang = clientFactoryWareneingang ?? throw new ArgumentNullException(nameof(clientFactoryWareneingang));
        }

        /// <summary>
        /// Used by the Unity container. It builds the V3 predecessor with
        /// AIT2AITErpServiceV3.Create from the same container and factories, then chains to the
        /// constructor above. The article and partner query factories go only to this instance, not
        /// to V3.
        /// </summary>
        [InjectionConstructor]
        public AIT2AITErpServiceV4(IUnityContainer container, WawiTyp erpType,
            Func<IApothekenInfoServiceQuery> clientFactoryApoInfo, Func<IArtikelServiceQuery> clientFactoryArtikelQuery, Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery, 
            Func<IRetourenServiceCommand> clientFactoryRetourenCommand, Func<IRetourenServiceQuery> clientFactoryRetourenQuery, Func<IWareneingangsServiceQuery> clientFactoryWareneingang) : 
                this(AIT2AITErpServiceV3.Create(container, erpType, clientFactoryApoInfo, clientFactoryRetourenCommand, clientFactoryRetourenQuery, clientFactoryWareneingang), erpType, clientFactoryArtikelQuery,
                    clientFactoryGpQuery, clientFactoryRetourenCommand, clientFactoryRetourenQuery, clientFactoryWareneingang)
        {

        }

        /// <summary>
        /// Replaces each null factory with one resolved from the container before construction. For
        /// example, AIT2AITErpServiceV5 passes null for the ApoInfo factory, and that factory is
        /// resolved here.
        /// </summary>
        public static AIT2AITErpServiceV4 Create(IUnityContainer container, WawiTyp erpType,
            Func<IApothekenInfoServiceQuery> clientFactoryApoInfo, Func<IArtikelServiceQuery> clientFactoryArtikelQuery,
            Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery, Func<IRetourenServiceCommand> clientFactoryRetourenCommand,
            Func<IRetourenServiceQuery> clientFactoryRetourenQuery, Func<IWareneingangsServiceQuery> clientFactoryWareneingang)
        {
            return new AIT2AITErpServiceV4(container, erpType, 
                clientFactoryApoInfo ?? container.Resolve<Func<IApothekenInfoServiceQuery>>(), clientFactoryArtikelQuery ?? container.Resolve<Func<IArtikelServiceQuery>>(),
                clientFactoryGpQuery ?? container.Resolve<Func<IGeschaeftspartnerServiceQuery>>(), clientFactoryRetourenCommand ?? container.Resolve<Func<IRetourenServiceCommand>>(),
                clientFactoryRetourenQuery ?? container.Resolve<Func<IRetourenServiceQuery>>(), clientFactoryWareneingang ?? container.Resolve<Func<IWareneingangsServiceQuery>>());
        }

        /// <inheritdoc />
        public override List<LieferantPoco> GetAllGrosshandelsLieferanten()
        {
            // Calls ReadAllGH on the partner query service and converts the whole result list with
            // LieferantConverter.
            return LieferantConverter.Convert(_clientFactoryGPQuery.CreateExecuteDispose(srvc => srvc.ReadAllGH()));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported()
        {
            // Only AIT2 gets Yes. Any other erpType gets No_NotByThisKind, which is a refusal by
            // system kind, not the No_NotByThisVersion that the stub base returns.
            if (_erpType == WawiTyp.AIT2)
                return OperationSupportedEnum.Yes;

            return OperationSupportedEnum.No_NotByThisKind;
        }

        /// <inheritdoc />
        public override List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel)
        {
            // The key list goes to the service unchanged. Each returned item is mapped to
            // ArtikelDtoV2 and collected into a new list.
            return _clientFactoryArtikelQuery.CreateExecuteDispose(srvc => srvc.FindByKey(artikel))
                .Select(ArtikelConverter.ConvertToV2).ToList();
        }

        /// <inheritdoc />
        public override OperationSupportedEnum FindArtikelByKey_IsSupported()
        {
            if (_erpType == WawiTyp.AIT2)
                return OperationSupportedEnum.Yes;

            return OperationSupportedEnum.No_NotByThisKind;
        }

        /// <inheritdoc />
        public override List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            // The open requests for the given keys are converted as one list by
            // ArtikelNachfrageConverter.
            return ArtikelNachfrageConverter.Convert(_clientFactoryArtikelQuery
                .CreateExecuteDispose(srvc => srvc.OffeneNachfragenFor(artikel)));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported()
        {
            if (_erpType == WawiTyp.AIT2)
                return OperationSupportedEnum.Yes;

            return OperationSupportedEnum.No_NotByThisKind;
        }

        /// <inheritdoc />
        public override List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            // Returns the service result as is, because the service already yields
            // InventoryInfoDtoV1 items.
            return _clientFactoryArtikelQuery.CreateExecuteDispose(srvc => srvc.InventoryInfoFor(infosFor));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum InventoryInfoForArtikel_IsSupported()
        {
            if (_erpType == WawiTyp.AIT2)
                return OperationSupportedEnum.Yes;

            return OperationSupportedEnum.No_NotByThisKind;
        }
    }
}
