/*
 * Registers version 32, which removes the approval columns from Gutschrift. The first entry drops
 * the foreign key on FreigegebenDurch_Id, the second drops both columns, and the version stamp
 * follows. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion032 : DBVersionBase, IDBVersionInit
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
            // The foreign key was created without a name in version 24, so it is found by the
            // pattern SQL Server uses for generated names and dropped through dynamic SQL. This
            // has to happen first because SQL Server refuses to drop a column that a constraint
            // still uses.
            var dbDef = new DBDefinition { Name = "Gutschrift", CommandCreate = @"DECLARE @ConstraintName AS NVARCHAR(255)
SET @ConstraintName = (SELECT TOP 1 CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS TC WHERE TC.TABLE_NAME = 'Gutschrift' AND CONSTRAINT_NAME LIKE 'FK__Gutschrif__F%')
EXEC('ALTER TABLE Gutschrift DROP ' + @ConstraintName)
" };
            lstUpgrade.Add(dbDef);
            // FreigegebenAm has no constraint, so it drops directly. FreigegebenDurch_Id can only
            // drop after the entry above has run.
            lstUpgrade.Add(new DBDefinition { Name = "Gutschrift", CommandAlter = "\r\nALTER TABLE Gutschrift Drop COLUMN FreigegebenAm\r\nALTER TABLE Gutschrift Drop COLUMN [FreigegebenDurch_Id]\r\n" });

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion032" → "32".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
