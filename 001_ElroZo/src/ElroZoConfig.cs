/*
 * Holds the library's logger factory; assigning it also creates DefaultLogger under the category
 * "ElroZo.DefaultLogger" for use inside the assembly.
 */
namespace ElroZo
{
    public static class ElroZoConfig
    {
        static Microsoft.Extensions.Logging.ILoggerFactory _loggerFactory;
        public static Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory
        {
            get
            {
                return _loggerFactory;
            }
            set
            {
                _loggerFactory = value;
                // Assigning null throws here after the field is already set, since CreateLogger is
                // called on the new value.
                DefaultLogger = _loggerFactory.CreateLogger(typeof(ElroZoConfig).Namespace + ".DefaultLogger");
            }
        }
        
        internal static Microsoft.Extensions.Logging.ILogger DefaultLogger { get; private set; }
    }
}
