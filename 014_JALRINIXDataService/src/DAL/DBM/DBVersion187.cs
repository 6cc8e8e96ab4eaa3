/*
 * Adds three NOT NULL columns to AlphascheinPosition with 0 defaults, then backfills existing rows
 * with two UPDATEs. The version stamp follows.
 */
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion187 : DBVersionBase, IDBVersionInit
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
                Name = "Add AlphascheinPosition ApiMengen und ExcludeFromMatching",
                CommandAlter = $@"
ALTER TABLE AlphascheinPosition ADD 
[MengeApi] Decimal(15, 2) NOT NULL,
[MengeEffektivApi] Decimal(15, 2) NOT NULL,
[ExcludeFromMatching] Bit NOT NULL,
CONSTRAINT DF_AlphaPos_MengeApi DEFAULT (0) FOR [MengeApi],
CONSTRAINT DF_AlphaPos_MengeEffektivApi DEFAULT (0) FOR [MengeEffektivApi],
CONSTRAINT DF_AlphaPos_ExcludeFromMatching DEFAULT (0) FOR [ExcludeFromMatching]
"
            });

            // Has no WHERE, so every existing position gets MengeApi and MengeEffektivApi equal to
            // its current Menge. For example, a position with Menge 3 gets 3 in both, replacing
            // the 0 default.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Fill old AlphascheinPositions Mengen",
                CommandAlter = $@"
UPDATE [AlphascheinPosition] SET 
MengeApi = Menge,
MengeEffektivApi = Menge
"
            });

            // Sets the flag to 1 for positions whose Typ is NL, SO or BP, or that have
            // IstManuelleEvidenzPosition = 1. All other positions keep the default 0.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Fill old AlphascheinPositions ExcludeFromMatching",
                CommandAlter = $@"
UPDATE [AlphascheinPosition] SET 
ExcludeFromMatching = 1
WHERE Typ in ('NL', 'SO', 'BP')
OR IstManuelleEvidenzPosition = 1
"
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
