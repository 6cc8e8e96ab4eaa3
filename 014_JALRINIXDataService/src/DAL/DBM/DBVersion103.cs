/*
 * Adds ErpVorgangsnummer, nullable text, and ErpPosNr to RueckstandWaWi in two ordered entries,
 * ending with ErpPosNr required.
 */
using System.Data.SqlClient;
using Obleza.DB;
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion103 : DBVersionBase, IDBVersionInit //RueckstandWaWi Add ErpVorgangsnummer and ErpPosNr.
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
            // ErpPosNr starts nullable because existing rows have no value for it yet.
            lstCreates.Add(new DBDefinition
            {
                Name = "RueckstandWaWi Add Columns",
                CommandUpdate = @"
Alter Table [RueckstandWaWi] Add 
  [ErpVorgangsnummer] NVarChar(60) NULL,
  [ErpPosNr] Int NULL
;
"
            });

            // Every row gets ErpPosNr = 0 before the NOT NULL change, which would otherwise fail
            // on the NULLs left by the first entry. ErpVorgangsnummer stays nullable and unfilled.
            lstCreates.Add(new DBDefinition
            {
                Name = "RueckstandWaWi Update Added Cols and Not-NULL",
                CommandUpdate = @"
update [RueckstandWaWi] set ErpPosNr = 0;
Alter Table [RueckstandWaWi] Alter Column [ErpPosNr] Int Not NULL;
      "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
