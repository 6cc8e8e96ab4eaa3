/*
 * Serves ERP reads for AIT² through the version-1 service contracts: pharmacy info, goods receipts
 * and returns, each converted from contract DTOs into the program's own models. Every method
 * creates a new client from one of three factories, makes one call, converts the answer and
 * disposes the client, so no client is shared between calls. Create fills any factory passed as
 * null from the Unity container before calling the constructor. The base class receives no
 * previous implementation, so this instance is the end of the version chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAVABEX.Disposable;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v1;
using JALRINIX.DataService.Modules.ERP.Converter;

using Unity;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
  #pragma warning disable CS1591

  ///<summary>Version-1-Implementierung des <see cref="IErpService"/>-Interfaces für AIT².</summary>
  public class AIT2AITErpServiceV1 : AIT2AITErpServiceV2AndNewerNotSupported, IErpService
  {
    /// <summary>
    /// Factories rather than client instances are kept, so every call gets its own short-lived
    /// client.
    /// </summary>
    private readonly Func<IApothekenInfoServiceQuery> _clientFactoryApoInfo;
    private readonly Func<IRetourenServiceQuery>      _clientFactoryRetouren;
    private readonly Func<IWareneingangsServiceQuery> _clientFactoryWareneingang;

    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="AIT2AITErpServiceV1"/>-Klasse.
    /// </summary>
    /// <param name="erpType">ERP-Typ.</param>
    /// <param name="clientFactoryApoInfo">Factory für <see cref="IApothekenInfoServiceQuery"/>.</param>
    /// <param name="clientFactoryRetouren">Factory für <see cref="IRetourenServiceQuery"/>.</param>
    /// <param name="clientFactoryWareneingang">Factory für <see cref="IWareneingangsServiceQuery"/>.</param>
    public AIT2AITErpServiceV1(
      WawiTyp                                                    erpType,
      Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
      Func<IRetourenServiceQuery>      clientFactoryRetouren,
      Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    )
      : base(1, erpType)
    {
      // A null factory fails here at construction, not later on first use; Create avoids this by
      // resolving null factories from the container first.
      _clientFactoryApoInfo     = clientFactoryApoInfo     ?? throw new ArgumentNullException(nameof(clientFactoryApoInfo));
      _clientFactoryWareneingang = clientFactoryWareneingang ?? throw new ArgumentNullException(nameof(clientFactoryWareneingang));
      _clientFactoryRetouren     = clientFactoryRetouren     ?? throw new ArgumentNullException(nameof(clientFactoryRetouren));
    }


    /// <summary>Factory-Methode für DI - vor allem Unity.</summary>
    public static AIT2AITErpServiceV1 Create(
      IUnityContainer                  container,
      WawiTyp                          erpType,
      Func<IApothekenInfoServiceQuery> clientFactoryApoInfo,
      Func<IRetourenServiceQuery>      clientFactoryRetouren,
      Func<IWareneingangsServiceQuery> clientFactoryWareneingang
    ) => new AIT2AITErpServiceV1(
      erpType,
      clientFactoryApoInfo     ?? container.Resolve<Func<IApothekenInfoServiceQuery>>(),
      clientFactoryRetouren     ?? container.Resolve<Func<IRetourenServiceQuery>>(),
      clientFactoryWareneingang ?? container.Resolve<Func<IWareneingangsServiceQuery>>()
    );


    ///<inheritdoc />
    public override ApothekenInfoDtoV4 GetApothekenInfo() =>
      _clientFactoryApoInfo.CreateExecuteDispose(
        srvc => ApothekenInfoConverter.ConvertToCurrent(srvc.GetGeneralInfo())
      );

    ///<inheritdoc />
    public override WareneingangPoco FindOneByKey(WareneingangPoco wareneingang)
    {
      var srvc = _clientFactoryWareneingang();
      // The using declaration disposes this wrapper when the method exits, also on exceptions; its
      // action disposes the client only if the client implements IDisposable.
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // Only the Vorgangsnummer of the given model goes into the lookup DTO; every other field of
      // it is ignored.
      return WareneingangConverter.Convert(
        srvc.FindOneByKey(new WareneingangDtoV1 { VorgangsNummer = wareneingang.Vorgangsnummer }), false
      );
    }


    ///<inheritdoc />
    public override List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since)
    {
      var srvc = _clientFactoryWareneingang();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // ToList runs the conversion before the method returns and the client is disposed, so no
      // deferred enumeration outlives the client.
      return srvc.GetWareneingaengeModifiedSince(since).Select(d => WareneingangConverter.Convert(d, false)).ToList();
    }


    ///<inheritdoc />
    public override List<RetourePoco> GetRetourenModifiedSince(DateTime since)
    {
      var srvc = _clientFactoryRetouren();
      using var disposableClient = new ExecuteAroundLifetime(() => (srvc as IDisposable)?.Dispose());

      // SelectMany flattens because each returned DTO may convert into several models: two DTOs
      // yielding 2 and 1 models give a list of 3.
      return srvc.GetRetourenModifiedSince(since).SelectMany(RetoureConverter.Convert).ToList();
    }
  }
}
