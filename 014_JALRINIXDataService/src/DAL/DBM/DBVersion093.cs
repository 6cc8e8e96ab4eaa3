/*
 * Repeats the deletes of DBVersion091 and then adds a required Nummer column to FibuExport. The
 * deleted rows are all of FibuExportBeleg, the DokumentZuordnung rows that point at an export, and
 * all of FibuExport.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion093 : DBVersionBase, IDBVersionInit //FibuExport Nummer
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
            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExportBeleg",
                CommandUpdate = @"
     DELETE FROM FibuExportBeleg;
        "
            });

            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExport",
                CommandUpdate = @"
     DELETE FROM DokumentZuordnung where FibuExport_Id is NOT NULL;
     DELETE FROM FibuExport;
        "
            });

            // ADD with NOT NULL and no default only succeeds on an empty table, which is why the
            // two delete entries above come before this one.
            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExport",
                CommandAlter = @"
      ALTER TABLE [FibuExport] ADD [Nummer] Int NOT NULL
      "
            }); ;

            PostUpgradeUpdateDBVersion();
        }
    }
}
