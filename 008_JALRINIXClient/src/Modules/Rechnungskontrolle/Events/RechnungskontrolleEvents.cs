using Prism.Events;

namespace JALRINIX.Client.Modules.Rechnungskontrolle.Events
{
  /// <summary>
  ///   Teilt mit, dass Änderungen im Tageslieferschein durchgeführt wurden.
  /// </summary>
  public class TageslieferscheinUpdateEvent : PubSubEvent
  {
  }

  /// <summary>
  ///   Teilt mit, dass Änderungen in der Gutschrift durchgeführt wurden.
  /// </summary>
  public class GutschriftUpdateEvent : PubSubEvent
  {
  }

  /// <summary>
  ///   Teilt mit, dass Änderungen im Alphaschein durchgeführt wurden.
  /// </summary>
  public class AlphascheinUpdateEvent : PubSubEvent
  {
  }

  /// <summary>
  ///   Teilt mit, dass Änderungen in der Evidenz durchgeführt wurden.
  /// </summary>
  public class EvidenzUpdateEvent : PubSubEvent
  {
  }

  /// <summary>
  ///   Event für die Suche in der Rechnungskontrolle
  /// </summary>
  public class RechnungskontrolleSearchTextChanged : PubSubEvent<string>
  {
  }
}
