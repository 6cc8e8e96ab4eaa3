/*
 * Adds three nullable decimal(15,2) columns, UStInland, UStAusland and ImportService, to
 * AlphascheinPosition in one CommandAlter definition.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion072 : DBVersionBase, IDBVersionInit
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
            // decimal(15,2) holds up to 13 digits before the point and 2 after. Existing rows get
            // NULL in all three columns.
            lstCreates.Add(new DBDefinition() {
                Name = "AlphascheinPosition",
                CommandAlter =
                    @"
ALTER TABLE [AlphascheinPosition] ADD [UStInland] decimal(15,2)
ALTER TABLE [AlphascheinPosition] ADD [UStAusland] decimal(15,2)
ALTER TABLE [AlphascheinPosition] ADD [ImportService] decimal(15,2)

"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
