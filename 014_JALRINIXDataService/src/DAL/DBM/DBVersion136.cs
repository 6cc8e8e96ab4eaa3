
/*
 * Adds load-tracking columns LadeStart, LadeEnde and SessionLadeschritt to AktionenSession in one
 * upgrade step.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion136 : DBVersionBase, IDBVersionInit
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
            // The three ALTER statements are sent as one command text; the two DateTime columns
            // are nullable, while SessionLadeschritt is NOT NULL and starts at 0 on existing rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Ladestart_LadeEnde_LadeSchritt_AktionenSession",
                CommandAlter = @"
ALTER TABLE AktionenSession ADD [LadeStart] DateTime
ALTER TABLE AktionenSession ADD [LadeEnde] DateTime
ALTER TABLE AktionenSession ADD [SessionLadeschritt] Int
CONSTRAINT DF_dbo_AktionenSession_SessionLadeschritt DEFAULT 0 NOT NULL
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
