/*
 * Adds a nullable Name column of up to 255 characters to Dokument. The entry goes into the
 * inherited lstUpgrade list instead of lstCreates, and the method then calls
 * PostUpgradeUpdateDBVersion.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion105 : DBVersionBase, IDBVersionInit //Dokument Spalte "Name" hinzufügen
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

        public void InitUpgrade() //Document Spalte "Name" hinzufügen
        {
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Dokument",
                CommandAlter = @"
          ALTER TABLE [Dokument] ADD [Name]  NVarChar(255);"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
