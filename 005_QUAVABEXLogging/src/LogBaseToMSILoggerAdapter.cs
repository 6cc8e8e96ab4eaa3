using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Ein <see cref="ILogger"/>, der jeden zugelassenen Aufruf als <see cref="LogOutputBufferItem"/>
    /// an ein <see cref="ILogBase"/> weitergibt.
    /// </summary>
    public class LogBaseToMSILoggerAdapter : ILogger
    {
        private static readonly int CurrentProcessId = Process.GetCurrentProcess().Id;

        private readonly ILogBase _logBase;
        private readonly string _name;
        private readonly Func<string, LogLevel, bool> _filter;
        private readonly IExternalScopeProvider _scopeProvider;

        public LogBaseToMSILoggerAdapter(ILogBase logBase, string name, Func<string, LogLevel, bool> filter, IExternalScopeProvider scopeProvider)
        {
            _logBase = logBase ?? throw new ArgumentNullException(nameof(logBase));
            _name = name;
            _filter = filter;
            _scopeProvider = scopeProvider;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            if (logLevel == LogLevel.None)
                return false;
            return _filter == null || _filter(_name, logLevel);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return _scopeProvider?.Push(state) ?? NullScope.Instance;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // Ein schon fertiger Eintrag (siehe QUAVABEXLoggerExtensions.Log) wird unverändert übernommen.
            if (state is LogOutputBufferItem bufferItem)
            {
                _logBase.AddToLog(bufferItem);
                return;
            }

            var message = formatter != null ? formatter(state, exception) : state?.ToString();
            var scopes = new List<object>();
            _scopeProvider?.ForEachScope((scope, list) => list.Add(scope), scopes);

            _logBase.AddToLog(new LogOutputBufferItem(CurrentProcessId,
                Thread.CurrentThread.ManagedThreadId,
                ToLogType(logLevel),
                message,
                exception,
                _name,
                eventId.Name,
                scopes));
        }

        private static LogType ToLogType(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace: return LogType.Trace;
                case LogLevel.Debug: return LogType.Debug;
                case LogLevel.Information: return LogType.Info;
                case LogLevel.Warning: return LogType.Warning;
                default: return LogType.Error;
            }
        }

        private class NullScope : IDisposable
        {
            public static readonly NullScope Instance = new NullScope();

            public void Dispose()
            {
            }
        }
    }
}
