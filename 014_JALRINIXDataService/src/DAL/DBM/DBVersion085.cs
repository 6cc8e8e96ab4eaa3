/*
 * Creates FibuParameter, a table of NVarChar(25) settings keyed per Vertriebsweg_Id, in one
 * CommandCreate definition before PostUpgradeUpdateDBVersion.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion085 : DBVersionBase, IDBVersionInit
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
            // UC_Vertriebsweg allows at most one row per Vertriebsweg_Id. Vertriebsweg_Id and
            // ExportAktiv are NOT NULL without defaults, so every insert must supply both. No
            // foreign key is declared on Vertriebsweg_Id.
            lstCreates.Add(new DBDefinition() {
                Name = "FibuParameter",
                CommandCreate = @"
CREATE TABLE [FibuParameter] (
  [Id] Int IDENTITY NOT NULL,
  [Vertriebsweg_Id] Int NOT NULL,
  [ExportAktiv] Bit NOT NULL,
  [Kreditor] NVarChar(25),
  [SammelkontoKreditor] NVarChar(25),
  [Skontoerloes0] NVarChar(25),
  [Skontoerloes10] NVarChar(25),
  [Skontoerloes13] NVarChar(25),
  [Skontoerloes20] NVarChar(25),
  [Aufwandskonto0] NVarChar(25),
  [Aufwandskonto10] NVarChar(25),
  [Aufwandskonto13] NVarChar(25),
  [Aufwandskonto20] NVarChar(25),
  [Vorsteuerkonto] NVarChar(25),
  [VorsteuerminderungSkontoerloes] NVarChar(25),
  Primary Key ([Id]),
  CONSTRAINT UC_Vertriebsweg UNIQUE (Vertriebsweg_Id)
)"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
