/*
 * Holds exit codes, the program name, the entry assembly's directory and the logging event ids
 * that commands write under.
 */
using Microsoft.Extensions.Logging;

using System.IO;
using System.Reflection;

namespace JALRINIX.DataService.Commands
{
    class Constants
    {
        internal const int EXITCODE_SERVICE_STARTED = 1;

        /// <summary>
        /// The 7000 and 7100 blocks follow one pattern: the parameter count at xx00, numbered
        /// errors at xx01 to xx04 and an invalid file path at xx10. Only the 7000 block also has
        /// 7011.
        /// </summary>
        internal const int EXITCODE_UPLOAD_DD_UPDATE_INVALIDPARAMCOUNT = 7000;
        internal const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_1 = 7001;
        internal const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_2 = 7002;
        internal const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_3 = 7003;
        internal const int EXITCODE_UPLOAD_DD_UPDATE_ERROR_4 = 7004;
        internal const int EXITCODE_UPLOAD_DD_UPDATE_INVALIDFILEPATH = 7010;
        internal const int EXITCODE_UPLOAD_DD_UPDATE_ERROR = 7011;
        internal const int EXITCODE_UPLOAD_PV_DD_UPDATE_INVALIDPARAMCOUNT = 7100;
        internal const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_1 = 7101;
        internal const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_2 = 7102;
        internal const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_3 = 7103;
        internal const int EXITCODE_UPLOAD_PV_DD_UPDATE_ERROR_4 = 7104;
        internal const int EXITCODE_UPLOAD_PV_DD_UPDATE_INVALIDFILEPATH = 7110;

        internal const string PROGNAME = "Obleza Digital";
        /// <summary>
        /// Computed once during type initialization from the entry assembly's file location.
        /// </summary>
        internal static string BaseDir { get; } = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        /// <summary>
        /// The DB commands log their output under Out (id 3); DetectSqlCommand writes its progress
        /// line under Console (id 2).
        /// </summary>
        internal static EventId LogEvent_Out { get; } = new EventId(3, "Out");
        internal static EventId LogEvent_Console { get; } = new EventId(2, "Console");
    }
}
