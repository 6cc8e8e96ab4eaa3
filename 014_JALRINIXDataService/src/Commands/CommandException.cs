/*
 * Exception that carries a process exit code. Each constructor chains down to the three-argument
 * one, which stores ExitCode and passes the message and inner exception on to Exception.
 */
using System;

namespace JALRINIX.DataService.Commands
{
    internal class CommandException : Exception
    {
        public CommandException(int exitCode)
            : this(exitCode, null)
        { }
        public CommandException(int exitCode, string message)
            :this(exitCode, message, null)
        { }

        public CommandException(int exitCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; }

        /// <summary>
        /// Named exit codes; the value is the exit code.
        /// </summary>
        public enum CommandExceptionEnum
        {
            UploadProgammupdate_FileNotFound = Constants.EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH,
            UploadProgammupdate_CommError = Constants.EXITCODE_UPLOAD_DD_UPDATE_ERROR,
        }

        /// <summary>
        /// Casts the named value to its number, so UploadProgammupdate_FileNotFound yields ExitCode
        /// 7010 and UploadProgammupdate_CommError yields 7011.
        /// </summary>
        public CommandException(CommandExceptionEnum exitCode)
            : this((int)exitCode)
        { }
    }
}
