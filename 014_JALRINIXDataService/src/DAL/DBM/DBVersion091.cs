/*
 * Empties the export data. InitUpgrade first queues a delete of every FibuExportBeleg row, then
 * deletes the DokumentZuordnung rows that reference an export, and finally every FibuExport row.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion091 : DBVersionBase, IDBVersionInit //FibuExport Daten löschen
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
            // This entry comes before the FibuExport entry because FibuExportBeleg rows hold
            // foreign keys to FibuExport, and deleting the parent rows first would violate
            // FK_FibuExportBeleg_FibuExport.
            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExportBeleg",
                CommandUpdate = @"
     DELETE FROM FibuExportBeleg;
        "
            });

            // DokumentZuordnung rows with a FibuExport_Id go first, since
            // FK_DokZuord_FibuExport_Id would block the FibuExport delete. DokumentZuordnung rows
            // without an export reference stay.
            lstCreates.Add(new DBDefinition
            {
                Name = "FibuExport",
                CommandUpdate = @"
     DELETE FROM DokumentZuordnung where FibuExport_Id is NOT NULL;
     DELETE FROM FibuExport;
        "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
