/*
 * Defines an exception that carries two messages: the base Message for logs and
 * UserFriendlyMessage for display to the user. It also carries two log levels, one for logging and
 * one for the user. Every public constructor funnels into the four-argument form. That form copies
 * the levels and optionally appends a fixed German sentence asking the user to contact customer
 * support if the error repeats. The serialization constructor and GetObjectData save and restore
 * the three added properties alongside the base exception state.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Services.Exceptions
{
    /// <summary>
    /// This exception is meant to be safely handled by the better client, and has a user friendly error message.
    /// </summary>
    public class UserFriendlyErrorException : Exception
    {
        public LogLevel UserLevel { get; }
        public LogLevel LogLevel { get; }

        public string UserFriendlyMessage { get; }

        /// <summary>
        /// Chains through the innerException overload with a null inner exception, so the log
        /// message ends up equal to userMessage.
        /// </summary>
        public UserFriendlyErrorException(string userMessage,
            bool appendRepeatedErrorBridalinKundenbetreuerText,
            LogLevel logLevel = LogLevel.Error,
            LogLevel userLevel = LogLevel.Error)
            : this(userMessage, appendRepeatedErrorBridalinKundenbetreuerText, (Exception)null, logLevel, userLevel)
        { }

        /// <summary>
        /// Passes a null inner exception, so only the log message and the user message differ.
        /// </summary>
        public UserFriendlyErrorException(string userMessage,
            bool appendRepeatedErrorBridalinKundenbetreuerText,
            string logMessage,
            LogLevel logLevel = LogLevel.Error,
            LogLevel userLevel = LogLevel.Error)
            : this(userMessage, appendRepeatedErrorBridalinKundenbetreuerText, logMessage, null, logLevel, userLevel)
        { }

        /// <summary>
        /// Reuses userMessage as the log message. As a result, Exception.Message equals the user
        /// text without the appended support sentence.
        /// </summary>
        public UserFriendlyErrorException(string userMessage,
            bool appendRepeatedErrorBridalinKundenbetreuerText,
            Exception innerException,
            LogLevel logLevel = LogLevel.Error,
            LogLevel userLevel = LogLevel.Error)
            : this(userMessage, appendRepeatedErrorBridalinKundenbetreuerText, userMessage, innerException, logLevel, userLevel)
        { }

        /// <summary>
        /// The log message goes to the base Exception. The appended sentence only ever reaches
        /// UserFriendlyMessage. For example, userMessage "X" with the flag set gives Message "X"
        /// and UserFriendlyMessage "X", a newline, then the support sentence.
        /// </summary>
        public UserFriendlyErrorException(string userMessage,
            bool appendRepeatedErrorBridalinKundenbetreuerText,
            string logMessage,
            Exception innerException,
            LogLevel logLevel = LogLevel.Error,
            LogLevel userLevel = LogLevel.Error)
            : base(logMessage, innerException)
        {
            LogLevel = logLevel;
            UserLevel = userLevel;

            if (appendRepeatedErrorBridalinKundenbetreuerText)
            {
                UserFriendlyMessage = userMessage + Environment.NewLine + "Sollte dieser Fehler wiederholt auftreten, " +
                    "wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
            }
            else
            {
                UserFriendlyMessage = userMessage;
            }
        }

        /// <summary>
        /// Reads back the keys that GetObjectData writes, matched by nameof. Renaming a property
        /// changes its key in both places.
        /// </summary>
        protected UserFriendlyErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            UserLevel = (LogLevel)info.GetValue(nameof(UserLevel), typeof(LogLevel));
            LogLevel = (LogLevel)info.GetValue(nameof(LogLevel), typeof(LogLevel));
            UserFriendlyMessage = (string)info.GetValue(nameof(UserFriendlyMessage), typeof(string));
        }

        /// <summary>
        /// Calls the base first so the standard exception fields are stored, then adds the three
        /// properties of this type.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(nameof(UserLevel), UserLevel);
            info.AddValue(nameof(LogLevel), LogLevel);
            info.AddValue(nameof(UserFriendlyMessage), UserFriendlyMessage);
        }
    }
}
