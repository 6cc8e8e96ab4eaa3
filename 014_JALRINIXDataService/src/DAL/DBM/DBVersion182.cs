/*
 * Queues four steps that run in list order: two ALTERs add new columns to RekoLieferantConfig and
 * WareneingangPosition, and two UPDATEs then backfill them. The version stamp comes last.
 */
using System;
using System.Data.SqlClient;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion182 : DBVersionBase, IDBVersionInit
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
            // WeWertKonditioniert defaults to 1, so every existing config holds 1 until the UPDATE
            // two steps later corrects some of them.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add RekoLieferantConfig WeWertKonditioniert",
                CommandAlter = $@"
ALTER TABLE RekoLieferantConfig ADD [WeWertKonditioniert] Bit NOT NULL,
CONSTRAINT DF_RLConfig_WeWertKonditioniert DEFAULT (1) FOR [WeWertKonditioniert],
[WebserviceCustomerId] NVarChar(50)
"
            });

            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add WareneingangPosition WertAep, WertKonditioniert",
                CommandAlter = $@"
ALTER TABLE WareneingangPosition ADD [WertAep] Decimal(15, 2) NOT NULL,
[WertKonditioniert] Decimal(15, 2) NOT NULL,
CONSTRAINT DF_WePos_WertAep DEFAULT (0) FOR [WertAep],
CONSTRAINT DF_WePos_WertKonditioniert DEFAULT (0) FOR [WertKonditioniert]
"
            });

            // Resets the flag to 0 where RekoTyp is not RechnungsKontrolleTyp.Standard or
            // GHKennungen is non-empty. COALESCE makes NULL count as empty, so a Standard row with
            // NULL GHKennungen keeps 1.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Update RekoLieferantConfig WeWertKonditioniert",
                CommandAlter = $@"
UPDATE RekoLieferantConfig SET WeWertKonditioniert = 0
WHERE RekoTyp <> {(int) RechnungsKontrolleTyp.Standard}
OR COALESCE(GHKennungen, '') <> ''
"
            });

            // Has no WHERE, so every position copies Wert into both new columns, replacing the 0
            // defaults. It depends on the ALTER earlier in this list having added those columns.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Update WareneingangPosition WertAep, WertKonditioniert",
                CommandAlter = $@"
UPDATE WareneingangPosition SET WertAep = Wert, WertKonditioniert = Wert
"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
