/*
 * Handles /setsqlpath by opening the local machine registry view chosen from the detected
 * platform. It locates the server settings key of SQL Server instance HD under one of three
 * version-specific paths and writes args[1] into both DefaultData and DefaultLog. The values are
 * read and logged before and after the write, so the change can be checked in the output. Failing
 * to open the hive throws CommandException 88001, and failing to find any of the three keys throws
 * 88002.
 */
using Microsoft.Win32;

namespace JALRINIX.DataService.Commands;

[Command(@"/setsqlpath")]
internal class SetSqlPathCommand : ICommand
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public SetSqlPathCommand(Microsoft.Extensions.Logging.ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Sets both DefaultData and DefaultLog of the JALRINIX SQL instance to args[1], logging the
    /// values before and after.
    /// </summary>
    public bool Execute(string[] args)
    {
        RegistryKey registryKey = null;
        // Win64 and Win32s select the 64-bit registry view; every other platform type gets the
        // 32-bit view.
        if (Common.Helper.PlatFormDetect.PlatformType == Common.Helper.PlatFormDetect.EPlatformType.Win64 || Common.Helper.PlatFormDetect.PlatformType == Common.Helper.PlatFormDetect.EPlatformType.Win32s)
        {
            registryKey =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }
        else
        {
            registryKey =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        if (registryKey is null)
        {
            throw new CommandException(88001, @"Fehler beim Auslesen des SQL-Server-Pfades!");
        }

        RegistryKey registryKey2;
        // Keys are tried in order MSSQL16, MSSQL12, then MSSQL10_50, all for instance HD.
        // OpenSubKey with true opens a key for writing and returns null when it is absent.
        registryKey2 = registryKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL16.HD\MSSQLServer",
            true);
        if (registryKey2 is null)
        {
            registryKey2 = registryKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL12.HD\MSSQLServer", true);
            if (registryKey2 is null)
            {
                registryKey2 = registryKey.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.HD\MSSQLServer", true);
                if (registryKey2 is null)
                {
                    throw new CommandException(88002, @"Fehler 2 beim Auslesen des SQL-Server-Pfades!");
                }
            }
        }

        // GetValue falls back to an empty string when a value is missing, so ToString is never
        // called on null.
        var dataPath = registryKey2.GetValue(@"DefaultData", "").ToString();
        var logPath = registryKey2.GetValue(@"DefaultLog", "").ToString();
        _logger.LogInformation(Constants.LogEvent_Out, @"Datenpfad:");
        _logger.LogInformation(Constants.LogEvent_Out, dataPath);
        _logger.LogInformation(Constants.LogEvent_Out, @"Logpfad:");
        _logger.LogInformation(Constants.LogEvent_Out, logPath);
        // With fewer than two arguments, indexing args[1] throws IndexOutOfRangeException here,
        // after the old values have been logged and before anything is written.
        registryKey2.SetValue(@"DefaultData", args[1]);
        registryKey2.SetValue(@"DefaultLog", args[1]);
        _logger.LogInformation(Constants.LogEvent_Out, @"Pfad gesetzt - neue Werte:");
        dataPath = registryKey2.GetValue(@"DefaultData", "").ToString();
        logPath = registryKey2.GetValue(@"DefaultLog", "").ToString();
        _logger.LogInformation(Constants.LogEvent_Out, @"Datenpfad:");
        _logger.LogInformation(Constants.LogEvent_Out, dataPath);
        _logger.LogInformation(Constants.LogEvent_Out, @"Logpfad:");
        _logger.LogInformation(Constants.LogEvent_Out, logPath);
        return false;
    }
}
