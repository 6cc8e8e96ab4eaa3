using JALRINIX.Common.Model.Data;
using Prism.Events;

namespace JALRINIX.Client.Modules.Rechnungskontrolle.Events
{
  /// <summary>
  ///   Zeigt den Beleg eines Prozesskettenlogs zur Bearbeitung an.
  /// </summary>
  public class BelegketteStartEvent : PubSubEvent<BelegketteInfo> { }

  /// <summary>
  ///   Rechnungskontrolle benachrichtigen, dass Belege der Prozesskette bearbeitet wurden.
  /// </summary>
  public class BelegketteEndeEvent : PubSubEvent { }
}
