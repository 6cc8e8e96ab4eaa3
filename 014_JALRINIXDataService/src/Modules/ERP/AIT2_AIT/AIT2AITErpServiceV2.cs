/*
 * Serves AIT² ERP operations through the version-2 contracts and adds creating a supplier return
 * without charge through a command client. It wraps a version-1 instance that is handed to the
 * base class as previous implementation; the Unity constructor builds that instance through
 * AIT2AITErpServiceV1.Create, sharing the pharmacy-info and goods-receipt factories. Queries
 * follow one pattern: a new client from a factory, one call, conversion, disposal at method exit.
 * Whether return creation is offered depends on the ERP type in _erpType.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using QUAVABEX.Disposable;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v2;
using JALRINIX.DataService.Modules.ERP.Converter;

using Unity;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
  #pragma warning disable CS1591

  ///<summary>Version-2-Implementierung <see cref="IErpService"/>-Interfaces für AIT².</summary>
  public class AIT2AITErpServiceV2 : AIT2AITErpServiceV3AndNewerNotSupported, IErpService
  {
    private readonly Func<IWareneingangsServiceQuery> _clientFactoryWareneingang;

    /// <summary>
    /// Returns use separate factories for reading and for writing.
    /// </summary>
    private readonly Func<IRetourenServiceQuery>        _clientFactoryRetourenQuery;
    private readonly Func<IRetourenServiceCommand> _clientFactoryRetourenCommand;


    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="AIT2AITErpServiceV2"/>-Klasse.
    /// </summary>
    /// <param name="v1">Die erste Version.</param>
    /// <param name="erpType">Der ERP-Typ.</param>
    /// <param name="clientFactoryRetourenCommand">Die Client-Factory für <see cref="IRetourenServiceCommand"/>.</param>
    /// <param name="clientFactoryRetourenQuery">Die Client-Factory für <see cref="IRetourenServiceQuery"/>.</param>
    /// <param name="clientFactoryWareneingang">Die Client-Factory für <see cref="IWareneingangsServiceQuery"/>.</param>
    public AIT2AITErpServiceV2
    (
      AIT2AITErpServiceV1                     v1
    , WawiTyp                               erpType
    , Func<IRetourenServiceCommand> clientFactoryRetourenCommand
    , Func<IRetourenServiceQuery>      clientFactoryRetourenQuery
    , Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    )
      : base(2, v1, erpType)
    {
      _clientFactoryWareneingang     = clientFactoryWareneingang     ?? throw new ArgumentNullException(nameof(clientFactoryWareneingang));
      _clientFactoryRetourenQuery    = clientFactoryRetourenQuery    ?? throw new ArgumentNullException(nameof(clientFactoryRetourenQuery));
      _clientFactoryRetourenCommand  = clientFactoryRetourenCommand  ?? throw new ArgumentNullException(nameof(clientFactoryRetourenCommand));
    }


    /// <summary>
    /// Unity calls this constructor; it builds the version-1 instance first, then chains into the
    /// constructor above. The returns query factory goes to AIT2AITErpServiceV1.Create as null, so
    /// that call resolves its own Func&lt;IRetourenServiceQuery&gt; from the container.
    /// </summary>
    [InjectionConstructor]
    public AIT2AITErpServiceV2
    (
      IUnityContainer                  container,
      WawiTyp                          erpType,
      Func<IApothekenInfoServiceQuery> clientFactoryApoInfo
    , Func<IRetourenServiceCommand> clientFactoryRetourenCommand
    , Func<IRetourenServiceQuery>      clientFactoryRetourenQuery
    , Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    )
      : this
      (
        AIT2AITErpServiceV1.Create(container, erpType, clientFactoryApoInfo, null, clientFactoryWareneingang),
        erpType,
        clientFactoryRetourenCommand,
        clientFactoryRetourenQuery,
        clientFactoryWareneingang
      ) {}


    /// <summary>Factory-Methode für DI - vor allem Unity.</summary>
    public static AIT2AITErpServiceV2 Create(
      IUnityContainer                  container,
      WawiTyp                          erpType,
      Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
      Func<IRetourenServiceCommand>    clientFactoryRetourenCommand,
      Func<IRetourenServiceQuery>      clientFactoryRetourenQuery,
      Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    ) => new AIT2AITErpServiceV2(
      container,
      erpType,
      clientFactoryApoInfo             ?? container.Resolve<Func<IApothekenInfoServiceQuery>>(),
      clientFactoryRetourenCommand     ?? container.Resolve<Func<IRetourenServiceCommand>>(),
      clientFactoryRetourenQuery       ?? container.Resolve<Func<IRetourenServiceQuery>>(),
      clientFactoryWareneingang        ?? container.Resolve<Func<IWareneingangsServiceQuery>>()
    );


    ///<inheritdoc />
    public override WareneingangPoco FindOneByKey(WareneingangPoco wareneingang)
    {
      var srvc = _clientFactoryWareneingang();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      return WareneingangConverter.Convert(
        srvc.FindOneByKey(new WareneingangDtoV1 { VorgangsNummer = wareneingang.Vorgangsnummer }), false
      );
    }

    ///<inheritdoc />
    public override List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since)
    {
      var srvc = _clientFactoryWareneingang();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // ToList forces the conversion while the client is still alive.
      return srvc.GetWareneingaengeModifiedSince(since).Select(d => WareneingangConverter.Convert(d, false)).ToList();
    }

    ///<inheritdoc />
    public override List<RetourePoco> GetRetourenModifiedSince(DateTime since)
    {
      var srvc = _clientFactoryRetourenQuery();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // Each DTO may convert into several models; SelectMany joins them into one list.
      return srvc.GetRetourenModifiedSince(since).SelectMany(RetoureConverter.Convert).ToList();
    }

    ///<inheritdoc />
    public override IErpServiceData.RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId)
    {
      // An empty list returns RetoureCreated.Empty without creating a client; a null list throws
      // NullReferenceException here.
      if (retoure.Count < 1)
        return IErpServiceData.RetoureCreated.Empty;

      return _clientFactoryRetourenCommand.CreateExecuteDispose(srvc =>
      {
        // All given models become DTOs that are merged into a single request: the positions of
        // every DTO are collected and put on the first DTO, whose other fields alone are sent.
        // Three DTOs with 2, 1 and 4 positions give one request with 7 positions.
        var dtoList = RetoureConverter.Convert(retoure);
        // ToList copies the positions before the next lines replace the first DTO's Positionen, so
        // that DTO's own positions are kept instead of being read from the list being assigned.
        var pos = dtoList.SelectMany(k => k.Positionen).ToList();
        var rtn = dtoList.First();
        rtn.Positionen = pos;
        // The service answer is converted back into models; the failure list is always empty, so a
        // failing service call surfaces as an exception rather than as an entry.
        return new IErpServiceData.RetoureCreated(RetoureConverter.Convert(srvc.CreateLieferantenRetoureOhneEntgelt(rtn, erpUserId)), ImmutableList<(RetourePoco old, Exception exc)>.Empty);
      });
    }

    ///<inheritdoc />
    public override OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported()
    {
      // Only EUROPHARM reports support, every other type gets No_NotByThisKind; the create method
      // itself does not check the type.
      if (_erpType == WawiTyp.EUROPHARM)
        return OperationSupportedEnum.Yes;
      return OperationSupportedEnum.No_NotByThisKind;
    }
  }
}
