using System;
using Microsoft.Extensions.Logging;
using Unity.Extension;

namespace QUAVABEX.Unity
{
    /// <summary>
    /// Container-Erweiterung, die jede Registrierung (Typ und Instanz) auf Debug-Stufe
    /// protokolliert, damit beim Start nachvollziehbar ist, was der Container kennt.
    /// </summary>
    public class RegistrationTrackingExtension : UnityContainerExtension
    {
        private readonly ILogger _logger;

        public RegistrationTrackingExtension(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null) throw new ArgumentNullException(nameof(loggerFactory));
            _logger = loggerFactory.CreateLogger<RegistrationTrackingExtension>();
        }

        protected override void Initialize()
        {
            Context.Registering += (sender, e) =>
                _logger.LogDebug("Registrierung {from} -> {to} ({name}, {lifetime})", e.TypeFrom?.FullName, e.TypeTo?.FullName, e.Name, e.LifetimeManager?.GetType().Name);
            Context.RegisteringInstance += (sender, e) =>
                _logger.LogDebug("Registrierung Instanz {type} ({name})", e.RegisteredType?.FullName, e.Name);
        }
    }
}
