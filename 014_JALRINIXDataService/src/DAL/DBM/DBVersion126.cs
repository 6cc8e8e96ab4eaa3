
/*
 * Adds a non-nullable bit column AblaufKennzeichen to KontraktPosition as this version's only
 * upgrade step.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion126 : DBVersionBase, IDBVersionInit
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
            // The named DEFAULT 0 constraint lets the NOT NULL column be added while rows exist,
            // filling each existing row with 0.
            lstUpgrade.Add(new DBDefinition
            { 
                Name = "AblaufKennzeichen", 
                CommandAlter = @"
ALTER TABLE[KontraktPosition] ADD[AblaufKennzeichen] bit NOT NULL 
CONSTRAINT DF_dbo_KontraktPosition_AblaufKennzeichen DEFAULT 0
"});
            PostUpgradeUpdateDBVersion();
        }
    }
}
