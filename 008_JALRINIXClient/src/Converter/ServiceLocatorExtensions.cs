using CommonServiceLocator;

namespace JALRINIX.Client.Converter
{
    /// <summary>
    /// Auflösen über den ServiceLocator, ohne Ausnahme, wenn der Dienst nicht registriert ist.
    /// </summary>
    internal static class ServiceLocatorExtensions
    {
        /// <summary>
        /// Der registrierte Dienst, oder default, wenn der Container ihn nicht auflösen kann.
        /// </summary>
        public static T TryResolve<T>(this IServiceLocator locator)
        {
            try
            {
                return locator.GetInstance<T>();
            }
            catch (ActivationException)
            {
                return default(T);
            }
        }
    }
}
