/*
 * Queues one ALTER that adds a DownloadFehlerhaft bit column to Dokument, then the version stamp.
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion186 : DBVersionBase, IDBVersionInit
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
            // The DEFAULT (0) in the same statement is what lets a NOT NULL column be added to a
            // table with rows. Every existing Dokument starts at 0.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Dokument DownloadFehlerhaft",
                CommandAlter = $@"
ALTER TABLE Dokument ADD [DownloadFehlerhaft] Bit NOT NULL,
CONSTRAINT DF_Dokument_DownloadFehlerhaft DEFAULT (0) FOR [DownloadFehlerhaft]
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
