using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using JetBrains.Annotations;

namespace QUAVABEX.Tools
{
    /// <summary>
    /// Using(){}-basierte Zeitmessung.
    /// </summary>
    public class TimeMeasure : IDisposable
    {
        [CanBeNull]
        public static ILogger DefaultLogger{ get; set; }


        /// <summary>
        /// Designer mode gets a NullLogger so that logging does nothing there. Outside the
        /// designer, DefaultLogger stays null until it is set.
        /// </summary>
        static TimeMeasure()
        {
            //Im Designer-Modus einen NullLogger verwenden.
            if(LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                DefaultLogger = NullLogger.Instance;
        }


        /// <summary>
        /// May be null. Every log call uses ?. so that measuring works without a logger.
        /// </summary>
        private readonly ILogger _logger;

        private string _message;
        private bool _asInfo;
        protected DateTime _startTime;




        /// <summary>
        /// Ein 'using' um die Zeit zu messen.
        /// </summary>
        /// <param name="message">optional</param>
        /// <param name="asInfo"></param> Dies übergeben statt ein public ILogger Logger {set;} anzulegen, damit nicht nachträglich geändert werden kann.
        [DebuggerStepThrough]
        public TimeMeasure(string message = null, bool asInfo = false)
            : this(DefaultLogger, message, asInfo)
        {
        }
        /// <summary>
        /// Ein 'using' um die Zeit zu messen.
        /// </summary>
        /// <param name="logger">optional, wenn auch kein DefaultLogger gesetzt</param>
        /// <param name="message">optional</param>
        /// <param name="asInfo"></param> Dies übergeben statt ein public ILogger Logger {set;} anzulegen, damit nicht nachträglich geändert werden kann.
        [DebuggerStepThrough]
        public TimeMeasure(ILogger logger, string message = null, bool asInfo = false)
        {
            _logger = logger;
            // DateTime.Now is the wall clock, so a clock change during the measurement distorts
            // the result.
            _startTime = DateTime.Now;

            _message = message;
            _asInfo = asInfo;

            //Start-Zeile
            if(!string.IsNullOrEmpty(_message)) 
            {
                // Begin and End lines are only written when a message is set. Without one, only
                // explicit Log calls write anything.
                _logger?.Log(_asInfo ? LogLevel.Information : LogLevel.Debug, "Begin - {0}", message);
            }
        }

        public string Message { 
            get => _message; 
            set => _message = value;
        }

        /// <summary>
        /// Convert.ToInt32 rounds and throws OverflowException beyond int.MaxValue ms (about 24.8
        /// days). The result is then widened to long.
        /// </summary>
        public long Time => Convert.ToInt32((DateTime.Now - _startTime).TotalMilliseconds);

        public double TimePrecise => (DateTime.Now - _startTime).TotalMilliseconds;


        public void Log(string message, bool asInfo = false, long minTimeForLog = 0)
        {
            // Strictly greater: with the default 0, a zero-millisecond time is not logged.
            if (Time > minTimeForLog)
            {
                // Time is read a second time here, so the logged value can be slightly larger than
                // the one just compared.
                _logger?.Log(asInfo ? LogLevel.Information : LogLevel.Debug, "{0} ms - {1}", Time, message);
            }
        }

        /// <summary>
        /// The interval ends at the log call, and the next one starts from here.
        /// </summary>
        public void LogAndReset(string message, bool asInfo = false)
        {
            Log(message, asInfo);
            Reset();
        }

        public void Reset()
        {
            _startTime = DateTime.Now;
        }



        /// <summary>
        /// Gibt die Ende-Zeile mit der gemessenen Zeit aus, falls eine Nachricht gesetzt ist.
        /// </summary>
        public void Dispose()
        {
            if (!string.IsNullOrEmpty(_message))
            {
                //Ende-Zeile
                _logger?.Log(_asInfo ? LogLevel.Information : LogLevel.Debug, "End - {0} ms - {1}", Time, _message);
            }
        }
    }
}
