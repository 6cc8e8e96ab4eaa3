/*
 * Registers version 21, which renames and extends the sales-channel columns of Einstellungen, then
 * stamps the stored version. The column change goes into lstUpgrade and the version stamp into
 * lstPostUpgrade. The other Init methods add nothing.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion021 : DBVersionBase, IDBVersionInit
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

            // The four renames map the old names onto a numbered scheme: 1→00, 2→10, Extra1→20 and
            // Extra2→30. The ALTER then adds one ApoLiefIds column per number. The renames expect
            // the old column names to still exist.
            lstUpgrade.Add(new DBDefinition { Name = "Einstellungen", CommandAlter = @"
exec sp_rename 'Einstellungen.Vertriebsweg1Name', 'Vertriebsweg00Name', 'COLUMN';
exec sp_rename 'Einstellungen.Vertriebsweg2Name', 'Vertriebsweg10Name', 'COLUMN';
exec sp_rename 'Einstellungen.VertriebswegExtra1Name', 'Vertriebsweg20Name', 'COLUMN';
exec sp_rename 'Einstellungen.VertriebswegExtra2Name', 'Vertriebsweg30Name', 'COLUMN';

ALTER TABLE [Einstellungen] ADD  [Vertriebsweg00ApoLiefIds] NVarChar(50),
  [Vertriebsweg10ApoLiefIds] NVarChar(50),
  [Vertriebsweg20ApoLiefIds] NVarChar(50),
  [Vertriebsweg30ApoLiefIds] NVarChar(50);
" });

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // The class name "DBVersion021" becomes "021", then "21" once the leading zeros are
            // trimmed. Renaming the class therefore changes the number that gets written.
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);
        }

    }
}
