/*
 * Replaces the single WebserviceAktiv flag in Einstellungen with SapWebserviceActive and
 * ErpWebserviceActive and adds a deactivation field for each. It runs in three ordered entries.
 * They add the nullable columns, copy the old flag into both new ones, and finally make both flags
 * NOT NULL and drop WebserviceAktiv.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion101 : DBVersionBase, IDBVersionInit //Einstellungen um Webservice und Deaktivierungsfeld für SAP und ERP erweitern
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
            // The flags start nullable so the ALTER works on existing rows before those rows have
            // values.
            lstCreates.Add(new DBDefinition
            {
                Name = "Add_Services",
                CommandAlter = @"
        ALTER TABLE Einstellungen
        ADD
        [SapWebserviceActive] [bit] NULL,
        [ErpWebserviceActive] [bit] NULL,
        [SapWebserviceDeactivationField] [nvarchar](200) NULL,
        [ErpWebserviceDeactivationField] [nvarchar](200) NULL;"
            });

            // For example, a row with WebserviceAktiv = 1 ends with both SapWebserviceActive and
            // ErpWebserviceActive at 1, while both deactivation fields stay NULL.
            lstCreates.Add(new DBDefinition
            {
                Name = "Update_Webservices",
                CommandUpdate = @"
        UPDATE Einstellungen
        SET
        Einstellungen.SapWebserviceActive = Einstellungen.WebserviceAktiv,
        Einstellungen.ErpWebserviceActive = Einstellungen.WebserviceAktiv
        FROM Einstellungen"
            });

            // This entry must follow the copy. The NOT NULL changes need every row filled, and
            // dropping WebserviceAktiv earlier would lose the source values. DBVersion098 made
            // WebserviceAktiv NOT NULL, so the copy leaves no NULLs.
            lstCreates.Add(new DBDefinition
            {
                Name = "AddNotNullDefinitions",
                CommandAlter = @"
        ALTER TABLE Einstellungen ALTER COLUMN SapWebserviceActive bit NOT NULL;
        ALTER TABLE Einstellungen ALTER COLUMN ErpWebserviceActive bit NOT NULL;
        ALTER TABLE Einstellungen DROP COLUMN WebserviceAktiv;
        "
            });



            PostUpgradeUpdateDBVersion();
        }
    }
}
