using JALRINIX.Common.Model;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
  #pragma warning disable CS1591

  ///<summary>Abstrakte Basisklasse für eine Classenhierarchie mit Versionsunterschieden ausgehend 
  ///         <see cref="IErpService"/>.</summary>
  public abstract class AIT2AITErpServiceV10AndNewerNotSupported: IErpServiceAbstract
  {
    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="AIT2AITErpServiceV10AndNewerNotSupported"/>-Klasse.
    /// </summary>
    /// <param name="version">Version der Schnittstelle, die diese Klasse implementiert.</param>
    /// <param name="previousVersionImpl">Die vorherige Version der Implementierung.</param>
    /// <param name="erpType">Der ERP-Typ.</param>
    protected AIT2AITErpServiceV10AndNewerNotSupported
    (
      int               version
    , IErpServiceAbstract previousVersionImpl
    , WawiTyp             erpType
    )
      : base(version, previousVersionImpl, erpType) { }
  }
}
