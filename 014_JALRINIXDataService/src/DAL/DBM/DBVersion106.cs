/*
 * Adds two Bit flags to Alphaschein, each as its own lstUpgrade entry with an explicitly named
 * default constraint, then calls PostUpgradeUpdateDBVersion.
 */
using System;
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion106 : DBVersionBase, IDBVersionInit //Alphaschein um zwei Flags erweitern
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
            // NOT NULL together with DEFAULT 0 makes SQL Server fill existing rows with 0. The
            // constraint name follows the DF_<schema>_<table>_<column> pattern that DBVersion102
            // applied to earlier defaults.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alphaschein",
                CommandAlter = @"
          ALTER TABLE [Alphaschein] ADD [ReceivedAlphMatchesWertAlreadyUsed] Bit
          CONSTRAINT DF_dbo_Alphaschein_ReceivedAlphMatchesWertAlreadyUsed DEFAULT 0 NOT NULL"
            });

            // This flag has the same shape as the first and also starts at 0 on every existing
            // row.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alphaschein",
                CommandAlter = @"
          ALTER TABLE [Alphaschein] ADD [ReceivedAlphHasMorePositions] Bit
          CONSTRAINT DF_dbo_Alphaschein_ReceivedAlphHasMorePositions DEFAULT 0 NOT NULL"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
