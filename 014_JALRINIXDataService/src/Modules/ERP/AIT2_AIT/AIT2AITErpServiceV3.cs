/*
 * Serves AIT² ERP operations through the version-3 contracts and adds reading backlog goods
 * receipts (GetRueckstaende), which this version reports as always supported. It wraps a version-2
 * instance as previous implementation, and the Unity constructor builds the whole chain at once:
 * AIT2AITErpServiceV2.Create, whose constructor in turn calls AIT2AITErpServiceV1.Create. Reads
 * share one pattern: a fresh client from a factory per call, one request, conversion to models,
 * disposal at method exit. Support for return creation again depends on _erpType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAVABEX.Disposable;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v3;
using JALRINIX.DataService.Modules.ERP.Converter;

using Unity;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
  #pragma warning disable CS1591

  /// <summary>
  /// The version number 3 and the wrapped version-2 instance go to the base class constructor
  /// below.
  /// </summary>
  public class AIT2AITErpServiceV3: AIT2AITErpServiceV4AndNewerNotSupported, IErpService
  {
    #pragma warning restore CS1591

    /// <summary>
    /// Factories, not clients, are stored so that each call opens and closes its own client; built
    /// through the Unity constructor, they are the same ones handed to the version-2 instance.
    /// </summary>
    private readonly Func<IRetourenServiceCommand> _clientFactoryRetourenCommand;
    private readonly Func<IRetourenServiceQuery>   _clientFactoryRetourenQuery;
    private readonly Func<IWareneingangsServiceQuery> _clientFactoryWareneingang;


    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="AIT2AITErpServiceV3"/>-Klasse.
    /// </summary>
    /// <param name="v2">Die zweite Version.</param>
    /// <param name="erpType">Der ERP-Typ.</param>
    /// <param name="clientFactoryRetourenCommand">Die Client-Factory für <see cref="IRetourenServiceCommand"/>.</param>
    /// <param name="clientFactoryRetourenQuery">Die Client-Factory für <see cref="IRetourenServiceQuery"/>.</param>
    /// <param name="clientFactoryWareneingang">Die Client-Factory für <see cref="IWareneingangsServiceQuery"/>.</param>
    public AIT2AITErpServiceV3
    (
      AIT2AITErpServiceV2                     v2
    , WawiTyp                               erpType
    , Func<IRetourenServiceCommand> clientFactoryRetourenCommand
    , Func<IRetourenServiceQuery>   clientFactoryRetourenQuery
    , Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    )
      : base(3, v2, erpType)
    {
      // Null factories fail construction at once; the static Create resolves them from the
      // container first.
      _clientFactoryRetourenCommand  = clientFactoryRetourenCommand  ?? throw new ArgumentNullException(nameof(clientFactoryRetourenCommand));
      _clientFactoryRetourenQuery     = clientFactoryRetourenQuery     ?? throw new ArgumentNullException(nameof(clientFactoryRetourenQuery));
      _clientFactoryWareneingang      = clientFactoryWareneingang      ?? throw new ArgumentNullException(nameof(clientFactoryWareneingang));
    }


    /// <summary>
    /// Unity calls this constructor; it passes all its factories to AIT2AITErpServiceV2.Create, so
    /// versions 2 and 3 share them, and only the version-1 returns query factory is resolved
    /// separately by AIT2AITErpServiceV1.Create.
    /// </summary>
    [InjectionConstructor]
    public AIT2AITErpServiceV3
    (
      IUnityContainer                  container,
      WawiTyp                          erpType,
      Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
      Func<IRetourenServiceCommand>    clientFactoryRetourenCommand,
      Func<IRetourenServiceQuery>      clientFactoryRetourenQuery,
      Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    )
      : this(
        AIT2AITErpServiceV2.Create(
          container,
          erpType,
          clientFactoryApoInfo,
          clientFactoryRetourenCommand,
          clientFactoryRetourenQuery,
          clientFactoryWareneingang
        ),
        erpType,
        clientFactoryRetourenCommand,
        clientFactoryRetourenQuery,
        clientFactoryWareneingang
      ) {

      }

    /// <summary>Factory-Methode für DI - vor allem Unity.</summary>
    public static AIT2AITErpServiceV3 Create(
      IUnityContainer                  container,
      WawiTyp                          erpType,
      Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
      Func<IRetourenServiceCommand>    clientFactoryRetourenCommand,
      Func<IRetourenServiceQuery>      clientFactoryRetourenQuery,
      Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    ) => new AIT2AITErpServiceV3(
      container,
      erpType,
      clientFactoryApoInfo           ?? container.Resolve<Func<IApothekenInfoServiceQuery>>(),
      clientFactoryRetourenCommand   ?? container.Resolve<Func<IRetourenServiceCommand>>(),
      clientFactoryRetourenQuery      ?? container.Resolve<Func<IRetourenServiceQuery>>(),
      clientFactoryWareneingang       ?? container.Resolve<Func<IWareneingangsServiceQuery>>()
    );


    ///<inheritdoc />
    public override WareneingangPoco FindOneByKey(WareneingangPoco wareneingang)
    {
      var srvc = _clientFactoryWareneingang();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // Only the Vorgangsnummer of the given model is used for the lookup.
      return WareneingangConverter.Convert(
        srvc.FindOneByKey(new WareneingangDtoV1 { VorgangsNummer = wareneingang.Vorgangsnummer }), false
      );
    }


    ///<inheritdoc />
    public override List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since)
    {
      var srvc = _clientFactoryWareneingang();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // ToList converts every DTO before the client is disposed at method exit.
      return srvc.GetWareneingaengeModifiedSince(since).Select(d => WareneingangConverter.Convert(d, false)).ToList();
    }


    ///<inheritdoc />
    public override List<WareneingangPoco> GetRueckstaende()
    {
      // Backlog entries come from the goods-receipt client, not from a separate factory.
      var srvc = _clientFactoryWareneingang();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // The converter gets true here, whereas the other goods-receipt reads in this class pass
      // false.
      return srvc.GetRueckstaende().Select(d => WareneingangConverter.Convert(d, true)).ToList();
    }

    ///<inheritdoc />
    public override OperationSupportedEnum GetRueckstaende_IsSupported() => OperationSupportedEnum.Yes;


    ///<inheritdoc />
    public override List<RetourePoco> GetRetourenModifiedSince(DateTime since)
    {
      var srvc = _clientFactoryRetourenQuery();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // SelectMany flattens, since each DTO may convert into several return models.
      return srvc.GetRetourenModifiedSince(since).SelectMany(RetoureConverter.Convert).ToList();
    }

    ///<inheritdoc />
    public override OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported()
    {
      // Same rule as version 2: only EUROPHARM gets Yes, any other ERP type No_NotByThisKind.
      if (_erpType == WawiTyp.EUROPHARM)
        return OperationSupportedEnum.Yes;
      return OperationSupportedEnum.No_NotByThisKind;
    }
  }
}
