/*
 * Queues a type change on OblezaDokument.ArchiveObjectTyp and a new IstAnwendbar flag on
 * AlphascheinPositionZuschlag in one lstCreates entry, then stamps version 51.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion051 : DBVersionBase, IDBVersionInit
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
            // The three-part names target the database named JALRINIX. ALTER COLUMN to
            // NVarChar(10) fails if any stored value is longer, and existing rows get IstAnwendbar
            // = 1.
            lstCreates.Add(new DBDefinition()
            {
                Name = "OblezaDokument",
                CommandAlter =
@"
  ALTER TABLE [JALRINIX].[dbo].[OblezaDokument] ALTER COLUMN [ArchiveObjectTyp] NVarChar(10)
  ALTER TABLE [JALRINIX].[dbo].[AlphascheinPositionZuschlag] ADD [IstAnwendbar] Bit NOT NULL DEFAULT 1
"
            });

            DBDefinition tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
