using System.Collections.Generic;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
  #pragma warning disable CS1591
  ///<summary>Abstrakte Basisklasse für eine Classenhierarchie mit Versionsunterschieden ausgehend 
  ///         <see cref="IErpService"/>.</summary>
  public abstract class AIT2AITErpServiceV3AndNewerNotSupported: AIT2AITErpServiceV4AndNewerNotSupported
  {  
    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="AIT2AITErpServiceV3AndNewerNotSupported"/>-Klasse.
    /// </summary>
    /// <param name="version">Version der Schnittstelle, die diese Klasse implementiert.</param>
    /// <param name="previousVersionImpl">Die vorherige Version der Implementierung.</param>
    /// <param name="erpType">Der ERP-Typ.</param>
    protected AIT2AITErpServiceV3AndNewerNotSupported
    (
      int               version
    , IErpServiceAbstract previousVersionImpl
    , WawiTyp             erpType
    )
      : base(version, previousVersionImpl, erpType) { }

    ///<inheritdoc />
    public override List<WareneingangPoco> GetRueckstaende()
    => throw new OperationNotSupportedInVersionException(_version, 3, nameof(GetRueckstaende));
     
    ///<inheritdoc />
    public override OperationSupportedEnum GetRueckstaende_IsSupported() => OperationSupportedEnum.No_NotByThisVersion;
  }
}
