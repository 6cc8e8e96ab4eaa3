/*
 * Console entry point that sets up logging and Sentry reporting, builds a Unity container, and
 * runs one command chosen by the first argument. The setup order matters: the connection string is
 * found first, then SQL and services are registered, then the importer interfaces, and only then
 * is Sentry linked to the database settings. The command is lower-cased and sent to one resolved
 * importer, with the remaining arguments passed on. An ImportException is logged, reported to
 * Sentry as a crash, and ends with code 1. Other outcomes reach a normal shutdown with code 0.
 */
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using QUAVABEX.Unity;

using JALRINIX.Common;
using JALRINIX.Common.Module.EventReporter;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;

using Microsoft.Extensions.Logging;

using Sentry;
using Sentry.Protocol;

using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using Unity;
using Unity.Microsoft.Logging;

namespace JALRINIX.Import
{
    internal class ImportProgram
    {
        /// <summary>
        /// Null-checked in ShutdownAndExit, so a shutdown before this is set only closes Sentry and
        /// skips the call to StopLoggingAndExit.
        /// </summary>
        private static LogCompartment _logCompartment;
        private static ILogger _logger;
        /// <summary>
        /// Sentry is ended and closed before the logging compartment gets the exit code, so the
        /// session is finished before logging stops.
        /// </summary>
        public static void ShutdownAndExit(int exitCode)
        {
            SentrySdk.EndSession();
            SentrySdk.Close();
            _logCompartment?.StopLoggingAndExit(exitCode);
        }

        private static void Main(string[] args)
        {
            IDataImporter dataImporter;
            (_logCompartment, SentryReporter sentryReporter) = LoggerHelper.CreateLoggingCompartment("JALRINIX.Import", SentryReporter.Project.ImportExport, true, true);
            _logger = _logCompartment.LoggerFactory.CreateLogger("JALRINIX.Import.Program");

            
            #region init

            // The extensions are added before any registration, so every registration below is
            // tracked and logged.
            IUnityContainer container = new UnityContainer();
            container.AddExtension(new RegistrationTrackingExtension(_logCompartment.LoggerFactory));
            container.AddExtension(new LoggingExtension(_logCompartment.LoggerFactory));
            container.AddNewExtension<Unity.Interception.ContainerIntegration.Interception>();

            container.RegisterInstance(_logCompartment.LoggerFactory);

            // Connection String muss vor ConfigureMsSQL() gesetzt werden!
            ConfigMgmt.FindDBAndSetConnStrFromFile(_logger);
            ContainerSetup.ConfigureMsSQL(container, _logCompartment.LoggerFactory);
            ContainerSetup.ConfigureServices(container);

            // ExcelImporter is registered under five interfaces without a lifetime, so by Unity's
            // default each Resolve creates a separate instance.
            container.RegisterType<IDataImporter, ExcelImporter>();
            container.RegisterType<ILoginService, LoginService>();
            container.RegisterType<IDatendienstImporter, ExcelImporter>();
            container.RegisterType<IDataConverter, GHDatenConverter>();
            container.RegisterType<IAlternativenImporter, ExcelImporter>();
            container.RegisterType<IFavAltExporter, ExcelImporter>();
            container.RegisterType<IArchiveTreeImporter, ExcelImporter>();

            // Lambdas defer resolving the settings service until Sentry needs it, which only works
            // after the registrations above.
            LoggerHelper.InitSentryWithDb(_logger, () => container.Resolve<IEinstellungenService>(), () => sentryReporter);
            #endregion

            // Logs one fixed notice at the given level and does not list the commands.
            void printUsage(LogLevel level) => _logger.Log(level, "Dies ist ein internes Tool und sollte von Ihnen nicht manuell aufgerufen werden.");


            // Resolved outside the try, so a resolution failure here is not handled by the
            // ImportException handler.
            dataImporter = container.Resolve<IDataImporter>();

            try
            {
                // Null when there are no arguments, and commandArgs is then empty;
                // case-insensitive matching depends on this lower-casing.
                string command = args.FirstOrDefault()?.ToLower();
                string[] commandArgs = args.Skip(1).ToArray();
                // Every argument is scanned, not only the first, so "/import x -h" prints the
                // notice and runs nothing.
                if (args.Any(a => new[] { "-h", "--help", "/help", "/?" }.Contains(a.ToLower())))
                {
                    printUsage(LogLevel.Information);
                }
                else if (args.Length == 0)
                {
                    _logger.LogError("Es wurde kein Befehl angegeben.");
                    printUsage(LogLevel.Error);
                }
                else if (command == "/export")
                {
                    // Gets the full args, command included, unlike the branches below.
                    dataImporter.Export(args);
                }
                else if (command == "/import" || command == "/importfresh" || command == "/importadd")
                {
                    // Only /importfresh deletes existing data; /import and /importadd behave alike
                    // here.
                    var deleteData = (command == "/importfresh");

                    // Remove gets a case-insensitive test for "/match"; its out flag becomes
                    // performMatching and its result replaces commandArgs.
                    commandArgs = commandArgs.Remove(n => string.Compare(n, "/match", true) == 0, out bool parameterMatch).ToArray();

                    // From this entry point the splitting and channel-check flags are always true.
                    dataImporter.Import(deleteData, parameterMatch, true, true, commandArgs);
                }
                else if (command == "/importdatendienst")
                {
                    // First() throws InvalidOperationException when no path follows, and that is
                    // not the ImportException caught below.
                    container.Resolve<IDatendienstImporter>().ImportDatendienst(commandArgs.First());
                }
                else if (command == "/convertaktionen")
                {
                    container.Resolve<IDataConverter>().Convert(commandArgs);
                }
                else if (command == "/importalternativen")
                {
                    container.Resolve<IAlternativenImporter>().ImportAlternativen(commandArgs);
                }
                else if (command == "/exportfavalt")
                {
                    var exporter = container.Resolve<IFavAltExporter>();
                    // With no action argument this index throws before any check.
                    var action = commandArgs[0].ToLower();
                    // fav and alt need a path as second argument, both needs none, and any other
                    // action does nothing.
                    if (action.Equals("fav") || action.Equals("alt"))
                    {
                        if (commandArgs.Length < 2)
                        {
                            throw new ImportException("2 Parameter erforderlich <fav|alt|both> <FavoritenPfad|AlternativenPfad|DatendienstPfad>");

                        }
                    }

                    if (action.Equals("fav"))
                    {
                        exporter.ExportFavoriten(commandArgs);
                    }
                    else if (action.Equals("alt"))
                    {
                        exporter.ExportAlternativen(commandArgs);
                    }
                    else if (action.Equals("both"))
                    {
                        exporter.ExportFavAlt();
                    }

                }
                else if (command == "/ImportAddDirektlieferanten".ToLower())
                {
                    container.Resolve<IArchiveTreeImporter>().ImportAddDirektlieferanten(commandArgs);

                }
                else
                {
                    _logger.LogError("Unbekannter Befehl.");
                    printUsage(LogLevel.Error);
                }
            }
            catch (ImportException ie)
            {
                _logger.LogError(ie, "Fehler beim Importieren der Daten.");
                // Setting HandledKey to false makes Sentry record this as unhandled, even though
                // it is caught here.
                ie.Data[Mechanism.HandledKey] = false;
                SentrySdk.CaptureException(ie, scope =>
                {
                    scope.Level = SentryLevel.Warning;
                });
                // The session is marked Crashed before ShutdownAndExit ends it.
                SentrySdk.EndSession(SessionEndStatus.Crashed);
                if (Debugger.IsAttached)
                    Debugger.Break();
                ShutdownAndExit(1);

            }
            
            // Help, a missing or unknown command, and successful runs all end here with code 0.
            ShutdownAndExit(0);
        }

       


    }
}
