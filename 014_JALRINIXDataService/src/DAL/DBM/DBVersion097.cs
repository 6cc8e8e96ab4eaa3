/*
 * Creates the stored procedure spBackup_ListDrives, which returns one row per drive with a type
 * label and the free megabytes. The entry also carries a CommandDrop that removes the procedure
 * only when sys.procedures lists it.
 */
using System.Data.SqlClient;
using System.Linq;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion097 : DBVersionBase, IDBVersionInit // Backup Laufwerke auflisten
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
            // Both xp_fixeddrives result sets go into one table variable, and after each insert
            // the rows whose Typ is still NULL are labelled. The first call's rows get
            // 'Festplatte', and the second call's rows, marked in the SQL as removable media, get
            // 'Wechseldatenträger'. GROUP BY collapses a drive listed by both calls into one row,
            // and MIN picks 'Festplatte' because it sorts first.
            lstCreates.Add(new DBDefinition
            {
                Name = "spBackup_ListDrives",
                CommandCreate = @"
CREATE PROCEDURE spBackup_ListDrives
AS
BEGIN
  DECLARE @tmpTable TABLE(drive nvarchar(255), Typ nvarchar(255), MBFree int)
  
  INSERT INTO @tmpTable(drive, MBFree)
  exec master.dbo.xp_fixeddrives 
  
  UPDATE @tmpTable SET Typ = 'Festplatte' WHERE Typ IS NULL
  
  INSERT INTO @tmpTable(drive, MBFree)
  exec master.dbo.xp_fixeddrives 2 -- Wechseldatenträger
  
  UPDATE @tmpTable SET Typ = 'Wechseldatenträger' WHERE Typ IS NULL
  
  SELECT drive, Min(Typ) as Typ, Min(MBFree) as MBFree from @tmpTable GROUP BY drive
END
",
                CommandDrop = @"
IF EXISTS(SELECT * FROM sys.procedures WHERE name = 'spBackup_ListDrives')
  DROP PROCEDURE spBackup_ListDrives"
            }); ;


            PostUpgradeUpdateDBVersion();
        }
    }
}
