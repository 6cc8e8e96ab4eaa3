/*
 * Queues the rebuilding of the G_Unique constraint on Gutschrift and the TL_Unique constraint on
 * Tageslieferschein, then stamps version 59. Both definitions carry their ALTER scripts in
 * CommandCreate.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion059 : DBVersionBase, IDBVersionInit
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

            // The script drops the constraint and re-adds it under the same name over Belegnummer,
            // Typ and Kopf_Id. The DROP fails if that name is absent. The ADD fails if existing
            // rows already repeat a Belegnummer/Typ/Kopf_Id triple, with NULLs counting as equal.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Gutschrift",
                CommandCreate =
@"
ALTER TABLE [Gutschrift] DROP CONSTRAINT [G_Unique]
ALTER TABLE [dbo].[Gutschrift] ADD  CONSTRAINT [G_Unique] UNIQUE NONCLUSTERED 
(
	[Belegnummer] ASC,
	[Typ] ASC,
	[Kopf_Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
"
            });

            // This is the same rebuild for Tageslieferschein. Between the DROP and the ADD, the
            // table has no such uniqueness rule.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Tageslieferschein",
                CommandCreate =
@"
ALTER TABLE [Tageslieferschein] DROP CONSTRAINT [TL_Unique]
ALTER TABLE [dbo].[Tageslieferschein] ADD  CONSTRAINT [TL_Unique] UNIQUE NONCLUSTERED 
(
	[Belegnummer] ASC,
	[Typ] ASC,
	[Kopf_Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
"
            });

            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
