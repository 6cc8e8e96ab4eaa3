using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common;
using JALRINIX.Common.Module.EventReporter;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.DataService.Commands;
using JALRINIX.DataService.DAL.DBM;
using JALRINIX.DataService.Jobs;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.DataService.Modules.Legacy;
using JALRINIX.DataService.Modules.Status;
using JALRINIX.DataService.Services;
using Microsoft.Extensions.Logging;
using QUAVABEX.Unity;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Microsoft.Logging;

namespace JALRINIX.DataService
{
    /// <summary>
    /// Without arguments the program runs as the data service (as Windows service, or in the
    /// foreground under Mono or from a console); otherwise the first argument names the command.
    /// </summary>
    internal static class ServerMain
    {
        internal static int Main(string[] args)
        {
            var (logCompartment, sentryReporter) = LoggerHelper.CreateLoggingCompartment(Fixwerte.DATASERVICE, SentryReporter.Project.HD, true, true);
            var logger = logCompartment.LoggerFactory.CreateLogger("JALRINIX.DataService.ServerMain");
            QUAVABEXEventlog.Logger = logger;
            DBUpgradeMgmt.Logger = logger;
            DB.Init(logger);

            int exitCode;
            try
            {
                exitCode = Run(args, logCompartment.LoggerFactory, logger);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Unbehandelter Fehler.");
                exitCode = (int)HDExitCodes.UnhandledException;
            }

            sentryReporter?.Dispose();
            logCompartment.StopLogging();
            return exitCode;
        }

        internal static int Run(string[] args, ILoggerFactory loggerFactory, ILogger logger)
        {
            if (args.Length == 0)
            {
                var container = CreateContainer(loggerFactory, logger, Command.DependencyNeedsEnum.Full);
                var service = container.Resolve<DataServiceHost>();
                if (!Environment.UserInteractive && Type.GetType("Mono.Runtime") == null)
                {
                    ServiceBase.Run(service);
                }
                else
                {
                    service.RunInForeground();
                }
                return 0;
            }

            var commands = typeof(ServerMain).Assembly.GetTypes()
                .Where(t => typeof(ICommand).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetCustomAttributes<Command>().Select(a => (Type: t, Attribute: a)))
                .ToList();
            var found = commands.FirstOrDefault(c => string.Equals(c.Attribute.Name, args[0], StringComparison.OrdinalIgnoreCase));

            if (found.Type == null)
            {
                logger.LogError(Constants.LogEvent_Console, "Unbekannter Befehl {0}.", args[0]);
                PrintHelp(commands.Select(c => c.Attribute));
                return (int)HDExitCodes.Unkown;
            }

            if (found.Attribute.ReplacedBy != null)
            {
                logger.LogWarning(Constants.LogEvent_Console, "Der Befehl {0} ist veraltet, bitte {1} verwenden.", found.Attribute.Name, found.Attribute.ReplacedBy);
            }

            var commandContainer = CreateContainer(loggerFactory, logger, found.Attribute.DependencyNeeds);
            if (commandContainer.IsRegistered<IEinstellungenService>())
            {
                // The command and the jobs it runs share one settings and one date service, so
                // that the command's Override reaches them.
                commandContainer.RegisterInstance(commandContainer.Resolve<IEinstellungenService>());
                commandContainer.RegisterInstance(commandContainer.Resolve<IDateService>());
            }
            try
            {
                var command = (ICommand)commandContainer.Resolve(found.Type);
                command.Execute(args);
                return 0;
            }
            catch (CommandException e)
            {
                // Without a message of the command's own, Message holds the exception's default
                // text; the exit code alone is the answer then.
                var message = e.Message == new CommandException(e.ExitCode).Message ? null : e.Message;
                var level = e.ExitCode == 0 ? LogLevel.Information : LogLevel.Error;
                if (message != null && e.InnerException == null)
                {
                    logger.Log(level, Constants.LogEvent_Console, message);
                }
                else if (e.InnerException != null)
                {
                    logger.Log(level, Constants.LogEvent_Console, e.InnerException, message ?? e.InnerException.Message);
                }
                return e.ExitCode;
            }
        }

        private static void PrintHelp(IEnumerable<Command> commands)
        {
            Console.WriteLine("Befehle:");
            foreach (var command in commands.Where(c => c.ReplacedBy == null).OrderBy(c => c.Name))
            {
                Console.WriteLine(command.Name + (command.ArgumentInfo != null ? " " + command.ArgumentInfo : ""));
                if (command.HelpText != null)
                {
                    Console.WriteLine("    " + command.HelpText.Replace("\n", Environment.NewLine + "    "));
                }
            }
            new HelpCommand().Execute(new string[0]);
        }

        /// <summary>
        /// Full and Update set up the database connection and all services; None only the
        /// program's own classes; InternWCF only adds the clients of the running service.
        /// </summary>
        internal static IUnityContainer CreateContainer(ILoggerFactory loggerFactory, ILogger logger, Command.DependencyNeedsEnum dependencyNeeds)
        {
            IUnityContainer container = new UnityContainer();
            container.AddExtension(new RegistrationTrackingExtension(loggerFactory));
            container.AddExtension(new LoggingExtension(loggerFactory));
            container.AddNewExtension<Unity.Interception.ContainerIntegration.Interception>();
            container.RegisterInstance(loggerFactory);

            if (dependencyNeeds == Command.DependencyNeedsEnum.Full || dependencyNeeds == Command.DependencyNeedsEnum.Update)
            {
                // Connection String muss vor ConfigureMsSQL() gesetzt werden!
                ConfigMgmt.FindDBAndSetConnStrFromFile(logger);
                ContainerSetup.ConfigureMsSQL(container, loggerFactory);
                ContainerSetup.ConfigureServices(container);
            }

            var serviceUri = DataServiceHost.GetServiceUri("localhost");
            AIT2DataServiceClients.SetupContainer(container, serviceUri);

            ConfigureDataService(container);
            return container;
        }

        /// <summary>
        /// The program's own registrations: commands, the periodic jobs under their class names,
        /// the job schedulers, the ERP service and what the WCF services need.
        /// </summary>
        internal static void ConfigureDataService(IUnityContainer container)
        {
            var types = typeof(ServerMain).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();

            foreach (var jobType in types.Where(t => typeof(IPeriodicJob).IsAssignableFrom(t)))
            {
                container.RegisterType(typeof(IPeriodicJob), jobType, jobType.Name);
                if (typeof(IPeriodicJobOptional).IsAssignableFrom(jobType))
                {
                    container.RegisterType(typeof(IPeriodicJobOptional), jobType, jobType.Name);
                }
            }

            container.RegisterType<IJobScheduler, JobSchedulerSerialized>(new ContainerControlledLifetimeManager());
            container.RegisterType<IJobScheduler, JobSchedulerLegacy>(nameof(JobSchedulerLegacy), new ContainerControlledLifetimeManager());

            container.RegisterType<IStatusHolder, StatusHolder>(new ContainerControlledLifetimeManager());
            container.RegisterType<DataServiceHost>(new ContainerControlledLifetimeManager());
            ConfigureTaskDependencies(container, null);
        }

        /// <summary>
        /// Registers what depends on the ERP system in the settings (the service mode and the ERP
        /// service), read when first resolved; SyncWaWiTyp calls it again after a change of the
        /// WaWi type. Without a settings service the container's is used.
        /// </summary>
        internal static void ConfigureTaskDependencies(IUnityContainer container, IEinstellungenService einstellungenService)
        {
            Func<IUnityContainer, JALRINIX.Common.Model.WawiTyp> wawiTyp = c => (einstellungenService ?? c.Resolve<IEinstellungenService>()).GetEinstellungen().WawiTyp;
            container.RegisterFactory<QUAVABEX.WCF.Config.IDataServiceMode>(c => DataServiceModeFor(wawiTyp(c)), new ContainerControlledLifetimeManager());
            container.RegisterFactory<IErpService>(c => ErpServiceFor(c, wawiTyp(c)), new ContainerControlledLifetimeManager());
        }

        private static QUAVABEX.WCF.Config.IDataServiceMode DataServiceModeFor(JALRINIX.Common.Model.WawiTyp wawiTyp)
        {
            switch (wawiTyp)
            {
                case JALRINIX.Common.Model.WawiTyp.AVS:
                    return HDDataServiceMode.AVS;
                case JALRINIX.Common.Model.WawiTyp.Apotronik:
                    return HDDataServiceMode.Apotronik;
                default:
                    return HDDataServiceMode.AIT2;
            }
        }

        /// <summary>
        /// The ERP system the settings name; every call to it runs on one worker thread.
        /// </summary>
        private static IErpService ErpServiceFor(IUnityContainer container, JALRINIX.Common.Model.WawiTyp wawiTyp)
        {
            IErpService erpService;
            switch (wawiTyp)
            {
                case JALRINIX.Common.Model.WawiTyp.AVS:
                    erpService = container.Resolve<Modules.ERP.AVS.AVSErpService>();
                    break;
                default:
                    erpService = container.Resolve<AIT2ErpService>();
                    break;
            }
            return new ERPServiceSerialized(container.Resolve<ILoggerFactory>().CreateLogger<ERPServiceSerialized>(), erpService);
        }
    }
}
