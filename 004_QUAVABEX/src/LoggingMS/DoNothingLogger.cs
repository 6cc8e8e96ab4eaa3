/*
 * A logger that accepts every call and writes nothing. IsEnabled is always true, Log discards its
 * input, and BeginScope returns a scope that does nothing when disposed. The generic subclass only
 * adds ILogger<T> typing.
 */
using System;
using Microsoft.Extensions.Logging;

namespace QUAVABEX.LoggingMS
{
   public class DoNothingLogger : ILogger
   {
      public IDisposable BeginScope<TState>(TState state)
      {
         return new DoNothingLoggerScope();
      }

      /// <summary>
      /// Because this returns true, callers that check IsEnabled first still prepare entries, which
      /// Log then drops.
      /// </summary>
      public bool IsEnabled(LogLevel logLevel)
      {
         return true;
      }

      public void Log<TState>(
         LogLevel logLevel,
         EventId eventId,
         TState state,
         Exception exception,
         Func<TState, Exception, string> formatter)
      {
      }

      private class DoNothingLoggerScope : IDisposable
      {
         public void Dispose()
         {
         }
      }
   }

   public class DoNothingLogger<T> : DoNothingLogger, ILogger<T>
   {
   }
}
