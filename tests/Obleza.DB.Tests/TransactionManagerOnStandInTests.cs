using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Obleza.DB.Tests
{
    /// <summary>
    /// Obleza.DB's TransactionManager and OleDbCommandFactory writing and reading rows the way the
    /// DAOs do (positional '?', OUTPUT INSERTED, TOP, typed readers), on the SQL Server stand-in.
    /// </summary>
    public class TransactionManagerOnStandInTests : IDisposable
    {
        const OblezaDataSource Ds = OblezaDataSource.MSSQL;
        readonly string _folder = Path.Combine(Path.GetTempPath(), "obleza-db-tests-" + Guid.NewGuid().ToString("N"));
        readonly ConnectionManager _connections;
        readonly TransactionManager _tx;
        readonly OleDbCommandFactory _factory;

        public TransactionManagerOnStandInTests()
        {
            SqlServerStandIn.StandInSettings.DataFolder = _folder;
            var logger = NullLogger.Instance;
            var connFactory = new OleDbConnectionLambdaFactory(Ds, () =>
            {
                var c = new OleDbConnection("Provider=SQLOLEDB;Data Source=localhost;Initial Catalog=ObTest;User ID=ProgHD;Password=x");
                c.Open();
                return c;
            });
            _connections = new ConnectionManager(logger, connFactory);
            _tx = new TransactionManager(logger, _connections);
            _factory = new OleDbCommandFactory(logger, _tx);
            Exec(@"CREATE TABLE [dbo].[Artikel] (
                [Id] int IDENTITY(1,1) NOT NULL, [Bezeichnung] nvarchar(100) NOT NULL, [Preis] decimal(15,2) NULL,
                [Aktiv] bit NOT NULL DEFAULT ((1)), [Geaendert] datetime NULL, [Verfall] date NULL, [Guid] uniqueidentifier NULL,
                CONSTRAINT [PK_Artikel] PRIMARY KEY CLUSTERED ([Id] ASC) WITH (PAD_INDEX = OFF) ON [PRIMARY]) ON [PRIMARY]");
        }

        public void Dispose()
        {
            _tx.Dispose();
            _connections.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        void Exec(string sql)
        {
            using (var cmd = _factory.CreateOleDbCommand(Ds, sql)) cmd.ExecuteNonQuery();
        }

        int Insert(string bezeichnung, decimal preis, bool aktiv, DateTime geaendert, DateTime verfall, Guid guid)
        {
            using (var cmd = _factory.CreateOleDbCommand(Ds,
                "INSERT INTO [Artikel] ([Bezeichnung], [Preis], [Aktiv], [Geaendert], [Verfall], [Guid]) OUTPUT INSERTED.[Id] VALUES (?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = bezeichnung;
                cmd.Parameters.Add(new OleDbParameter("[Preis]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }).Value = preis;
                cmd.Parameters.Add("[Aktiv]", OleDbType.Boolean).Value = aktiv;
                cmd.Parameters.Add("[Geaendert]", OleDbType.Date).Value = geaendert;
                cmd.Parameters.Add("[Verfall]", OleDbType.DBDate).Value = verfall;
                cmd.Parameters.Add("[Guid]", OleDbType.Guid).Value = guid;
                cmd.Prepare();
                return (int)cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void WritesAndReadsEveryColumnTypeInACommittedTransaction()
        {
            var guid = Guid.NewGuid();
            var geaendert = new DateTime(2024, 3, 5, 14, 30, 15, 250);
            _tx.BeginTransaction(Ds, IsolationLevel.RepeatableRead);
            int first = Insert("Aspirin", 12.34m, true, geaendert, new DateTime(2026, 1, 31), guid);
            int second = Insert("Ibuprofen", 0.05m, false, geaendert, new DateTime(2027, 6, 1), Guid.NewGuid());
            _tx.CommitTransaction(Ds);
            Assert.Equal(first + 1, second);

            using (var cmd = _factory.CreateOleDbCommand(Ds,
                "SELECT TOP (1) [Id], [Bezeichnung], [Preis], [Aktiv], [Geaendert], [Verfall], [Guid], CASE WHEN EXISTS (SELECT 1 FROM [Artikel] WHERE [Aktiv] = 0) THEN CAST(1 as Bit) ELSE CAST(0 as Bit) END AS [HatInaktive] FROM [dbo].[Artikel] WITH (NOLOCK) WHERE [Bezeichnung] = ? ORDER BY [Id]"))
            {
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = "aspirin";
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(first, (int)reader.GetValue(0));
                    Assert.Equal("Aspirin", reader.GetFieldValue<string>(1));
                    Assert.Equal(12.34m, (decimal)reader.GetValue(2));
                    Assert.True((bool)reader.GetValue(3));
                    Assert.Equal(geaendert, reader.GetFieldValue<DateTime>(4));
                    Assert.Equal(new DateTime(2026, 1, 31), reader.GetDBDate(5));
                    Assert.Equal(guid, reader.GetFieldValue<Guid>(6));
                    Assert.True(reader.CheckForDBNull<bool>("HatInaktive"));
                    Assert.False(reader.Read());
                }
            }
        }

        [Fact]
        public void RollbackDiscardsTheRowsOfTheTransaction()
        {
            _tx.BeginTransaction(Ds, IsolationLevel.ReadCommitted);
            Insert("Verworfen", 1m, true, DateTime.Now, DateTime.Today, Guid.NewGuid());
            _tx.RollbackTransaction(Ds);

            using (var cmd = _factory.CreateOleDbCommand(Ds, "SELECT COUNT(*) FROM [Artikel]"))
            {
                Assert.Equal(0, (int)cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void AnInnerRollbackTurnsTheOuterCommitIntoARollback()
        {
            _tx.BeginTransaction(Ds, IsolationLevel.RepeatableRead);
            Insert("Aussen", 1m, true, DateTime.Now, DateTime.Today, Guid.NewGuid());
            _tx.BeginTransaction(Ds, IsolationLevel.RepeatableRead);
            _tx.RollbackTransaction(Ds);
            _tx.CommitTransaction(Ds);

            Assert.Null(_tx.GetCurrentTransaction(Ds));
            using (var cmd = _factory.CreateOleDbCommand(Ds, "SELECT COUNT(*) FROM [Artikel]"))
            {
                Assert.Equal(0, (int)cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void ACommitOrRollbackThatFailsStillEndsTheTransactionOfTheThread()
        {
            foreach (Action<OblezaDataSource> end in new Action<OblezaDataSource>[] { _tx.CommitTransaction, _tx.RollbackTransaction })
            {
                _tx.BeginTransaction(Ds, IsolationLevel.ReadCommitted);
                _tx.GetCurrentTransaction(Ds).Rollback();  // ended underneath, as by a lost connection
                Assert.ThrowsAny<InvalidOperationException>(() => end(Ds));
                Assert.Null(_tx.GetCurrentTransaction(Ds));
            }

            _tx.BeginTransaction(Ds, IsolationLevel.ReadCommitted);
            Insert("Danach", 1m, true, DateTime.Now, DateTime.Today, Guid.NewGuid());
            _tx.CommitTransaction(Ds);
            using (var cmd = _factory.CreateOleDbCommand(Ds, "SELECT COUNT(*) FROM [Artikel]"))
            {
                Assert.Equal(1, (int)cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void ASqlErrorSurfacesAsOleDbException()
        {
            var e = Assert.Throws<OleDbException>(() => Exec("INSERT INTO [Artikel] ([Preis]) VALUES (1)"));
            Assert.Contains("Bezeichnung", e.Message);
            Assert.Throws<OleDbException>(() => Exec("SELECT [GibtEsNicht] FROM [Artikel]"));
        }
    }
}
