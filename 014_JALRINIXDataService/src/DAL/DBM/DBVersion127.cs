
/*
 * Creates the Substituenden table, pairing an article PZN with the PZN it replaces plus optional
 * names and a remark; no other Init method adds anything.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion127 : DBVersionBase, IDBVersionInit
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
            // The unique constraint on (PznArtikel, PznZuErsetzender) permits one row per pair,
            // while the same article may still appear with several different replaced PZNs.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Substituenden",
                CommandAlter = @"
         CREATE TABLE [Substituenden] ([Id] Int IDENTITY NOT NULL,
          [PznArtikel] Int NOT NULL,
          [BezArtikel] NVarChar(100),
          [PznZuErsetzender] Int NOT NULL,
          [BezZuErsetzender] NVarChar(100),
          [Bemerkung] NVarChar(1000),
          CONSTRAINT PK_Substituenden Primary Key ([Id]),
          CONSTRAINT UC_Substituenden_PZNs UNIQUE (PznArtikel,PznZuErsetzender)
     );"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
