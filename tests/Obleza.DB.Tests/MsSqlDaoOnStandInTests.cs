using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using JALRINIX.Common;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using Obleza.DB;
using Unity;
using Unity.Microsoft.Logging;
using Xunit;

// Both test classes point the stand-in at their own temporary data folder (a static setting).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obleza.DB.Tests
{
    /// <summary>
    /// Rows written and read through one of 011's MsSQL DAOs (AktionenAuftragDao), joined
    /// as the programs join it (ContainerSetup.ConfigureMsSQL, Fixwerte.SetConnStr), on a table
    /// made by the upgrade chain's T-SQL (DBVersion153).
    /// </summary>
    public class MsSqlDaoOnStandInTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "obleza-dao-tests-" + Guid.NewGuid().ToString("N"));
        readonly UnityContainer _container = new UnityContainer();

        public MsSqlDaoOnStandInTests()
        {
            SqlServerStandIn.StandInSettings.DataFolder = _folder;
            Fixwerte.SetConnStr(@"Data Source=(localdb)\JALRINIX;Initial Catalog=HdDao;Integrated Security=True");
            var loggerFactory = new LoggerFactory();
            _container.AddExtension(new LoggingExtension(loggerFactory));
            ContainerSetup.ConfigureMsSQL(_container, loggerFactory);

            // DBVersion153, as the upgrade runs it (SqlClient on the program database).
            using (var cn = new SqlConnection(Fixwerte.GetConnString()))
            {
                cn.Open();
                foreach (var ddl in new[] { @"
CREATE TABLE [AktionenAuftrag] ([Id] Int IDENTITY NOT NULL,
  [ZuAktionenSession_Id] Int,
  [BelegNummer] NVarChar(100),
  [BelegPositionNummer] NVarChar(100),
  [BelegDatum] Date NOT NULL,
  [PZN] Int NOT NULL,
  [Menge] Int NOT NULL,
  [Wert] Decimal(15, 2) NOT NULL,
  [Ueberweiser] Bit NOT NULL,
  CONSTRAINT PK_AktionenAuftrag Primary Key ([Id]),
  CONSTRAINT FK_AktionenAuftrag_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id])
)", @"
CREATE INDEX I_AktionenAuftrag_ZuAktionenSession_Id ON dbo.AktionenAuftrag (  ZuAktionenSession_Id  )
      " })
                {
                    using (var cmd = new SqlCommand(ddl, cn)) cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            _container.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void AktionenAuftragDaoInsertsUpdatesReadsAndDeletesInTransactions()
        {
            var dao = _container.Resolve<IAktionenAuftragDao>();
            var tx = _container.Resolve<ITransactionManagerSingleDS>();
            var session = new AktionenSessionPoco { Id = 7 };
            var a = new AktionenAuftragPoco { ZuAktionenSession = session, BelegNummer = "4711", BelegPositionNummer = "10", BelegDatum = new DateTime(2024, 2, 29), PZN = 1234567, Menge = 3, Wert = 1234.50m, Ueberweiser = true };
            var b = new AktionenAuftragPoco { ZuAktionenSession = session, BelegNummer = null, BelegDatum = new DateTime(2024, 3, 1), PZN = 7654321, Menge = -1, Wert = -0.05m };
            var c = new AktionenAuftragPoco { BelegNummer = "ohne Session", BelegDatum = new DateTime(2023, 12, 31), PZN = 1, Menge = 1, Wert = 0m };

            tx.BeginTransaction(IsolationLevel.RepeatableRead);
            dao.Insert(a);
            Assert.Equal(2, dao.Insert(new[] { b, c }));
            tx.CommitTransaction();
            Assert.Equal(new[] { a.Id + 1, a.Id + 2 }, new[] { b.Id, c.Id });

            tx.BeginTransaction(IsolationLevel.RepeatableRead);
            a.Menge = 5;
            a.Wert = 99.99m;
            a.BelegPositionNummer = null;
            Assert.True(dao.Update(a));
            dao.Delete(c);
            tx.CommitTransaction();

            var read = dao.FindByFKeyZuAktionenSession(session).OrderBy(p => p.Id).ToList();
            Assert.Equal(new[] { a.Id, b.Id }, read.Select(p => p.Id));
            var ra = read[0];
            Assert.Equal(new object[] { 7, "4711", null, new DateTime(2024, 2, 29), 1234567, 5, 99.99m, true },
                new object[] { ra.ZuAktionenSession.Id, ra.BelegNummer, ra.BelegPositionNummer, ra.BelegDatum, ra.PZN, ra.Menge, ra.Wert, ra.Ueberweiser });
            Assert.Equal(new object[] { null, -1, -0.05m, false }, new object[] { read[1].BelegNummer, read[1].Menge, read[1].Wert, read[1].Ueberweiser });
            Assert.Null(dao.FindOneByKey(c));
            Assert.False(dao.Update(c));

            tx.BeginTransaction(IsolationLevel.RepeatableRead);
            Assert.Equal(2, dao.DeleteByFKeyZuAktionenSession(session));
            tx.RollbackTransaction();
            Assert.Equal(2, dao.ReadAll().Count);
        }

        [Fact]
        public void MixedCaseLocalDbDataSourceKeepsItsOwnLoginAndServesLocalhost()
        {
            Fixwerte.SetConnStr(@"Data Source=(LocalDB)\JALRINIX;Initial Catalog=HdDao;Integrated Security=True");

            var connStr = new SqlConnectionStringBuilder(Fixwerte.GetConnString());
            Assert.True(connStr.IntegratedSecurity);
            Assert.Equal("", connStr.UserID);
            Assert.Equal("localhost", Fixwerte.GetServerDNSName());
        }
    }
}
