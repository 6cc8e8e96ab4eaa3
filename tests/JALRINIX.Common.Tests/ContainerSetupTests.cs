using System;
using System.Linq;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Microsoft.Logging;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class ContainerSetupTests
    {
        /// <summary>
        /// The start path of the programs: every registered service resolves with the MsSQL DAOs
        /// (the document helper is resolved by its users with its assignment type; the import
        /// service reads the archive tree from the database when it is built).
        /// </summary>
        [Fact]
        public void Every_service_resolves_with_the_MsSQL_DAOs()
        {
            ServiceContainer.UseStandInDatabase();
            var loggerFactory = new LoggerFactory();
            using (var container = new UnityContainer())
            {
                container.AddExtension(new LoggingExtension(loggerFactory));
                ContainerSetup.ConfigureServices(container);
                ContainerSetup.ConfigureMsSQL(container, loggerFactory);

                var services = typeof(IAlphascheinService).Assembly.GetTypes()
                    .Where(t => t.IsInterface && t.IsPublic && t.Namespace == "JALRINIX.Common.Services"
                                && t != typeof(IDocumentHelperService) && t != typeof(IImportService) && container.IsRegistered(t))
                    .ToList();
                var failures = services
                    .Select(t => { try { container.Resolve(t); return null; } catch (Exception e) { return t.Name + ": " + e.GetBaseException().Message; } })
                    .Where(m => m != null).ToList();

                Assert.True(services.Count > 30, "registered services: " + services.Count);
                Assert.Empty(failures);
            }
        }
    }
}
