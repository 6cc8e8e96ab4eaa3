/*
 * Gives Retoure a LieferantenName and a RekoLieferant_Id referencing ArchiveNode, then fills
 * RekoLieferant_Id in three passes that each touch only rows still NULL. The first pass uses the
 * Evidenz rows pointing at the Retoure, the second uses other Retouren with the same IDF and
 * GHKennung, and the last uses the Papierkorb node.
 */
using JALRINIX.Common.Services.Impl;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion176 : DBVersionBase, IDBVersionInit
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
                Name = "Add Retoure LieferantenName und RekoLieferant",
                CommandAlter = @"
ALTER TABLE Retoure ADD [LieferantenName] NVarChar(255), [RekoLieferant_Id] Int 
CONSTRAINT FK_Retoure_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id]);
      "
            });

            // MAX picks one value when Evidenz rows disagree, so 3 and 5 give 5. With no Evidenz
            // row the result is NULL, and the row waits for the next pass.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Set RekoLieferant for Retoure based on Evidenz",
                CommandAlter = @"
UPDATE Retoure SET RekoLieferant_Id = (
SELECT MAX(RekoLieferant_Id)
FROM EVIDENZ 
WHERE ZuRetoure_Id = Retoure.Id
)
WHERE RekoLieferant_Id IS NULL
      "
            });
            // Since MAX ignores NULLs, this copies from any Retoure of the group that is already
            // assigned. A group with none stays NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Set RekoLieferant for Retoure based on Existing",
                CommandAlter = @"
UPDATE Retoure SET RekoLieferant_Id = (
SELECT MAX(RekoLieferant_Id)
FROM Retoure r
WHERE r.IDF = Retoure.IDF and r.GHKennung = Retoure.GHKennung
)
WHERE RekoLieferant_Id IS NULL
      "
            });
            // Catches every Retoure still unassigned. The node is found by the GUID that
            // DBVersion167's PreUpdateHook gave it.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Set RekoLieferant for Retoure Papierkorb",
                CommandAlter = $@"
UPDATE Retoure SET RekoLieferant_Id = (
SELECT Id
FROM ArchiveNode
WHERE SystemGuid = '{ArchiveTreeService.PapierkorbGuid}'
)
WHERE RekoLieferant_Id IS NULL
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
