/*
 * Serves the fifth ERP interface version for AIT2/AIT systems. It handles Rueckstand order
 * creation and update, general info from the ApoInfo service, and
 * CreateLieferantenRetoureRueckruf, and it passes version 5 and a V4 instance to the base as the
 * previous implementation. Every operation takes one of the stored factories and runs a single
 * service call through CreateExecuteDispose. The _IsSupported overrides shown here answer Yes only
 * for AIT2. The container constructor builds the predecessor chain through
 * AIT2AITErpServiceV4.Create before the field constructor stores the seven factories.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v5;
using JALRINIX.DataService.Modules.ERP.Converter;
using Unity;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    public class AIT2AITErpServiceV5 : AIT2AITErpServiceV6AndNewerNotSupported, IErpService
    {
        /// <summary>
        /// Unlike V4, this class keeps its own ApoInfo and Wareneingang command factories, which
        /// GetApothekenInfo and the Rueckstand methods use.
        /// </summary>
        private readonly Func<IApothekenInfoServiceQuery> _clientFactoryApoInfo;
        private readonly Func<IArtikelServiceQuery> _clientFactoryArtikelQuery;
        private readonly Func<IGeschaeftspartnerServiceQuery> _clientFactoryGpQuery;
        private readonly Func<IRetourenServiceCommand> _clientFactoryRetourenCommand;
        private readonly Func<IRetourenServiceQuery> _clientFactoryRetourenQuery;
        private readonly Func<IWareneingangsServiceCommand> _clientFactoryWareneingangCommand;
        private readonly Func<IWareneingangsServiceQuery> _clientFactoryWareneingang;

        /// <summary>
        /// Same pattern as V4: the base first receives 5 and the v4 instance. Then each of the
        /// seven factories is checked, and any null one throws ArgumentNullException.
        /// </summary>
        public AIT2AITErpServiceV5(AIT2AITErpServiceV4 v4, WawiTyp erpType, Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
            Func<IArtikelServiceQuery> clientFactoryArtikelQuery, Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery, 
            Func<IRetourenServiceCommand> clientFactoryRetourenCommand, Func<IRetourenServiceQuery> clientFactoryRetourenQuery,
            Func<IWareneingangsServiceCommand> clientFactoryWareneingangCommand, Func<IWareneingangsServiceQuery> clientFactoryWareneingang) : 
                base(5, v4, erpType)
        {
            _clientFactoryApoInfo = clientFactoryApoInfo ?? throw new ArgumentNullException(nameof(clientFactoryApoInfo));
            _clientFactoryArtikelQuery = clientFactoryArtikelQuery ?? throw new ArgumentNullException(nameof(clientFactoryArtikelQuery));
            _clientFactoryGpQuery = clientFactoryGpQuery ?? throw new ArgumentNullException(nameof(clientFactoryGpQuery));
            _clientFactoryRetourenCommand = clientFactoryRetourenCommand ?? throw new ArgumentNullException(nameof(clientFactoryRetourenCommand));
            _clientFactoryRetourenQuery = clientFactoryRetourenQuery ?? throw new ArgumentNullException(nameof(clientFactoryRetourenQuery));
            _clientFactoryWareneingangCommand = clientFactoryWareneingangCommand ?? throw new ArgumentNullException(nameof(clientFactoryWareneingangCommand));
            _clientFactoryWareneingang = clientFactoryWareneingang ?? throw new ArgumentNullException(nameof(clientFactoryWareneingang));
        }

        /// <summary>
        /// Builds V4 through its Create with null for the ApoInfo factory, so V4.Create resolves
        /// that factory from the container, while this instance keeps the caller's
        /// clientFactoryApoInfo. The Wareneingang command factory is passed only to this instance.
        /// </summary>
        [InjectionConstructor]
        public AIT2AITErpServiceV5(IUnityContainer container, WawiTyp erpType, Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
            Func<IArtikelServiceQuery> clientFactoryArtikelQuery, Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery, 
            Func<IRetourenServiceCommand> clientFactoryRetourenCommand, Func<IRetourenServiceQuery> clientFactoryRetourenQuery,
            Func<IWareneingangsServiceCommand> clientFactoryWareneingangCommand, Func<IWareneingangsServiceQuery> clientFactoryWareneingang) : 
                this(AIT2AITErpServiceV4.Create(container, erpType, null, clientFactoryArtikelQuery, clientFactoryGpQuery, 
                    clientFactoryRetourenCommand, clientFactoryRetourenQuery, clientFactoryWareneingang), erpType,clientFactoryApoInfo, 
                    clientFactoryArtikelQuery, clientFactoryGpQuery, clientFactoryRetourenCommand, clientFactoryRetourenQuery, clientFactoryWareneingangCommand, 
                    clientFactoryWareneingang)
        {

        }

        /// <summary>
        /// Like V4.Create: each null factory is resolved from the container before the container
        /// constructor runs, so the ArgumentNullException checks are met.
        /// </summary>
        public static AIT2AITErpServiceV5 Create(IUnityContainer container, WawiTyp erpType,
            Func<IApothekenInfoServiceQuery> clientFactoryApoInfo, Func<IArtikelServiceQuery> clientFactoryArtikelQuery,
            Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery, Func<IRetourenServiceCommand> clientFactoryRetourenCommand,
            Func<IRetourenServiceQuery> clientFactoryRetourenQuery, Func<IWareneingangsServiceCommand> clientFactoryWareneingangCommand,
            Func<IWareneingangsServiceQuery> clientFactoryWareneingang)
        {
            return new AIT2AITErpServiceV5(container, erpType, clientFactoryApoInfo ?? container.Resolve<Func<IApothekenInfoServiceQuery>>(),
                clientFactoryArtikelQuery ?? container.Resolve<Func<IArtikelServiceQuery>>(), clientFactoryGpQuery ?? container.Resolve<Func<IGeschaeftspartnerServiceQuery>>(),
                clientFactoryRetourenCommand ?? container.Resolve<Func<IRetourenServiceCommand>>(), clientFactoryRetourenQuery ?? container.Resolve<Func<IRetourenServiceQuery>>(),
                clientFactoryWareneingangCommand ?? container.Resolve<Func<IWareneingangsServiceCommand>>(), clientFactoryWareneingang ?? container.Resolve<Func<IWareneingangsServiceQuery>>());
        }

        /// <inheritdoc />
        public override OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported()
        {
            // Only AIT2 gets Yes. Other types get No_NotByThisKind, which differs from the stub
            // base's No_NotByThisVersion.
            if (_erpType == WawiTyp.AIT2)
                return OperationSupportedEnum.Yes;

            return OperationSupportedEnum.No_NotByThisKind;
        }

        /// <inheritdoc />
        public override void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            // Runs CreateOrderForRueckstand on one Wareneingang command service, passing the
            // entries and the ERP user id.
            _clientFactoryWareneingangCommand.CreateExecuteDispose(srvc => srvc.CreateOrderForRueckstand(createOrder, erpUserId));
        }

        /// <inheritdoc />
        public override void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            // Passes the update list and user id straight through to the Wareneingang command
            // service.
            _clientFactoryWareneingangCommand.CreateExecuteDispose(srvc => srvc.UpdateRueckstand(updateRueckstand,  erpUserId));
        }

        /// <inheritdoc />
        public override ApothekenInfoDtoV4 GetApothekenInfo()
        {
            // The conversion to ApothekenInfoDtoV4 runs inside the lambda, so it happens within
            // the same CreateExecuteDispose call as the service request.
            return _clientFactoryApoInfo.CreateExecuteDispose(srvc => ApothekenInfoConverter.ConvertToCurrent(srvc.GetGeneralInfo()));
        }

        /// <inheritdoc />
        public override OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported()
        {
            // Same kind gate: only AIT2 may create the recall return.
            if (_erpType == WawiTyp.AIT2)
                return OperationSupportedEnum.Yes;

            return OperationSupportedEnum.No_NotByThisKind;
        }

        /// <inheritdoc />
        public override IErpServiceData.RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId)
        {
            // An empty list returns RetoureCreated.Empty without calling the service. A null list
            // throws NullReferenceException here.
            if (retoure.Count < 1)
                return IErpServiceData.RetoureCreated.Empty;

            return _clientFactoryRetourenCommand.CreateExecuteDispose(srvc =>
            {
                // Conversion to the service format happens inside the service call lambda.
                var retouren = RetoureConverter.Convert(retoure);
                // All positions of all converted retouren are merged into one list. Example: two
                // retouren with 2 and 3 positions give 5 positions.
                var positionen = retouren.SelectMany(k => k.Positionen).ToList();
                // The first converted retoure supplies the header. The other retouren contribute
                // only their positions, so the server receives a single recall return.
                var retoureForServer = retouren.First();
                retoureForServer.Positionen = positionen;
                // The server's answer is converted back and wrapped with an empty error list, so
                // this path reports no per-retoure errors.
                return new IErpServiceData.RetoureCreated(RetoureConverter.Convert(srvc.CreateRueckrufRetoure(retoureForServer, erpUserId)), ImmutableList<(RetourePoco retoure, Exception error)>.Empty);
            });
        }
    }
}
