/*
 * Adds the same nullable NVarChar(60) Auftragsnummer column to Wareneingang and to Alphaschein, as
 * two separately named upgrade steps.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Auftragsnummer in Alphascheine übernehmen

    /// <summary>
    /// Aus dem Wareneingang die Referenz auf die Aufragsnummer in den archivierten Alpschein übernehmen
    /// </summary>
    public class DBVersion150 : DBVersionBase, IDBVersionInit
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

            // The width is the same in both tables, so a value copied from Wareneingang fits into
            // Alphaschein without truncation. No default is given, so existing rows get NULL.
            lstUpgrade.Add(new DBDefinition() { Name = "WareneingangAuftragsnummer", CommandAlter = @"
ALTER TABLE [Wareneingang] ADD [Auftragsnummer] NVarChar(60)
      " });

            lstUpgrade.Add(new DBDefinition() { Name = "AlphascheinAuftragsnummer", CommandAlter = @"
ALTER TABLE [Alphaschein] ADD [Auftragsnummer] NVarChar(60)
      " });

            // Runs after both column additions have been queued.
            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
