/*
 * Adds a check constraint to ArchiveNode and three nonclustered indexes on foreign-key columns.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion170 : DBVersionBase, IDBVersionInit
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
            // A Typ 2 node must have a RekoLieferantConfig_Id and any other Typ must not. Typ 2
            // with config 4 passes, while Typ 3 with config 4 or Typ 2 with NULL fails. A new
            // constraint is checked against existing rows, so a single violating row makes this
            // entry fail.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "ArchiveNode to RekoLieferantConfig iff Typ == RekoLieferantNode == 2",
                CommandAlter = @"
ALTER TABLE [ArchiveNode] ADD
CONSTRAINT CHK_ArchiveNode_RekoLieferantConfig CHECK ((Typ = 2 AND RekoLieferantConfig_Id IS NOT NULL) OR (Typ <> 2 AND RekoLieferantConfig_Id IS NULL))
      "
            });

            lstUpgrade.Add(new DBDefinition
            {
                Name = "AlphascheinMatch Index",
                CommandAlter = @"
CREATE NONCLUSTERED INDEX I_AlphascheinMatch_Alphaschein_Id ON [dbo].[AlphascheinMatch] ([Alphaschein_Id]);
      "
            });

            // Both CREATE INDEX statements run in one entry, so they succeed or fail together as
            // one command text.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "WE- und Alpha-Position zu Kopf Index",
                CommandAlter = @"
CREATE NONCLUSTERED INDEX IX_WareneingangPosition_Kopf ON [dbo].[WareneingangPosition] ([Kopf_Id]);
CREATE NONCLUSTERED INDEX IX_AlphascheinPosition_Kopf ON [dbo].[AlphascheinPosition] ([Kopf_Id]);
      "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
