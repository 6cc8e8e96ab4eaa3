namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Proportional adds the target per enrolment, so three enrolments with a target of 5 give 15.
    /// Zielmengen sets exactly 5.
    /// </summary>
    public enum EinschreiberAufstockungEnum
    {
        /// <summary>
        /// die Rücktreibermenge wird um den Zielaufstockungswert pro Einschreiber auf ein vielfaches des Zielaufstockungswertes erhöht.
        /// </summary>
        Proportional = 1,
        /// <summary>
        /// die Rücktreibermenge wird bei jedem Einschreiber auf den exakten Zielaufstockungswert erhöht. 
        /// </summary>
        Zielmengen = 2,
        Pack_Anbruchpack_7 = 3,
        Pack_Anbruchpack_2 = 4,
        Einkaufsmengen = 1000,
        Einschreibemenge = 1001,
    }
}
