
/*
 * Adds a non-unique index on KontraktPosition over session and PZN.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion147 : DBVersionBase, IDBVersionInit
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
            // ZuAktionenSession_Id comes first, so filters on the session alone, or on session and
            // PZN, can seek on this index; a filter on PZN alone cannot.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "IndexKontraktposition",
                CommandAlter = @"
CREATE INDEX I_KontraktPosition_PZN_Session ON dbo.KontraktPosition (  ZuAktionenSession_Id, PZN  )
      "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
