/*
 * Adds LetzterBezug, Lagerstand and LetzteBewegung to RueckrufCharge and LetzteBewegung to
 * Rueckruf, as two CommandUpdate definitions.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion086 : DBVersionBase, IDBVersionInit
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

            // All new columns are nullable with no default, so existing rows start with NULL.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckrufCharge",
                CommandUpdate = @"
ALTER TABLE [RueckrufCharge] ADD [LetzterBezug] DateTime 
ALTER TABLE [RueckrufCharge] ADD [Lagerstand] Int
ALTER TABLE [RueckrufCharge] ADD [LetzteBewegung] DateTime
        "
            });

            // Rueckruf already received LetzterBezug and Lagerstand in DBVersion082, so only
            // LetzteBewegung is new here.
            lstCreates.Add(new DBDefinition() {
                Name = "Rueckruf",
                CommandUpdate = @"
ALTER TABLE [Rueckruf] ADD [LetzteBewegung] DateTime 
        "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
