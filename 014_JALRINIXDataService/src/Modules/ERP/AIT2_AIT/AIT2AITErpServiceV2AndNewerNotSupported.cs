using System.Collections.Generic;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
  #pragma warning disable CS1591

  ///<summary>Abstrakte Basisklasse für eine Classenhierarchie mit Versionsunterschieden ausgehend 
  ///         <see cref="IErpService"/>.</summary>
  /// <remarks>Diese Methoden sind speziell für Datenserver-Versionen >=2 relevant.</remarks>
  public abstract class AIT2AITErpServiceV2AndNewerNotSupported: AIT2AITErpServiceV3AndNewerNotSupported
  {
    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="AIT2AITErpServiceV2AndNewerNotSupported" />-Klasse.
    /// </summary>
    /// <param name="version">Version der Schnittstelle, die diese Klasse implementiert.</param>
    /// <param name="erpType">Der ERP-Typ.</param>
    protected AIT2AITErpServiceV2AndNewerNotSupported(int version, WawiTyp erpType)
      : base(version, null, erpType)
    {
    }

    ///<inheritdoc />
    public override IErpServiceData.RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoureDto, string erpUserId)
    => throw new OperationNotSupportedInVersionException(_version, 2, nameof(CreateLieferantenRetoureOhneEntgelt));

    ///<inheritdoc />
    public override OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported() => OperationSupportedEnum.No_NotByThisVersion;
  }
}
