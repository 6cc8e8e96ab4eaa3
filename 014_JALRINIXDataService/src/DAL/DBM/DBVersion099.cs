/*
 * Sets NoWE_Vertriebsweg10 to 1 in every Einstellungen row through one CommandUpdate entry, then
 * calls PostUpgradeUpdateDBVersion. With no WHERE clause, rows that already hold 1 keep it, and an
 * empty table stays empty.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion099 : DBVersionBase, IDBVersionInit //Einstellungen- Vertriebsweg Haken für 10% setzen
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
                Name = "Einstellungen",
                CommandUpdate = @"
      UPDATE Einstellungen
      SET NoWE_Vertriebsweg10 = 1
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
