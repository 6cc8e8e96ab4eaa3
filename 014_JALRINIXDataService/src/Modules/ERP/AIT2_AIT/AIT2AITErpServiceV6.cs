/*
 * Version 6 ERP service that creates remote query and command clients on demand from factory
 * delegates and passes a version 5 instance to its base as the previous version. Create fills any
 * missing factory from a Unity container. The injection constructor then builds the version 5
 * instance, and the second constructor checks and stores all seven factories. Each overridden
 * operation creates a client, makes one remote call and converts between pocos and DTOs. The two
 * returns-creation methods number positions by index so that per-position errors from the service
 * can be mapped back to the submitted entries. A second, abstract class answers "not supported in
 * this version" to crediting a returns position.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Disposable;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v6;
using JALRINIX.DataService.Modules.ERP.Converter;
using Unity;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    /// <summary>
    /// Derives from the "version 7 and newer not supported" base with version 6 and overrides the
    /// operations that version 6 implements through its own clients.
    /// </summary>
    public class AIT2AITErpServiceV6
        : AIT2AITErpServiceV7AndNewerNotSupported
        , IErpService
    {
        /// <summary>
        /// Factories, not client instances: each call creates a fresh client, so no client state is
        /// shared between calls.
        /// </summary>
        private readonly Func<IApothekenInfoServiceQuery> _clientFactoryApoInfo;
        private readonly Func<IArtikelServiceQuery> _clientFactoryArtikelQuery;
        private readonly Func<IGeschaeftspartnerServiceQuery> _clientFactoryGpQuery;
        private readonly Func<IRetourenServiceCommand> _clientFactoryRetourenCommand;
        private readonly Func<IRetourenServiceQuery> _clientFactoryRetourenQuery;
        private readonly Func<IWareneingangsServiceCommand> _clientFactoryWareneingangCommand;
        private readonly Func<IWareneingangsServiceQuery> _clientFactoryWareneingang;

        /// <summary>
        /// Unity uses this constructor. The version 5 instance gets only the article, partner,
        /// returns-query and goods-receipt query factories. The info and both command factories are
        /// passed as null, so only this instance holds those three clients.
        /// </summary>
        [InjectionConstructor]
        public AIT2AITErpServiceV6(
            IUnityContainer container
            , WawiTyp erpType
            , Func<IApothekenInfoServiceQuery> clientFactoryApoInfo
            , Func<IArtikelServiceQuery> clientFactoryArtikelQuery
            , Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery
            , Func<IRetourenServiceCommand> clientFactoryRetourenCommand
            , Func<IRetourenServiceQuery> clientFactoryRetourenQuery
            , Func<IWareneingangsServiceCommand> clientFactoryWareneingangCommand
            , Func<IWareneingangsServiceQuery> clientFactoryWareneingang
        )
            : this(
                v5: AIT2AITErpServiceV5.Create(container: container, erpType: erpType
                    , clientFactoryApoInfo: null
                    , clientFactoryArtikelQuery: clientFactoryArtikelQuery
                    , clientFactoryGpQuery: clientFactoryGpQuery
                    , clientFactoryRetourenCommand: null
                    , clientFactoryRetourenQuery: clientFactoryRetourenQuery
                    , clientFactoryWareneingangCommand: null
                    , clientFactoryWareneingang: clientFactoryWareneingang)
                , erpType: erpType
                , clientFactoryApoInfo: clientFactoryApoInfo
                , clientFactoryArtikelQuery: clientFactoryArtikelQuery
                , clientFactoryGpQuery: clientFactoryGpQuery
                , clientFactoryRetourenCommand: clientFactoryRetourenCommand
                , clientFactoryRetourenQuery: clientFactoryRetourenQuery
                , clientFactoryWareneingangCommand: clientFactoryWareneingangCommand
                , clientFactoryWareneingang: clientFactoryWareneingang
            )
        {
        }

        public AIT2AITErpServiceV6(
            AIT2AITErpServiceV5 v5
            , WawiTyp erpType
            , Func<IApothekenInfoServiceQuery> clientFactoryApoInfo
            , Func<IArtikelServiceQuery> clientFactoryArtikelQuery
            , Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery
            , Func<IRetourenServiceCommand> clientFactoryRetourenCommand
            , Func<IRetourenServiceQuery> clientFactoryRetourenQuery
            , Func<IWareneingangsServiceCommand> clientFactoryWareneingangCommand
            , Func<IWareneingangsServiceQuery> clientFactoryWareneingang
        )
            : base(version: 6, previousVersionImpl: v5, erpType: erpType)
        {
            // The injection constructor does not resolve anything from the container, so a null
            // factory passed to it ends here as an ArgumentNullException.
            _clientFactoryApoInfo = clientFactoryApoInfo ?? throw new ArgumentNullException(nameof(clientFactoryApoInfo));
            _clientFactoryArtikelQuery = clientFactoryArtikelQuery ?? throw new ArgumentNullException(nameof(clientFactoryArtikelQuery));
            _clientFactoryGpQuery = clientFactoryGpQuery ?? throw new ArgumentNullException(nameof(clientFactoryGpQuery));
            _clientFactoryRetourenCommand = clientFactoryRetourenCommand ?? throw new ArgumentNullException(nameof(clientFactoryRetourenCommand));
            _clientFactoryRetourenQuery = clientFactoryRetourenQuery ?? throw new ArgumentNullException(nameof(clientFactoryRetourenQuery));
            _clientFactoryWareneingangCommand = clientFactoryWareneingangCommand ?? throw new ArgumentNullException(nameof(clientFactoryWareneingangCommand));
            _clientFactoryWareneingang = clientFactoryWareneingang ?? throw new ArgumentNullException(nameof(clientFactoryWareneingang));
        }

        public static AIT2AITErpServiceV6 Create(
            IUnityContainer container
            , WawiTyp erpType
            , Func<IApothekenInfoServiceQuery> clientFactoryApoInfo
            , Func<IArtikelServiceQuery> clientFactoryArtikelQuery
            , Func<IGeschaeftspartnerServiceQuery> clientFactoryGpQuery
            , Func<IRetourenServiceCommand> clientFactoryRetourenCommand
            , Func<IRetourenServiceQuery> clientFactoryRetourenQuery
            , Func<IWareneingangsServiceCommand> clientFactoryWareneingangCommand
            , Func<IWareneingangsServiceQuery> clientFactoryWareneingang
        )
        {
            // Each null argument is replaced by the matching factory resolved from the container.
            // The chosen factories then go through the injection constructor, which also builds
            // version 5 from them.
            return new AIT2AITErpServiceV6(
                container: container
                , erpType: erpType
                , clientFactoryApoInfo: clientFactoryApoInfo ?? container.Resolve<Func<IApothekenInfoServiceQuery>>()
                , clientFactoryArtikelQuery: clientFactoryArtikelQuery ?? container.Resolve<Func<IArtikelServiceQuery>>()
                , clientFactoryGpQuery: clientFactoryGpQuery ?? container.Resolve<Func<IGeschaeftspartnerServiceQuery>>()
                , clientFactoryRetourenCommand: clientFactoryRetourenCommand ?? container.Resolve<Func<IRetourenServiceCommand>>()
                , clientFactoryRetourenQuery: clientFactoryRetourenQuery ?? container.Resolve<Func<IRetourenServiceQuery>>()
                , clientFactoryWareneingangCommand: clientFactoryWareneingangCommand ?? container.Resolve<Func<IWareneingangsServiceCommand>>()
                , clientFactoryWareneingang: clientFactoryWareneingang ?? container.Resolve<Func<IWareneingangsServiceQuery>>()
            );
        }

        /// <summary>
        /// Uses the API info factory, which version 5 never receives. The raw general-info result
        /// is converted to the current DTO shape before it is returned.
        /// </summary>
        public override ApothekenInfoDtoV4 GetApothekenInfo()
        {
            return _clientFactoryApoInfo.CreateExecuteDispose(srvc =>
            {
                var ret = srvc.GetGeneralInfo();
                return ApothekenInfoConverter.ConvertToCurrent(ret);
            });
        }

        /// <summary>
        /// _erpType comes from the base constructor. For example, WawiTyp.AIT8 gives Yes, and every
        /// other kind falls through to No_NotByThisKind.
        /// </summary>
        public override OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported()
        {
            switch (_erpType)
            {
                case WawiTyp.AIT8: return OperationSupportedEnum.Yes;
            }

            return OperationSupportedEnum.No_NotByThisKind;
        }

        public override void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWawiPK, string erpUserId, string belegnummer, decimal wert)
        {
            // Creates the client directly rather than through CreateExecuteDispose, because the
            // method returns nothing.
            var srvc = _clientFactoryRetourenCommand();
            // The lambda disposes the client only if it implements IDisposable. The using
            // declaration disposes exec when the method leaves, including when the remote call
            // throws.
            using var exec = new ExecuteAroundLifetime(execAtDisposal: () => (srvc as IDisposable)?.Dispose());

            // The converter works on collections, so the single key is wrapped in a one-element
            // array and the first converted DTO is sent.
            var retourenDto = RetoureConverter.Convert(new[] { retoureWawiPK }).First();
            srvc.SetRetourenPositionAsGutgeschrieben(retourenPositionDtoPk: retourenDto, erpUserId: erpUserId, belegnummer: belegnummer, wert: wert);
        }

        public override IErpServiceData.RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId)
        {
            // An empty list returns the shared Empty result without creating a client.
            if (retoure.Count < 1) return IErpServiceData.RetoureCreated.Empty;
            return _clientFactoryRetourenCommand.CreateExecuteDispose(srvc =>
            {
                // Renumbering is applied to the Copy results, so the entries of the caller's list
                // are not modified.
                var retoureNew = retoure.Select(x => x.Copy()).ToList();
                // Positions get numbers 0, 1, 2, ... in list order. These numbers are the only
                // link used later to map an error back to an entry.
                foreach (var (item, idx) in retoureNew.WithIndex()) item.Positionsnummer = idx;

                // The converter can produce more than one DTO. All positions are collected in
                // converted order and attached to the first DTO, so one retoure with every
                // position is sent in a single call.
                var dtoList = RetoureConverter.Convert(retoureNew);
                var positions = dtoList.SelectMany(k => k.Positionen).ToList();
                var dto = dtoList.First();

                dto.Positionen = positions;
                var result = srvc.CreateLieferantenRetoureOhneEntgelt(retoureDto: dto, erpUserId: erpUserId);
                // Zip pairs positions and PositionsWithErrors by index and stops at the shorter
                // list. A non-null entry marks a failed position. For example, three positions
                // with errors [null, ex, null] give one tuple: the copy numbered 1 and ex. Single
                // relies on VorgangsPositionNummer carrying the assigned number and throws if no
                // copy, or more than one, matches.
                var retoureError = positions
                    .Zip(result.PositionsWithErrors, (dto, ex) => (dto: dto, ex: ex))
                    .Where(x => x.ex != null)
                    .Select(x => (
                        retoure: retoureNew.Single(y => y.Positionsnummer == x.dto.VorgangsPositionNummer),
                        exception: x.ex
                    ))
                    .ToImmutableList();
                // The created retoure is converted back to a poco and returned together with the
                // failed entries. Failed entries do not stop the result from being built.
                return new IErpServiceData.RetoureCreated(
                    RetoureConverter.Convert(result.CreatedRetoure)
                    , retoureError);
            });
        }

        /// <summary>
        /// Same numbering, merging and error mapping as CreateLieferantenRetoureOhneEntgelt, but
        /// the remote call creates a recall return.
        /// </summary>
        public override IErpServiceData.RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId)
        {
            // An empty list returns Empty without contacting the service.
            if (retoure.Count < 1) return IErpServiceData.RetoureCreated.Empty;
            return _clientFactoryRetourenCommand.CreateExecuteDispose(srvc =>
            {
                var retoureNew = retoure.Select(x => x.Copy()).ToList();
                foreach (var (item, idx) in retoureNew.WithIndex()) item.Positionsnummer = idx;

                var dtoList = RetoureConverter.Convert(retoureNew);
                var positions = dtoList.SelectMany(k => k.Positionen).ToList();
                var dto = dtoList.First();

                dto.Positionen = positions;
                // The errors are read from the result of this recall call, so the position order
                // sent in dto.Positionen must stay the one used by the Zip below.
                var result = srvc.CreateRueckrufRetoure(retoureDto: dto, erpUserId: erpUserId);
                var retoureError = positions
                    .Zip(result.PositionsWithErrors, (dto, ex) => (dto: dto, ex: ex))
                    .Where(x => x.ex != null)
                    .Select(x => (
                        retoure: retoureNew.Single(y => y.Positionsnummer == x.dto.VorgangsPositionNummer),
                        exception: x.ex
                    ))
                    .ToImmutableList();
                return new IErpServiceData.RetoureCreated(RetoureConverter.Convert(result.CreatedRetoure), retoureError);
            });
        }

        /// <summary>
        /// Forwards the backlog entries and user id to the goods-receipt command client in a single
        /// call.
        /// </summary>
        public override void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            _clientFactoryWareneingangCommand.CreateExecuteDispose(srvc =>
            {
                srvc.CreateOrderForRueckstand(createOrder: createOrder, erpUserId: erpUserId);
            });
        }

        /// <summary>
        /// Sends the backlog updates through a new goods-receipt command client, the same way
        /// CreateOrderForRueckstand does.
        /// </summary>
        public override void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            _clientFactoryWareneingangCommand.CreateExecuteDispose(srvc =>
            {
                srvc.UpdateRueckstand(updateRueckstand: updateRueckstand, erpUserId: erpUserId);
            });
        }
    }

    /// <summary>
    /// Base for implementations below version 6. Crediting a returns position reports
    /// No_NotByThisVersion instead of the per-kind answer that version 6 gives.
    /// </summary>
    public abstract class AIT2AITErpServiceV6AndNewerNotSupported
        : AIT2AITErpServiceV7AndNewerNotSupported
    {
        /// <summary>
        /// Only passes version, predecessor and ERP kind through to the version 7 base.
        /// </summary>
        protected AIT2AITErpServiceV6AndNewerNotSupported(int version, IErpServiceAbstract previousVersionImpl, JALRINIX.Common.Model.WawiTyp erpType)
            : base(version, previousVersionImpl, erpType)
        {
        }

        /// <summary>
        /// Fixed answer that does not depend on the ERP kind, unlike the version 6 switch.
        /// </summary>
        public override OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported() => OperationSupportedEnum.No_NotByThisVersion;

        /// <summary>
        /// Throws with this instance's _version and 6, the version that introduces the operation,
        /// so callers see which version is needed.
        /// </summary>
        public override void SetRetourenPositionAsGutgeschrieben(
            RetourePoco retoureWawiPK,
            string erpUserId,
            string belegnummer,
            decimal wert
        ) => throw new OperationNotSupportedInVersionException(this._version, 6, nameof(SetRetourenPositionAsGutgeschrieben));
    }
}
