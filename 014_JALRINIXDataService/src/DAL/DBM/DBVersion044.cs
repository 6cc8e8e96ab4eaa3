/*
 * Queues the widening of five remark columns to NVarChar(250) in Agenda, Rechnung,
 * Tageslieferschein and Gutschrift, then stamps version 44. These entries go to lstUpgrade rather
 * than lstCreates, one statement per definition, so two entries share the name Agenda.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion044 : DBVersionBase, IDBVersionInit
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
            // This variable is only assigned at the end, when the version stamp is built.
            DBDefinition tDB = null;

            // An ALTER COLUMN that shrinks a column fails with a truncation error if any stored
            // value is longer than 250 characters.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandAlter = @"ALTER TABLE [Agenda] ALTER COLUMN [Bemerkung] NVarChar(250)"
            });

            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandAlter = @"ALTER TABLE [Agenda] ALTER COLUMN [Aufgabe] NVarChar(250)"
            });

            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Rechnung",
                CommandAlter = @"ALTER TABLE [Rechnung] ALTER COLUMN [FreigabeBemerkung] NVarChar(250)"
            });

            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Tageslieferschein",
                CommandAlter = @"ALTER TABLE [Tageslieferschein] ALTER COLUMN [FreigabeBemerkung] NVarChar(250)"
            });

            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Gutschrift",
                CommandAlter = @"ALTER TABLE [Gutschrift] ALTER COLUMN [FreigabeBemerkung] NVarChar(250)"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            // "DBVersion044" yields 44 here.
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
