/*
 * Adds HerausloesenArt to Alphaschein with default 0, then classifies existing rows with two
 * UPDATEs. The version stamp follows.
 */
using System.Data.SqlClient;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion189 : DBVersionBase, IDBVersionInit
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
                Name = "Add Alphaschein HerausloesenArt",
                CommandAlter = $@"
ALTER TABLE Alphaschein ADD [HerausloesenArt] Int NOT NULL,
CONSTRAINT DF_Alphaschein_HerausloesenArt DEFAULT (0) FOR [HerausloesenArt]
"
            });

            // Marks every row that has a HerausgeloestVon_Id as
            // LieferscheinHerausloesenArt.RgPrReStorno, including rows that reference themselves.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Fill old Alphaschein HerausloesenArt I",
                CommandAlter = $@"
UPDATE [Alphaschein] SET 
HerausloesenArt = {(int)LieferscheinHerausloesenArt.RgPrReStorno}
WHERE HerausgeloestVon_Id IS NOT NULL
"
            });

            // Rows whose HerausgeloestVon_Id equals their own Id get RgPrRe instead, and their
            // self-reference is cleared. For example, row 7 with HerausgeloestVon_Id 7 ends as
            // RgPrRe with NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Fill old Alphaschein HerausloesenArt II",
                CommandAlter = $@"
UPDATE [Alphaschein] SET 
HerausloesenArt = {(int)LieferscheinHerausloesenArt.RgPrRe},
HerausgeloestVon_Id = NULL
WHERE HerausgeloestVon_Id = Id
"
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
