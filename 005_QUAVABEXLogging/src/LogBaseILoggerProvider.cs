/*
 * Hands out one cached adapter per category name that forwards to a shared ILogBase, each with a
 * level filter fixed when it is created. The filter is either the single function given to the
 * first constructor or, with the dictionary constructor, a minimum level looked up by the longest
 * dotted prefix of the name with "Default" as the last key; without any match the filter rejects
 * every message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Logging
{
    public class LogBaseILoggerProvider : ILoggerProvider
    {
        public const string LoggerTopLevelName = "Default";

        /// <summary>
        /// Since each filter is resolved when its adapter is created, later changes to the level
        /// dictionary only reach loggers created afterwards.
        /// </summary>
        private readonly ConcurrentDictionary<string, LogBaseToMSILoggerAdapter> _loggers =
            new ConcurrentDictionary<string, LogBaseToMSILoggerAdapter>();

        private readonly Func<string, LogLevel, bool> _dynamicNameLoglevelFilter;
        private readonly Dictionary<string, LogLevel> _staticNameActiveLogLevel;
        private readonly ILogBase _logInstance;

        public LogBaseILoggerProvider(ILogBase logInstance, Func<string, LogLevel, bool> filter)
        {
            _logInstance = logInstance;
            _dynamicNameLoglevelFilter = filter;
            _staticNameActiveLogLevel = null;
        }
        public LogBaseILoggerProvider(ILogBase logInstance, Dictionary<string, LogLevel> loglevelActive)
        {
            _logInstance = logInstance;
            _dynamicNameLoglevelFilter = null;
            _staticNameActiveLogLevel = loglevelActive;
        }
        public ILogger CreateLogger(string name) =>
            _loggers.GetOrAdd(name, CreateLoggerImplementation);

        private LogBaseToMSILoggerAdapter CreateLoggerImplementation(string name) =>
            new LogBaseToMSILoggerAdapter(_logInstance, name, GetFilter(name), new LoggerExternalScopeProvider());

        private Func<string, LogLevel, bool> GetFilter(string name)
        {
            if (_dynamicNameLoglevelFilter != null)
                return _dynamicNameLoglevelFilter;
            if (_staticNameActiveLogLevel != null)
            {
                foreach (var key in GetKeyPrefixes(name))
                {
                    // With entries "a" = Warning and "Default" = Error, the name "a.b" misses
                    // "a.b", matches "a", and so passes Warning and above.
                    if (_staticNameActiveLogLevel.TryGetValue(key, out var level))
                        return (messageName, messageLevel) => messageLevel >= level;
                }
            }
            // Reached with no dynamic filter and no matching key, not even "Default".
            return (_, __) => false;
        }

        /// <summary>
        /// Compute keys as a subset of the journey path.
        /// So "a.b.c" produces [ "a.b.c" , "a.b", "a",  "Default"]
        /// </summary>
        IEnumerable<string> GetKeyPrefixes(string name)
        {
            // Leading and trailing spaces are ignored; a null or blank name yields the key ""
            // before "Default".
            name = name?.Trim() ?? "";
            if (name == "")
                yield return "";
            while (name!="")
            {
                yield return name;
                var lastIndexOfDot = name.LastIndexOf('.');
                if (lastIndexOfDot == -1)
                    break;

                name = name.Substring(0, lastIndexOfDot);
            }

            yield return LoggerTopLevelName;
        }

        public void Dispose ()
        {
            // noop
        }
    }
}
