/*
 * Creates the BelegSummen table and adds nullable WertMWSt and WertBrutto decimals to Gutschrift,
 * Rechnung and Tageslieferschein. InitUpgrade queues all four entries in lstCreates and then calls
 * PostUpgradeUpdateDBVersion; the other interface methods are empty.
 */
using System;
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion089 : DBVersionBase, IDBVersionInit //FibuExport Wertfelder
    {
        public void InitTriggers()
        {

        }

        public void InitViews()
        {

        }

        public void InitTables()
        {

        }

        public void InitProcs()
        {

        }

        public void InitUpgrade()
        {
            // Each row holds one SummenTyp and Steuersatz with its Netto, USt and Brutto amounts,
            // so a document can own several rows; the three document references are nullable.
            // Decimal(15, 2) keeps 13 digits before the point and 2 after, so the largest amount
            // is 9999999999999.99.
            lstCreates.Add(new DBDefinition
            {
                Name = "BelegSummen",
                CommandUpdate = @"
     CREATE TABLE [BelegSummen] ([Id] Int IDENTITY NOT NULL,
       [Tageslieferschein_Id] Int,
       [Gutschrift_Id] Int,
       [Rechnung_Id] Int,
       [SummenTyp] Int NOT NULL,
       [Steuersatz] Int NOT NULL,
       [Netto] Decimal(15, 2) NOT NULL,
       [USt] Decimal(15, 2) NOT NULL,
       [Brutto] Decimal(15, 2) NOT NULL,
       Primary Key ([Id]),
       CONSTRAINT FK_BelegSummendaten_Tageslieferschein FOREIGN KEY ([Tageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id]),
       CONSTRAINT FK_BelegSummendaten_Gutschrift FOREIGN KEY ([Gutschrift_Id]) REFERENCES [Gutschrift]([Id]),
       CONSTRAINT FK_BelegSummendaten_Rechnung FOREIGN KEY ([Rechnung_Id]) REFERENCES [Rechnung]([Id])
     ); -- End of Create Table BelegSummen
        "
            });

            // Because of DEFAULT NULL, existing Gutschrift rows get NULL in both new columns
            // rather than a computed value.
            lstCreates.Add(new DBDefinition
            {
                Name = "Gutschrift",
                CommandAlter = @"
      ALTER TABLE [Gutschrift] ADD [WertMWSt] Decimal(15, 2) DEFAULT NULL
      ALTER TABLE [Gutschrift] ADD [WertBrutto] Decimal(15, 2) DEFAULT NULL
      "
            }); ;

            // This is the same column pair as for Gutschrift, with the same NULL result for
            // existing Rechnung rows.
            lstCreates.Add(new DBDefinition
            {
                Name = "Rechnung",
                CommandAlter = @"
      ALTER TABLE [Rechnung] ADD [WertMWSt] Decimal(15, 2) DEFAULT NULL
      ALTER TABLE [Rechnung] ADD [WertBrutto] Decimal(15, 2) DEFAULT NULL
      "
            }); ;

            lstCreates.Add(new DBDefinition
            {
                Name = "Tageslieferschein",
                CommandAlter = @"
      ALTER TABLE [Tageslieferschein] ADD [WertMWSt] Decimal(15, 2) DEFAULT NULL
      ALTER TABLE [Tageslieferschein] ADD [WertBrutto] Decimal(15, 2) DEFAULT NULL
      "
            }); ;

            PostUpgradeUpdateDBVersion();
        }
    }
}
