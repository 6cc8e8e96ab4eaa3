using System;
using System.Data.SqlClient;
using System.IO;
using ElroZo;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.DAO.Memory.Sources;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// The document tables as the data service's DB versions create them, with the document
        /// database of 2026 already made (as the Import program does before it imports).
        /// </summary>
        private static void CreateDocumentTables()
        {
            Execute(Fixwerte.GetConnString(),
                "IF OBJECT_ID('Dokument') IS NOT NULL DROP TABLE [Dokument]; IF OBJECT_ID('DokumentDBInfo') IS NOT NULL DROP TABLE [DokumentDBInfo];" +
                "CREATE TABLE [DokumentDBInfo] ([DokumentDBInfoNr] Int IDENTITY NOT NULL, [Created] DateTime NOT NULL, [Jahr] Int NOT NULL, [DBGuid] UniqueIdentifier NOT NULL, [Name] NVarChar(100), [DBVersion] Int NULL, Primary Key ([DokumentDBInfoNr]));" +
                "CREATE TABLE [Dokument] ([DokumentNr] Int IDENTITY NOT NULL, [Beleg_Id] Int, [Name] NVarChar(255), [Typ] NVarChar(3), [Zeitpunkt] DateTime NOT NULL, [Seiten] Int NOT NULL, [Rotation] Int NOT NULL, [IstGeloescht] bit NOT NULL, [IstDemo] bit NOT NULL, [ReorgFlag] bit NOT NULL, [DokumentDBInfoNr] Int, [DokumentdatenId] Int, [IstEigen] bit NOT NULL, [SortOrder] Int NOT NULL, [OblezaDokument_Id] Int, [EPharmGhDocumentType] Int, [EPharmGhDocumentRef] NVarChar(50), [EPharmGhSupplierBranch] NVarChar(2), [DownloadFehlerhaft] bit NOT NULL, Primary Key ([DokumentNr]));" +
                "INSERT INTO [DokumentDBInfo] ([Created], [Jahr], [DBGuid], [Name], [DBVersion]) VALUES (GETDATE(), 2026, NEWID(), 'HdTestDok_2026', 102);");
            Execute(new SqlConnectionStringBuilder(Fixwerte.GetConnString()) { InitialCatalog = "HdTestDok_2026" }.ToString(),
                "IF OBJECT_ID('DokumentDaten') IS NOT NULL DROP TABLE [DokumentDaten]; CREATE TABLE [DokumentDaten] ([DokumentDatenNr] Int IDENTITY NOT NULL, [Daten] VarBinary(max), [UebungsModus] bit NOT NULL, Primary Key ([DokumentDatenNr]));");
        }

        private static void Execute(string connStr, string sql)
        {
            using (var cn = new SqlConnection(connStr))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void A_ReadMe_beside_the_SAP_documents_is_stored_with_the_delivery_note()
        {
            using (var c = new ServiceContainer())
            {
                MatchingTests.BuildArchiveTree(c);
                CreateDocumentTables();
                DocumentManagerConnector.ConnStr = Fixwerte.GetConnString(Fixwerte.NORM);
                DocumentStoreConnector.Instance = new DocumentStoreConnectorEx();
                var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N"))).FullName;
                File.WriteAllText(Path.Combine(dir, "ReadMe.txt"), "Hinweis");
                var reko = c.Resolve<IEinstellungenService>().GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);
                var input = new ExcelSource(NullLogger.Instance, default(ExcelSource.Config), null, null);
                input.AlphascheinPocos.Add(new AlphascheinPoco { Id = 1, Typ = AlphascheinTyp.Received, Belegnummer = "A1", Belegdatum = new DateTime(2026, 3, 2), RekoLieferant = reko });

                try
                {
                    c.Resolve<IImportService>().ImportSAP(input, false, true, Path.Combine(dir, "Beleg.xlsx"), new DateTime(2026, 3, 3), 2026);
                }
                finally
                {
                    Directory.Delete(dir, true);
                }

                var beleg = Assert.Single(c.Source.BelegPocos);
                var dokument = Assert.Single(c.Resolve<IDokumentDao>().FindByFKeyBeleg(beleg, false));
                Assert.Equal("TXT", dokument.Typ);
            }
        }
    }
}
