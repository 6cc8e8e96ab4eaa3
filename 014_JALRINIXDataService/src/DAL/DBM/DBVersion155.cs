/*
 * Adds two NOT NULL settings columns to Einstellungen, an Int Betriebsnummer and a Bit
 * SentryDisabled, each with a named default of 0, as two separate upgrade steps.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Betriebsnummer

    public class DBVersion155 : DBVersionBase, IDBVersionInit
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
            // Existing rows receive 0 from the default constraint; without it, a NOT NULL column
            // could not be added to a non-empty table.
            lstUpgrade.Add(new DBDefinition() { Name = "Betriebsnummer", CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [Betriebsnummer] Int NOT NULL
CONSTRAINT DF_dbo_Einstellungen_Betriebsnummer DEFAULT 0
      " });

            lstUpgrade.Add(new DBDefinition() { Name = "SentryDisabled", CommandAlter = @"
ALTER TABLE [Einstellungen] ADD [SentryDisabled] Bit NOT NULL
CONSTRAINT DF_dbo_Einstellungen_SentryDisabled DEFAULT 0
      " });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
