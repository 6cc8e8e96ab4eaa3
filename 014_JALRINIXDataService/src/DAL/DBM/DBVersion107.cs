/*
 * Renames the Aufstockliste column of the User table to Aktionen with sp_rename, queued as one
 * lstUpgrade entry. The column's data and type stay as they were, but SQL that names the old
 * column must change with it.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion107 : DBVersionBase, IDBVersionInit //Spalte in User umbenennen.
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
                Name = "User",
                CommandAlter = @"
EXEC sp_rename 'User.Aufstockliste', 'Aktionen', 'COLUMN'
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
