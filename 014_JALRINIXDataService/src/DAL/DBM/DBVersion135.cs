
/*
 * Adds the same IstDifferenzBuchungsdaten bit flag to four tables, AlphascheinPosition,
 * Alphaschein, Tageslieferschein and Gutschrift, as four separate upgrade steps queued in that
 * order before PostUpgradeUpdateDBVersion.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion135 : DBVersionBase, IDBVersionInit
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
            // Each step names its own default constraint, since constraint names must be unique
            // within the schema; DEFAULT 0 together with NOT NULL sets the flag to 0 on every
            // existing row of the table.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "AlphascheinPosition",
                CommandAlter = @"
ALTER TABLE AlphascheinPosition ADD [IstDifferenzBuchungsdaten] Bit
CONSTRAINT DF_AlphPos_IstDiffBuch DEFAULT 0 NOT NULL"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alphaschein",
                CommandAlter = @"
ALTER TABLE Alphaschein ADD [IstDifferenzBuchungsdaten] Bit 
CONSTRAINT DF_Alph_IstDiffBuch DEFAULT 0 NOT NULL"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Tageslieferschein",
                CommandAlter = @"
ALTER TABLE Tageslieferschein ADD [IstDifferenzBuchungsdaten] Bit
CONSTRAINT DF_TL_IstDiffBuch DEFAULT 0 NOT NULL"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Gutschrift",
                CommandAlter = @"
ALTER TABLE Gutschrift ADD [IstDifferenzBuchungsdaten] Bit
CONSTRAINT DF_G_IstDiffBuch DEFAULT 0 NOT NULL"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
