/*
 * Adds ExternalSystemRef to Alphaschein, backfills it and indexes it, queued in that order,
 * followed by the version stamp.
 */
using System;
using System.Data.SqlClient;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion183 : DBVersionBase, IDBVersionInit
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
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Alphaschein ExternalSystemRef",
                CommandAlter = $@"
ALTER TABLE Alphaschein ADD [ExternalSystemRef] NVarChar(50)
"
            });

            // Copies Belegnummer only for rows of type AlphascheinTyp.Wareneingang; all other rows
            // keep NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Fill Alphaschein ExternalSystemRef",
                CommandAlter = $@"
UPDATE Alphaschein SET [ExternalSystemRef] = Belegnummer
WHERE Typ = {(int) AlphascheinTyp.Wareneingang}
"
            });

            // Queued after the fill, so the index is built over the backfilled values. It is a
            // plain non-unique index, so duplicate references are allowed.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Index Alphaschein ExternalSystemRef",
                CommandAlter = $@"
CREATE INDEX indAlphaschein_ExternalSystemRef ON Alphaschein(ExternalSystemRef)
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
