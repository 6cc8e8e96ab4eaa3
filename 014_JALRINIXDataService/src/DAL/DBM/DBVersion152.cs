/*
 * Changes the stored RSE setting in EinstellungenAktionen to 2 with a single UPDATE.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Standardeinstellung für Rsp. Rse ändern auf 2 (statt 1)

    /// <summary>
    /// Standardeinstellung für Rsp. Rse ändern auf 2 (statt 1)
    /// </summary>
    public class DBVersion152 : DBVersionBase, IDBVersionInit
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
            // Only the row with Id 1 is touched. If that row is missing, the UPDATE changes zero
            // rows and raises no error. Any value already stored on that row is overwritten with 2
            // as well.
            lstUpgrade.Add(new DBDefinition() { Name = "UpdateStandardWertRabattExponent", CommandAlter = @"UPDATE EinstellungenAktionen SET RSE=2 WHERE Id=1" });
            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
