/*
 * Queues the replacement of the Alphaschein uniqueness constraint with a wider one, then stamps
 * version 43.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion043 : DBVersionBase, IDBVersionInit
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
            // The constraint is dropped and re-added under the same name, and between the two
            // statements there is no uniqueness check. With Gutschrift_Id and Tageslieferschein_Id
            // in the key, two rows with equal Typ and Belegnummer are allowed when either Id
            // differs. SQL Server treats NULLs as equal here, so rows with both Ids NULL still
            // collide.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Alphaschein",
                CommandAlter =
@"
ALTER TABLE [dbo].[Alphaschein] DROP CONSTRAINT [UC_Alphaschein_TypBelegnummer]
ALTER TABLE [dbo].[Alphaschein] ADD  CONSTRAINT [UC_Alphaschein_TypBelegnummer] UNIQUE NONCLUSTERED 
(
	[Typ] ASC,
	[Belegnummer] ASC,
	[Gutschrift_Id] ASC,
	[Tageslieferschein_Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
"
            });

            DBDefinition tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
