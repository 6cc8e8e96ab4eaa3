/*
 * Registers version 27, which replaces the single-column UNIQUE constraint on Alphaschein with a
 * named one over Typ and Belegnummer. It drops the old constraint, adds the new one, then stamps
 * version 27. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion027 : DBVersionBase, IDBVersionInit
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
            // The old constraint's name is not fixed in the code. It is looked up in
            // INFORMATION_SCHEMA and dropped with dynamic SQL, because ALTER TABLE DROP cannot
            // take a variable directly.
            var dbDef = new DBDefinition { Name = "Alphaschein", CommandCreate = @"DECLARE @ConstraintName AS NVARCHAR(255)
SET @ConstraintName = (SELECT TOP 1 CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS TC WHERE TC.TABLE_NAME = 'Alphaschein' AND TC.CONSTRAINT_TYPE = 'UNIQUE')
EXEC('ALTER TABLE Alphaschein DROP ' + @ConstraintName)
" };
            lstUpgrade.Add(dbDef);

            // This must come after the drop entry. Once added, the same Belegnummer may appear
            // under different Typ values but never twice with the same Typ.
            dbDef = new DBDefinition { Name = "Alphaschein", CommandCreate = "ALTER TABLE Alphaschein ADD CONSTRAINT UC_Alphaschein_TypBelegnummer UNIQUE NONCLUSTERED ([Typ] ASC, [Belegnummer] ASC)\r\n" };
            lstUpgrade.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion027" → "27".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }
    }
}
