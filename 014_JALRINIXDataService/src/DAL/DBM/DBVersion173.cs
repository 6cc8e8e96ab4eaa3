/*
 * Creates RekoLieferantConfigName, which holds names per RekoLieferantConfig ordered by SortIndex,
 * and adds a filtered unique index on ArchiveNode.RekoLieferantConfig_Id.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion173 : DBVersionBase, IDBVersionInit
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
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Wareneingang für Lieferant erweitern",
                CommandAlter = @"
CREATE TABLE [RekoLieferantConfigName] ([Id] Int IDENTITY NOT NULL,
  [RekoLieferantConfig_Id] Int,
  [SortIndex] Int NOT NULL,
  [Name] NVarChar(120),
  CONSTRAINT PK_RekoLieferantConfigName Primary Key ([Id]),
  CONSTRAINT FK_RekoLieferantConfigName_RekoLieferantConfig_Id FOREIGN KEY ([RekoLieferantConfig_Id]) REFERENCES [RekoLieferantConfig]([Id])
); -- End of Create Table RekoLieferantConfigName
      "
            });

            // The WHERE filter makes uniqueness apply only to non-null values. Any number of nodes
            // may lack a config, but each config belongs to at most one node. Creation fails if
            // two existing nodes share a config.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "SystemGuidUnique",
                CommandAlter = @"
CREATE UNIQUE INDEX UQ_ArchiveNode_RekoLieferantConfig
ON dbo.[ArchiveNode] (RekoLieferantConfig_Id)
WHERE (RekoLieferantConfig_Id IS NOT NULL)
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
