namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service zur Abfrage von Features.
    /// </summary>
    public interface IFeatureService
    {
        /// <summary>
        /// Prüft ob das übergebene Feature eingeschaltet ist.
        /// </summary>
        /// <param name="flag">Das zu prüfende Feature.</param>
        /// <returns><see cref="true"/> wenn das Feature eingeschaltet ist; ansonsten <see cref="false"/></returns>
        bool IsEnabled(FeatureFlag flag);
    }
}
