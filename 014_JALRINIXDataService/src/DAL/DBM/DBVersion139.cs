
/*
 * Adds storno support to Gutschrift, Tageslieferschein and Rechnung: for each table one step adds
 * a self-referencing StornoVon..._Id column and a second step adds an IsStorno flag. The six steps
 * are queued in pairs, table by table, and each pair shares the table name as its Name, so two
 * entries carry the same Name per table.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion139 : DBVersionBase, IDBVersionInit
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
            // StornoVonGutschrift_Id is nullable and its foreign key points back at Gutschrift.Id,
            // so a row may reference another row of the same table, while rows with NULL reference
            // none.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Gutschrift",
                CommandAlter = @"
          ALTER TABLE [Gutschrift] ADD 
          [StornoVonGutschrift_Id] Int,
          CONSTRAINT FK_Gutschrift_StornoGutschrift_Id FOREIGN KEY ([StornoVonGutschrift_Id]) REFERENCES [Gutschrift]([Id]);"
            });
            // DEFAULT (0) FOR IsStorno is a table-level default constraint added in the same ALTER
            // TABLE statement as the column, so inserts that omit IsStorno store 0.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Gutschrift",
                CommandAlter = @"
          ALTER TABLE [Gutschrift] ADD 
          [IsStorno] Bit NOT NULL,
          CONSTRAINT DF_Gutschrift_IsStorno DEFAULT (0) FOR IsStorno;"
            });
            // Tageslieferschein and Rechnung follow the same two-step pattern, each with
            // constraint names of their own.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Tageslieferschein",
                CommandAlter = @"
          ALTER TABLE [Tageslieferschein] ADD 
          [StornoVonTageslieferschein_Id] Int,
          CONSTRAINT FK_Tageslieferschein_StornoVonTageslieferschein_Id FOREIGN KEY ([StornoVonTageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id]);"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Tageslieferschein",
                CommandAlter = @"
          ALTER TABLE [Tageslieferschein] ADD 
          [IsStorno] Bit NOT NULL,
          CONSTRAINT DF_Tageslieferschein_IsStorno DEFAULT (0) FOR IsStorno;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Rechnung",
                CommandAlter = @"
          ALTER TABLE [Rechnung] ADD 
          [StornoVonRechnung_Id] Int,
          CONSTRAINT FK_Rechnung_StornoVonRechnung_Id FOREIGN KEY ([StornoVonRechnung_Id]) REFERENCES [Rechnung]([Id]);"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Rechnung",
                CommandAlter = @"
          ALTER TABLE [Rechnung] ADD 
          [IsStorno] Bit NOT NULL,
          CONSTRAINT DF_Rechnung_IsStorno DEFAULT (0) FOR IsStorno;"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
