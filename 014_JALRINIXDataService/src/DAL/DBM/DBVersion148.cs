/*
 * Adds two single-column indexes on AlphascheinMatch as the only upgrade step of this schema
 * version; the other init hooks stay empty.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Speed

    /// <summary>
    /// Beschleunigung der Auftragseingabe
    /// </summary>
    public class DBVersion148 : DBVersionBase, IDBVersionInit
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

            // Both CREATE INDEX statements share one definition and one name. Afterwards, lookups
            // of matches by either position id can use an index instead of scanning the table.
            lstUpgrade.Add(new DBDefinition() { Name = "IndexKontraktposition", CommandAlter = @"
CREATE INDEX I_AlphascheinMatch_AlphascheinPosition_Id ON dbo.AlphascheinMatch (  AlphascheinPosition_Id  )
CREATE INDEX I_AlphascheinMatch_WareneingangPosition_Id ON dbo.AlphascheinMatch (  WareneingangPosition_Id  )
      " });
            // Called only after the definition has been queued.
            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
