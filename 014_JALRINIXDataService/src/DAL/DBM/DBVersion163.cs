/*
 * Upgrades to version 163 by queuing two lstUpgrade steps: an Int column FreigegebenNummer on
 * Alphaschein, and a sequence FreigegebenNummerSequence. Then it records the version.
 */
using QUAVABEX.Logging;
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion163 : DBVersionBase, IDBVersionInit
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
            // The new column has no default, so existing Alphaschein rows get NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "FreigegebenNummer",
                CommandAlter = $@"
ALTER TABLE [Alphaschein] ADD [FreigegebenNummer] Int
      "
            });

            // Counts 1, 2, 3 and so on. With no MAXVALUE or CYCLE given, it ends at the INTEGER
            // maximum instead of wrapping around.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "FreigegebenNummerSequence",
                CommandCreate = $@"CREATE SEQUENCE FreigegebenNummerSequence
AS INTEGER
START WITH 1
INCREMENT BY 1
MINVALUE 1"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
