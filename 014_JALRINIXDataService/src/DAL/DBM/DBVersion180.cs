/*
 * Queues two ALTERs and then the version stamp. The first adds webservice settings columns to
 * RekoLieferantConfig; the second adds two nullable reference columns to Dokument.
 */
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion180 : DBVersionBase, IDBVersionInit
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
            // Only WebserviceActive is NOT NULL, with default 0, so existing configs start
            // inactive. The date, URL, user and password columns are nullable and stay NULL on
            // existing rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add RekoLieferantConfig ePharmGh",
                CommandAlter = $@"
ALTER TABLE RekoLieferantConfig ADD [WebserviceActive] Bit NOT NULL,
[WebserviceStartDatum] DateTime,
[WebserviceURL] NVarChar(500),
[WebserviceUser] NVarChar(50),
[WebservicePassword] NVarChar(50),
[WebserviceLastFetchDatum] DateTime,
CONSTRAINT DF_RekoLieferantConfig_WebserviceActive DEFAULT (0) FOR WebserviceActive
"
            });

            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Dokument ePharmGh",
                CommandAlter = $@"
ALTER TABLE Dokument ADD [EPharmGhDocumentType] Int,
[EPharmGhDocumentRef] NVarChar(50)
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
