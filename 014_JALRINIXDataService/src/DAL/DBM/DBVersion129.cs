
/*
 * Adds a nullable Ekf decimal column to both KontraktPosition and Mischgruppe within a single
 * upgrade step.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion129 : DBVersionBase, IDBVersionInit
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
            // Decimal(38, 15) keeps 15 fractional digits and 23 integer digits; existing rows get
            // NULL since no default is set.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Ekf_KP_MG",
                CommandAlter = @"
         ALTER TABLE [KontraktPosition] ADD [Ekf] Decimal(38, 15);
         ALTER TABLE [Mischgruppe] ADD [Ekf] Decimal(38,15);          
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
