/*
 * Queues a schema upgrade that links Evidenz rows to a Retoure and to another Evidenz row, and
 * gives Retoure an external number and a uniqueness rule. It then queues a post-upgrade stamp of
 * the version number. Only InitUpgrade does any work: it appends to the inherited lstCreates and
 * lstPostUpgrade lists, and the other interface methods are empty.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion040 : DBVersionBase, IDBVersionInit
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
            // Both new columns are nullable, so existing rows get NULL and both foreign keys
            // validate without conflict. Each column is added before the constraint that names it.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Evidenz",
                CommandAlter =
@"
ALTER TABLE Evidenz ADD [ZuRetoure_Id] Int
ALTER TABLE Evidenz ADD [ErledigtDurchEvidenz_Id] Int
ALTER TABLE Evidenz ADD CONSTRAINT FK_Evidenz_Retoure FOREIGN KEY ([ZuRetoure_Id]) REFERENCES [Retoure]([Id])
ALTER TABLE Evidenz ADD CONSTRAINT FK_Evidenz_Evidenz FOREIGN KEY ([ErledigtDurchEvidenz_Id]) REFERENCES [Evidenz]([Id])
"
            });

            // Adding the unique constraint fails if existing Retoure rows already share a
            // Vorgangsnummer/Positionsnummer pair.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Retoure",
                CommandAlter =
@"
ALTER TABLE Retoure ADD [ExterneNummer] NVarChar(60)
ALTER TABLE Retoure ADD CONSTRAINT UC_Retoure_VorgNrPosNr UNIQUE NONCLUSTERED ([Vorgangsnummer] ASC, [Positionsnummer] ASC)
"
            });

            DBDefinition tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            // The number comes from the runtime class name: "DBVersion040" becomes "040", and
            // TrimStart then removes the leading zeros to give 40.
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
