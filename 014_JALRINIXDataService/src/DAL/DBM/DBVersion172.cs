/*
 * Links Agenda to ArchiveNode. It adds a nullable ArchiveNode_Id, sets it for every row with Art
 * <> 0 to the node with SystemGuid GhOblezaGuid00, and then adds a check tying the two columns
 * together.
 */
using JALRINIX.Common.Services.Impl;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion172 : DBVersionBase, IDBVersionInit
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
                Name = "Add ArchiveNode",
                CommandAlter = $@"
ALTER TABLE Agenda ADD [ArchiveNode_Id] Int;
      "
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Update ArchiveNode",
                CommandAlter = $@"
UPDATE Agenda SET ArchiveNode_Id = (SELECT Id FROM ArchiveNode WHERE SystemGuid = '{ArchiveTreeService.GhOblezaGuid00}')
WHERE Art <> 0;
      "
            });
            // The check is validated against existing rows, so it depends on the update above. If
            // no node carries that SystemGuid, those rows stay NULL and adding the constraint
            // fails.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "ArchiveNode Check Constraint",
                CommandAlter = $@"
ALTER TABLE [Agenda] ADD
CONSTRAINT CHK_Agenda_ArchiveNode CHECK ((Art = 0 AND ArchiveNode_Id IS NULL) OR (Art <> 0 AND ArchiveNode_Id IS NOT NULL));
      "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
