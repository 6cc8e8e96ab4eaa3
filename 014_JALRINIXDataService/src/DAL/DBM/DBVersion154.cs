/*
 * Adds the AVSTraceEnabled flag to Einstellungen with a single ALTER TABLE step.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region AVSTraceEnabled

    public class DBVersion154 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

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
            // The column is NOT NULL, so the named DEFAULT 0 is what lets the ALTER succeed on a
            // table that already has rows. Those rows get 0, meaning false.
            lstUpgrade.Add(new DBDefinition() { Name = "AVSTraceEnabled", CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [AVSTraceEnabled] Bit NOT NULL
CONSTRAINT DF_dbo_Einstellungen_AVSTraceEnabled DEFAULT 0
      " });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
