namespace JALRINIX.Common.Model
{
    /// <summary>
    /// This chooses what follows a finance export: post at once, create no draft, or create an
    /// agenda entry.
    /// </summary>
    public enum FibuExportEntwurfEnum
    {
        /// <summary>
        /// Sofort buchen
        /// </summary>
        Sofort = 1,
        /// <summary>
        /// Keinen Entwurf erstellen
        /// </summary>
        Keinen = 2,
        /// <summary>
        /// Agendaeintrag erstellen
        /// </summary>
        Agendaeintrag = 3
    }
}
