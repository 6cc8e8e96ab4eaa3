/*
 * Adds a foreign key from Beleg.ArchiveNode_Id to ArchiveNode.Id. NULL values pass, but any
 * existing non-null id with no ArchiveNode row makes this entry fail, because the new constraint
 * is checked against existing data.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion175 : DBVersionBase, IDBVersionInit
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
                Name = "Add FK Beleg ArchiveNode",
                CommandAlter = @"
ALTER TABLE [Beleg] ADD CONSTRAINT FK_Beleg_ArchiveNode_Id FOREIGN KEY ([ArchiveNode_Id]) REFERENCES [ArchiveNode]([Id])
      "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
