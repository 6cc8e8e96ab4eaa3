/*
 * Queues two conversions of columns to NOT NULL, each preceded by an UPDATE that fills in the
 * NULLs, then stamps version 49.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion049 : DBVersionBase, IDBVersionInit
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
            DBDefinition tDB = null;

            // The UPDATE must run first, because ALTER COLUMN ... NOT NULL fails while any row
            // still holds NULL. NULL DBVersion values therefore become -1 beforehand.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "DokumentDBInfo",
                CommandAlter =
@"
UPDATE [DokumentDBInfo] SET [DBVersion] = -1 WHERE [DBVersion] IS NULL;
ALTER TABLE [DokumentDBInfo] ALTER COLUMN [DBVersion] Int NOT NULL;"
            });


            // This follows the same fill-then-tighten pattern for PosNrSAP, using 0 as the fill
            // value.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "Alphaschein",
                CommandAlter =
@"
UPDATE [Alphaschein] SET [PosNrSAP] = 0 WHERE [PosNrSAP] IS NULL;
ALTER TABLE [Alphaschein] ALTER COLUMN [PosNrSAP] Int NOT NULL;"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
