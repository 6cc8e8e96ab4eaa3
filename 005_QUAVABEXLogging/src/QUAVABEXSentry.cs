/*
 * Forwards exceptions to an optional Sentry integration assembly loaded at run time from a fixed
 * path. An init method loads that assembly by reflection, calls its own init and caches MethodInfo
 * handles in static fields; the logging methods then invoke those handles. Until an init succeeds
 * every handle is null, so logging calls do nothing and IsERTestSetV1 returns false. All reporting
 * paths share one stored hash code, which drops an exception repeated back to back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.Logging
{
    public static class QUAVABEXSentry
    {
        /// <summary>
        /// Master switch checked first by every entry point. When false, the init methods return a
        /// message and the logging methods return at once.
        /// </summary>
        private static readonly bool bSentryEnabled = true;
        /// <summary>
        /// Hash code of the last exception handed to the reporting step; zero until the first
        /// report.
        /// </summary>
        private static int _ExHashcode = 0;
        private static MethodInfo _isERTestSet = null; // IsERTestSetV1

        private static MethodInfo _sentryLogException = null;

        private static MethodInfo
            _sentryLogExceptionUnhandled = null;

        private static MethodInfo _sentryLogExceptionInfo = null;
        private static MethodInfo _sentryLogExceptionDebug = null;

        /// <summary>
        /// Variant of InitSentryV2 that takes an ILogger and wraps its four log levels as
        /// delegates. It resolves only LogExceptionV1 and IsERTestSetV1, so unhandled, info and
        /// debug reports later fall back to LogExceptionV1.
        /// </summary>
        public static string InitSentryV2a(ILogger logger)
        {
            if (!bSentryEnabled)

            {
                return "Sentry is disabled by bSentryEnabled";
            }

            try
            {
                string strSentryDLLPath = @"C:\PROKAS2\Sentry.Net\QUAVABEX.SentryDotNet.dll";

                if (File.Exists(strSentryDLLPath))
                {
                    Type sentryType = Assembly.LoadFrom(strSentryDLLPath).GetType("QUAVABEX.SentryDotNet.QUAVABEXSentry");
                    var result = sentryType.GetMethod("InitSentryV2").Invoke(null, new object[]
                    {
                        new Action<string>(s => logger.LogDebug(s)),
                        (Action<string>) (s => logger.LogInformation(s)),
                        (Action<string>) (s => logger.LogWarning(s)),
                        (Action<string>) (s => logger.LogError(s)),
                    });
                    _sentryLogException = sentryType.GetMethod("LogExceptionV1");
                    _isERTestSet = sentryType.GetMethod("IsERTestSetV1");
                    // A non-string return value from the remote init is reported as "[null]".
                    return result is string ? result as string : "[null]";
                }
                else
                {
                    logger?.LogInformation("DLL for Sentry does not exists (Path " + strSentryDLLPath + ").");
                    return "DLL for Sentry does not exists (Path " + strSentryDLLPath + ").";
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading or invoking is caught and returned as text instead of
                // thrown. It is also logged at Information level when a logger is given.
                logger?.LogInformation("Fehler beim Initialisieren von Sentry: " + ex.ToString());
                return "Fehler beim Initialisieren von Sentry: " + ex.ToString();
            }
        }

        /// <summary>
        ///     Dynamically load and call the required methods in Sentry DLL
        /// </summary>
        /// <param name="logDebug"></param>
        /// <param name="logInfo"></param>
        /// <param name="logWarning"></param>
        /// <param name="logErrorOrFatal"></param>
        /// <returns></returns>
        public static string InitSentryV2(Action<string> logDebug, Action<string> logInfo, Action<string> logWarning,
            Action<string> logErrorOrFatal)
        {
            if (!bSentryEnabled)
            {
                return "Sentry is disabled by bSentryEnabled";
            }

            try
            {
                string strSentryDLLPath = @"C:\PROKAS2\Sentry.Net\QUAVABEX.SentryDotNet.dll";

                if (File.Exists(strSentryDLLPath))
                {
                    Type sentryType =
                        Assembly.LoadFrom(strSentryDLLPath).GetType("QUAVABEX.SentryDotNet.QUAVABEXSentry");
                    var result = sentryType.GetMethod("InitSentryV2").Invoke(null,
                        new object[] {logDebug, logInfo, logWarning, logErrorOrFatal});
                    // GetMethod yields null for a name the assembly lacks. A missing unhandled,
                    // info or debug handle falls back to LogExceptionV1 at call time, and a
                    // repeated init overwrites all cached handles.
                    _sentryLogException = sentryType.GetMethod("LogExceptionV1");
                    _sentryLogExceptionUnhandled = sentryType.GetMethod("LogExceptionV1Unhandled");
                    _sentryLogExceptionInfo = sentryType.GetMethod("LogExceptionV1Info");
                    _sentryLogExceptionDebug = sentryType.GetMethod("LogExceptionV1Debug");
                    _isERTestSet = sentryType.GetMethod("IsERTestSetV1");
                    return result is string ? result as string : "[null]";
                }
                else
                {
                    if (logInfo != null)
                    {
                        logInfo.Invoke("DLL for Sentry does not exists (Path " + strSentryDLLPath + ").");
                    }

                    return "DLL for Sentry does not exists (Path " + strSentryDLLPath + ").";
                }
            }
            catch (Exception ex)
            {
                if (logInfo != null)
                {
                    logInfo.Invoke("Fehler beim Initialisieren von Sentry: " + ex.ToString());
                }

                return "Fehler beim Initialisieren von Sentry: " + ex.ToString();
            }
        }

        public static bool IsERTestSetV1()
        {
            // Null when init has not run, when the method was not found, or when it returns a
            // non-bool; each of these cases gives false.
            var result = (_isERTestSet?.Invoke(null, null) as bool?);
            return result == null ? false : result.Value;
        }

        public static void LogExceptionSentryV1(Exception ex)
        {
            LogExceptionSentryV1Impl(ex, false);
        }

        public static void LogUnhandledExceptionSentryV1(Exception ex)
        {
            LogExceptionSentryV1Impl(ex, true);
        }

        private static void LogExceptionSentryV1Impl(Exception ex, bool bUnhandled)
        {
            if (!bSentryEnabled)
                return;

            // Skips an exception whose hash code equals the last one reported, for example the
            // same instance passed to LogExceptionSentryV1 and then to the unhandled handler. The
            // hash is stored only after the invoke returns, so a throwing invoke leaves the old
            // value in place.
            if (_ExHashcode == ex.GetHashCode())
                return;
            // Unhandled reports use the dedicated method when it was resolved. Otherwise, and for
            // all handled reports, LogExceptionV1 is used.
            var method = (bUnhandled ? _sentryLogExceptionUnhandled : null) ?? _sentryLogException;
            method?.Invoke(null, new object[] {ex});
            _ExHashcode = ex.GetHashCode();
        }

        public static void LogExceptionSentryInfoV1(Exception ex)
        {
            LogExceptionSentryInfoOrDebug(ex, true);
        }

        public static void LogExceptionSentryDebugV1(Exception ex)
        {
            LogExceptionSentryInfoOrDebug(ex, false);
        }

        private static void LogExceptionSentryInfoOrDebug(Exception ex, bool bInfo)
        {
            if (!bSentryEnabled)
                return;

            if (_ExHashcode == ex.GetHashCode())
                return;
            // Uses the info or debug method when it was resolved, else LogExceptionV1. This path
            // shares the same duplicate check as the other reports.
            var method = (bInfo ? _sentryLogExceptionInfo : _sentryLogExceptionDebug) ?? _sentryLogException;
            method?.Invoke(null, new object[] {ex});
            _ExHashcode = ex.GetHashCode();
        }

        public static void OnUnhandledExceptionV1(UnhandledExceptionEventArgs e)
        {
            // Thrown objects that are not Exceptions are ignored; Exceptions are reported as
            // unhandled.
            if (e.ExceptionObject is System.Exception)
            {
                LogExceptionSentryV1Impl(e.ExceptionObject as System.Exception, true);
            }
        }

        public static void OnThreadExceptionV1(ThreadExceptionEventArgs e)
        {
            // Reported as unhandled, through the same duplicate check.
            if (e.Exception != null)
            {
                LogExceptionSentryV1Impl(e.Exception, true);
            }
        }
    }
}
