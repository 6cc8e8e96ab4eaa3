namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Alle counts every enrolment, while Einschreibung counts only real enrolments.
    /// </summary>
    public enum EinschreiberRelevanzEnum
    {
        /// <summary>
        /// Alle Einschreiber
        /// </summary>
        Alle = 1,
        /// <summary>
        /// Nur "echte" Einschreibungen
        /// </summary>
        Einschreibung = 2,
        PZNRelevant = 3,
        OhnePZNRelevant = 4,
    }
}
