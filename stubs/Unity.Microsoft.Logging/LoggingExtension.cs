// Stand-in for Unity.Microsoft.Logging (not served by the registry): a container extension that
// lets the container hand out loggers made by a given ILoggerFactory.
using System;
using Microsoft.Extensions.Logging;
using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;

namespace Unity.Microsoft.Logging
{
    /// <summary>
    /// After this extension is added, resolving <see cref="ILogger{TCategoryName}"/> yields a logger of
    /// category T, and resolving the untyped <see cref="ILogger"/> as a dependency yields a logger named
    /// after the class that depends on it, both from the given factory. Explicit registrations of these
    /// types keep precedence.
    /// </summary>
    public class LoggingExtension : UnityContainerExtension
    {
        private readonly ILoggerFactory _loggerFactory;

        public LoggingExtension(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        protected override void Initialize()
        {
            // After the lifetime stage, so a registered instance has already been supplied.
            Context.Strategies.Add(new LoggerStrategy(_loggerFactory), UnityBuildStage.PreCreation);
        }

        private class LoggerStrategy : BuilderStrategy
        {
            /// <summary>Name of the logger when ILogger is resolved directly, not as a dependency.</summary>
            private const string DefaultCategory = "Default";

            private readonly ILoggerFactory _loggerFactory;

            public LoggerStrategy(ILoggerFactory loggerFactory)
            {
                _loggerFactory = loggerFactory;
            }

            public override void PreBuildUp(ref BuilderContext context)
            {
                if (context.Existing != null)
                    return;

                var type = context.Type;
                if (type == typeof(ILogger))
                {
                    context.Existing = _loggerFactory.CreateLogger(context.DeclaringType?.FullName ?? DefaultCategory);
                    context.BuildComplete = true;
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ILogger<>))
                {
                    context.Existing = Activator.CreateInstance(typeof(Logger<>).MakeGenericType(type.GetGenericArguments()), _loggerFactory);
                    context.BuildComplete = true;
                }
            }
        }
    }
}
