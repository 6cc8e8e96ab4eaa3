/*
 * Queues the removal of two foreign-key constraints from Tageslieferschein and three from
 * Rechnung, followed by the post-upgrade version stamp. Only InitUpgrade does work, appending to
 * the inherited lstCreates and lstPostUpgrade lists.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion041 : DBVersionBase, IDBVersionInit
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
            // Dropping removes only the constraints; the referencing columns and their data stay,
            // and their values no longer have to match a referenced row. Each DROP fails if that
            // constraint name does not exist.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Tageslieferschein",
                CommandAlter = 
@"
ALTER TABLE Tageslieferschein DROP CONSTRAINT FK_Tag_AlphaFrei
ALTER TABLE Tageslieferschein DROP CONSTRAINT FK_Tag_TagFrei
" 
            });

            lstCreates.Add(new DBDefinition()
            {
                Name = "Rechnung",
                CommandAlter =
@"
ALTER TABLE Rechnung DROP CONSTRAINT FK_Gut_GutFrei
ALTER TABLE Rechnung DROP CONSTRAINT FK_Rechn_GutFrei
ALTER TABLE Rechnung DROP CONSTRAINT FK_Rechn_TagFrei
"
            });

            DBDefinition tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            // This is the same name-derived stamp as in the other version classes; here
            // "DBVersion041" yields 41.
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
