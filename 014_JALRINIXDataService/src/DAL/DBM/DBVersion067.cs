/*
 * Replaces the Rueckruf table with a new layout and adds RueckrufCharge as a table referencing it.
 * Both are CommandCreate definitions queued in lstCreates before PostUpgradeUpdateDBVersion is
 * called.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion067 : DBVersionBase, IDBVersionInit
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
            // DROP TABLE has no existence test, so Rueckruf must already exist, and every row it
            // held is discarded. In the new table, ErledigtDurch_Id may only hold Ids present in
            // User.
            lstCreates.Add(new DBDefinition() {
                Name = "Rueckruf",
                CommandCreate = @"
DROP TABLE [Rueckruf];
CREATE TABLE [Rueckruf] ([Id] Int IDENTITY NOT NULL,
  [Zulassungsnummer] NVarChar(70),
  [PZN] Int NULL,
  [DatumVon] DateTime,
  [DatumBis] DateTime,
  [HerstellerCode] NVarChar(60),
  [HerstellerBezeichnung] NVarChar(40),
  [Artikel] NVarChar(40),
  [Typ] Int NOT NULL,
  [Grund] NVarChar(1000),
  [Retourenmenge] Int NOT NULL,
  [Lieferant] NVarChar(100),
  [ErledigtDurch_Id] Int,
  [ErledigtAm] DateTime,
  [Bemerkung] NVarChar(1000),
  Primary Key ([Id]),
  FOREIGN KEY ([ErledigtDurch_Id]) REFERENCES [User]([Id])
); -- End of Create Table Rueckruf
"
            });

            // Added after Rueckruf because its Kopf_Id foreign key references Rueckruf. Each row
            // points at one Rueckruf row, or at none when Kopf_Id is NULL.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckrufCharge",
                CommandCreate = @"
CREATE TABLE [RueckrufCharge] ([Id] Int IDENTITY NOT NULL,
  [Kopf_Id] Int,
  [Bezeichnung] NVarChar(20),
  [Grund] NVarChar(1000),
  [Verfalldatum] DateTime NOT NULL,
  Primary Key ([Id]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [Rueckruf]([Id])
); -- End of Create Table RueckrufCharge
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
