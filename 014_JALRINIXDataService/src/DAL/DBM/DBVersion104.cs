/*
 * Redefines spQUAVABEXLock with ALTER PROCEDURE so that sp_getapplock waits up to 60000 ms, one
 * minute, for an exclusive lock on @name. The return code reaches the caller through @result.
 */
using System.Data.SqlClient;
using Obleza.DB;
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion104 : DBVersionBase, IDBVersionInit // spQUAVABEXLock um 1 Minute zum Warten erhöhen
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
            // sp_getapplock returns 0 or 1 when the lock is granted and a negative code such as -1
            // on timeout, so callers test @result rather than catch an error. With the default
            // transaction owner, the lock lasts until the caller's transaction ends.
            lstCreates.Add(new DBDefinition
            {
                Name = "Increase_locktime",
                CommandAlter= @"
         ALTER PROCEDURE spQUAVABEXLock(@name nvarchar(250), @result int OUTPUT)
                AS
                BEGIN
	                  SELECT TOP 1 object_id FROM sys.tables -- zum Öffnen der Transaktion nötig
	                  DECLARE @temp int
	                  exec @temp = sp_getapplock @name, 'Exclusive', @LockTimeout=60000
	                  SET @result = @temp
                END"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
