/*
 * Adds a nullable NVarChar(255) column naming the cancelled Belegnummer to each of
 * Tageslieferschein, Gutschrift and Rechnung, with one upgrade entry per table.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion166 : DBVersionBase, IDBVersionInit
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
            // No default is given, so existing rows get NULL. ALTER TABLE ADD fails if the column
            // already exists.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "StornoVonTageslieferscheinBelegnummer",
                CommandAlter = @"
ALTER TABLE [Tageslieferschein] ADD [StornoVonTageslieferscheinBelegnummer] NVarChar(255)
      "
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "StornoVonGutschriftBelegnummer",
                CommandAlter = @"
ALTER TABLE [Gutschrift] ADD [StornoVonGutschriftBelegnummer] NVarChar(255)
      "
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "StornoVonRechnungBelegnummer",
                CommandAlter = @"
ALTER TABLE [Rechnung] ADD [StornoVonRechnungBelegnummer] NVarChar(255)
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
