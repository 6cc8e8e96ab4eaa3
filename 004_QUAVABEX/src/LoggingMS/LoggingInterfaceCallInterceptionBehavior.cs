/*
 * A Unity interception behavior that logs each intercepted call. It writes an information entry
 * before passing the call down the pipeline and a debug entry after the call returns. It uses the
 * target's own ILogger field when reflection finds one. Otherwise it asks the factory for a logger
 * for the declaring type. Special-name methods pass through without logging.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUAVABEX.LoggingMS;
using Microsoft.Extensions.Logging;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace QUAVABEX.LoggingMS
{
   public class LoggingInterfaceCallInterceptionBehavior : IInterceptionBehavior
   {
      private readonly ILoggerFactory _loggerFactory;

      public LoggingInterfaceCallInterceptionBehavior(ILoggerFactory loggerFactory)
      {
         this._loggerFactory = loggerFactory;
      }

      public bool WillExecute => true;

      public IEnumerable<System.Type> GetRequiredInterfaces()
      {
         return System.Type.EmptyTypes;
      }
      

      public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
      {
         // IsSpecialName covers property getters and setters, event accessors and operators, so
         // these are forwarded without any log entries.
         if (input.MethodBase.IsSpecialName)
         {
            return getNext()(input, getNext);
         }

         // The field is read from the intercepted target instance. If no field matches, or the
         // field holds null, the factory is used instead.
         var logger = FindLoggerFieldFor(input.MethodBase.DeclaringType)?.GetValue(input.Target) as ILogger;
         if (logger == null)
         {
            logger = _loggerFactory.CreateLogger(input.MethodBase.DeclaringType);
         }

         logger?.LogInformation("Calling method {0}", input.MethodBase.Name);
         var methodReturn = getNext()(input, getNext);
         logger?.LogDebug("Returned from calling method {0}", input.MethodBase.Name);
         return methodReturn;
      }
      
      private static FieldInfo FindLoggerFieldFor(System.Type type)
      {
         // A field matches only if it is declared exactly as ILogger, so an ILogger<T> field is
         // not picked up.
         var matchingFields =
            type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
               .Where(
                  field => field.FieldType == typeof(ILogger))
               .ToList();

         // When there are several ILogger fields, those named logger or _logger win. Otherwise the
         // first field in reflection order is used, and that order is not guaranteed.
         if (matchingFields.Count > 1)
         {
            var byName =
               matchingFields.Where(field => field.Name == "logger" || field.Name == "_logger")
                  .ToList();
            if (byName.Any())
            {
               matchingFields = byName;
            }
         }

         return matchingFields.FirstOrDefault();
      }
   }
}
