/*
 * Queues the creation of the Rueckruf table, then stamps version 55.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion055 : DBVersionBase, IDBVersionInit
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
            DBDefinition tDB = null;

            // The unique constraint spans Zulassungsnummer, PZN, Charge, DatumVon and DatumBis.
            // SQL Server compares NULLs as equal here, so two rows with the same values and the
            // same NULLs conflict. VerfallCharge and Retourenmenge must be supplied on insert, and
            // ErledigtDurch_Id, when set, must match a User Id. The trailing text after "--" is a
            // SQL comment.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Rueckruf",
                CommandCreate =
@"
CREATE TABLE [Rueckruf] ([Id] Int IDENTITY NOT NULL,
  [Zulassungsnummer] NVarChar(70),
  [PZN] NVarChar(7),
  [Charge] NVarChar(20),
  [DatumVon] DateTime,
  [DatumBis] DateTime,
  [Produkt] NVarChar(40),
  [HerstellerCode] NVarChar(60),
  [HerstellerBezeichnung] NVarChar(40),
  [Grund] NVarChar(1000),
  [Artikel] NVarChar(40),
  [VerfallCharge] DateTime NOT NULL,
  [Retourenmenge] Int NOT NULL,
  [Lieferant] NVarChar(100),
  [ErledigtDurch_Id] Int,
  [ErledigtAm] DateTime,
  [Bemerkung] NVarChar(250),
  Primary Key ([Id]),
  FOREIGN KEY ([ErledigtDurch_Id]) REFERENCES [User]([Id]),
  CONSTRAINT Rueckruf_UQ UNIQUE ([Zulassungsnummer], [PZN], [Charge], [DatumVon], [DatumBis])
); -- End of Create Table Rueckruf"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            // "DBVersion055" yields 55 here.
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
