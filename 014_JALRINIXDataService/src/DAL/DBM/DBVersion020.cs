/*
 * Registers the schema changes for version 20 on lists inherited from the base class: one Evidenz
 * change goes into lstUpgrade and a version stamp goes into lstPostUpgrade. Only InitUpgrade has a
 * body; the other four Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion020 : DBVersionBase, IDBVersionInit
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
            DBDefinition dbDef = null;

            // Adds the completion columns and their foreign key to AlphascheinPosition, then
            // removes Status. The new columns are nullable, so existing rows simply hold NULL in
            // them.
            lstUpgrade.Add(new DBDefinition { Name = "Evidenz", CommandAlter = @"
  ALTER TABLE [Evidenz] ADD [ErledigtDurch_Id] INT;
  ALTER TABLE [Evidenz] ADD [ErledigtAm] DateTime;
  ALTER TABLE [Evidenz] ADD CONSTRAINT FK_Evidenz_ErledigtDurch FOREIGN KEY ([ErledigtDurch_Id]) REFERENCES [AlphascheinPosition];
  ALTER TABLE [Evidenz] DROP COLUMN [Status];
" });

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // The version number comes from the class name. "DBVersion020" loses its "DBVersion"
            // prefix to give "020", then TrimStart drops the leading zeros, producing "UPDATE
            // DBVersion SET Versionsnummer = 20".
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }

    }
}
