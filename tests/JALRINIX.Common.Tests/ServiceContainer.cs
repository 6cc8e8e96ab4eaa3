using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model.DAO.Memory.Sources;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Microsoft.Logging;

namespace JALRINIX.Common.Tests
{
    /// <summary>
    /// The services as ContainerSetup joins them, over an empty in-memory source (ExcelSource
    /// without files); one shared date service so that tests can set the clock.
    /// </summary>
    internal sealed class ServiceContainer : IDisposable
    {
        public IUnityContainer Container { get; }
        public ExcelSource Source { get; }
        public DateService Clock { get; } = new DateService();

        public ServiceContainer()
        {
            // The DAOs read and write the in-memory source; transactions still open a connection.
            UseStandInDatabase();

            var loggerFactory = new LoggerFactory();
            Container = new UnityContainer();
            Container.AddExtension(new LoggingExtension(loggerFactory));

            ContainerSetup.ConfigureServices(Container);
            // MsSQL first, so DAOs without an in-memory variant still resolve; the in-memory DAOs
            // then replace the others.
            ContainerSetup.ConfigureMsSQL(Container, loggerFactory);
            Source = new ExcelSource(loggerFactory.CreateLogger<ExcelSource>(), default(ExcelSource.Config), null, null);
            ContainerSetup.ConfigureMemorySource(Container, loggerFactory, Source);
            Container.RegisterInstance<IDateService>(Clock);
            // The in-memory user DAO keeps its users in a collection of its own.
            Container.RegisterInstance<ICollection<UserPoco>>(new List<UserPoco>());
            // The in-memory Retoure DAO asks for the ExcelSource itself.
            Container.RegisterInstance(Source);
        }

        /// <summary>
        /// Points the program database at the SQL Server stand-in in a temporary folder. A LocalDB
        /// data source keeps the stored credentials (the program logins are encoded).
        /// </summary>
        public static void UseStandInDatabase()
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "JALRINIX.Common.Tests"));
            Fixwerte.SetConnStr(@"Data Source=(localdb)\JALRINIX;Initial Catalog=HdTest;Integrated Security=True");
        }

        public T Resolve<T>() => Container.Resolve<T>();

        public void Dispose() => Container.Dispose();
    }
}
