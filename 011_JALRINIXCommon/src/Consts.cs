/*
 * Central constants shared across the program: executable and service names, registry key paths
 * and value names, registry paths of the SQL instance for each server version, date formats, exit
 * codes, database names, update file and state names, and release channels. Most members are
 * const, so the compiler embeds their values into every referencing assembly, and those assemblies
 * must be rebuilt after a change. MAIN_EXE and the two update registry value names are plain
 * static fields instead, so they can be reassigned at runtime. ALL_CHANNELS is the one collection
 * and cannot be modified by callers.
 */
using System.Collections.Immutable;
using System.Collections.Generic;

namespace JALRINIX.Common
{
    public static class Consts
    {
        /// <summary>
        /// Build stamp values; the date text follows the same day-first layout as DATEFORMAT.
        /// </summary>
        public const string AUTO_BUILD_DATETIME = "19.03.2026 13:34:10";
        public const string AUTO_BUILD_BRANCH = "refs/heads/master";

        /// <summary>
        /// SERVICE_NAME and EventLogSourceOwn are both SERVICE_EXE without ".exe".
        /// </summary>
        public const string SERVICE_EXE = "HD.DataService.exe";
        public const string DISPLAYNAME = "Obleza Digital Datendienst";
        public const string SERVICE_NAME = "HD.DataService";
        public const string HD_IMPORT_EXE = "HD.Import.exe";
        /// <summary>
        /// Windows service name of the "JALRINIX" SQL instance; it must match the instance named in
        /// the registry paths below.
        /// </summary>
        public const string SQLSERVER_SERVICE_NAME = "MSSQL$HD";
        public const string SERVICEDESCRIPTION = "Obleza Digital Dienst zur Datenhaltung und zur Durchführung von Wartungsaufgaben";

        /// <summary>
        /// These three are neither const nor readonly, so any code may reassign them, and every
        /// reader sees the current value.
        /// </summary>
        public static string MAIN_EXE = "HD.Client.exe";
        public static string REG_VALUE_DISABLEGETUPDATE = "DisableGetUpdate";
        public static string REG_VALUE_DISABLEDOUPDATE = "DisableDoUpdate";

        public const string EventLogSourceOwn = "HD.DataService";

        /// <summary>
        /// REGPATH_BASE is the hive in text form; REGPATH_BASE + REGPATH gives the full key name
        /// under which the REG_VALUE_* names are kept.
        /// </summary>
        public const string REGPATH_BASE = @"HKEY_LOCAL_MACHINE\";
        public const string REGPATH = @"Software\Obleza Telnovia Apotheker-AG\Obleza Digital";
        public const string REG_VALUE_INSTALLATIONFOLDER = "InstallationFolder";
        public const string REG_VALUE_DATABASEFOLDER = "DatabaseFolder";
        public const string REG_VALUE_FIRSTSTART = "FirstStart";
        public const string REG_VALUE_MSIExecPId = "MSIExecPId";
        /// <summary>
        /// One path per supported SQL Server version of the JALRINIX instance; the folder names
        /// change with the server version.
        /// </summary>
        public const string REG_SQL08_PATH = @"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.HD\MSSQLServer";
        public const string REG_SQL14_PATH = @"Software\Microsoft\Microsoft SQL Server\MSSQL12.HD\MSSQLServer";
        public const string REG_SQL22_PATH = @"Software\Microsoft\Microsoft SQL Server\MSSQL16.HD\MSSQLServer";
        /// <summary>
        /// These are value names read under each of the SQL registry paths above.
        /// </summary>
        public const string REG_VALUE_DATA_PATH = @"DefaultData";
        public const string REG_VALUE_LOG_PATH = @"DefaultLog";

        /// <summary>
        /// These are .NET custom format strings: two-digit month and four-digit year separated by
        /// dots, and for DATEFORMAT a 24-hour time.
        /// </summary>
        public const string DATEFORMAT_MM_YYYY = "MM.yyyy";
        public const string DATEFORMAT = "dd.MM.yyyy HH:mm:ss";

        /// <summary>
        /// Backup exit codes: 0 for success, 51 when the service cannot be reached, and 52 for a
        /// failed backup.
        /// </summary>
        public const int EXITCODE_DBBACKUP_SUCCESS = 0;

        public const int EXITCODE_DBBACKUP_ERROR_SERVICENOTREACHABLE = 51;
        public const int EXITCODE_DBBACKUP_ERROR_BACKUP = 52;

        public const string REG_VALUE_SETUPTYPECLIENT = "SetupTypeClient";
        public const string REG_VALUE_SETUPTYPESINGLE = "SetupTypeSingle";
        public const string REG_VALUE_SETUPTYPESERVER = "SetupTypeServer";
        public const string REG_VALUE_RELEASECHANNEL = "ReleaseChannel";
        public const string REG_VALUE_AKTIONENABRUFDATUM = "AktionenAbrufdatum";
        public const string REG_VALUE_AKTIONENKEINSESSIONABLAUF = "AktionenKeinSessionAblauf";
        public const string REG_VALUE_RESETTESTDATEN = "TestdatenZuruecksetzen";

        /// <summary>
        /// Prefix and full name are both "JALRINIX"; the update database name extends it with
        /// "_Upd".
        /// </summary>
        public const string DB_NAME_HD_Prefix = "JALRINIX";
        public const string DB_NAME_HD = "JALRINIX";
        public const string DB_NAME_HD_Upd = "JALRINIX_Upd";

        /// <summary>
        /// The test exit codes use 0 for success and 100 or 101 for errors, separate from the
        /// backup codes 51 and 52.
        /// </summary>
        public const int EXITCODE_SICHERUNGSSTRECKETEST_OK = 0;
        public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR = 100;
        public const int EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 = 101;

        public const string UPD_FILENAME = "HDUpdate.zip";

        /// <summary>
        /// These are state marker strings for the update file named by UPD_FILENAME.
        /// </summary>
        public const string DOWNLOADED = "Downloaded";
        public const string PROCESSED = "Processed";

        public const string PVPraefix_Daten = "Daten";
        public const string PVPraefix_PV = "PV";

        public const string CHANNEL_DEV = "Dev";
        public const string CHANNEL_TEST = "Test";
        public const string CHANNEL_BETA = "Beta";
        public const string CHANNEL_PRAES = "Praes";
        public const string CHANNEL_PROD = "Prod";

        /// <summary>
        /// The channels are listed in the order Dev, Test, Beta, Praes, Prod and built once during
        /// type initialization.
        /// </summary>
        public static readonly ImmutableArray<string> ALL_CHANNELS = new List<string>() { CHANNEL_DEV, CHANNEL_TEST, CHANNEL_BETA, CHANNEL_PRAES, CHANNEL_PROD }.ToImmutableArray();
    }
}
