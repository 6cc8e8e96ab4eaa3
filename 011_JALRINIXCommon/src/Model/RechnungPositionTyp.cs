namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Typen von Rechnungspositionen (Tageslieferscheine einer Sammelrechnung), die das Lesen der
    /// Rechnungen gesondert behandelt.
    /// </summary>
    public static class RechnungPositionTyp
    {
        /// <summary>
        /// Überschriftszeile einer Rechnung. Als Tageslieferschein-Typ wird sie nicht gespeichert,
        /// daher ein Wert außerhalb der gespeicherten Typen: jede gelesene Position ist keine
        /// Überschrift.
        /// </summary>
        public const TageslieferscheinTyp Subheader = (TageslieferscheinTyp)(-1);
    }
}
