/*
 * Queues one ALTER on Alphaschein that adds a self-reference column and a bit flag, then the
 * version stamp.
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion181 : DBVersionBase, IDBVersionInit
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
            // HerausgeloestVon_Id is nullable and its foreign key points back into Alphaschein
            // itself, so a row may reference another Alphaschein row or none. The bit column
            // defaults to 0 on existing rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Add Alphaschein HerausgeloestVon",
                CommandAlter = $@"
ALTER TABLE Alphaschein ADD [HerausgeloestVon_Id] Int,
[HerausgeloestReduziertAusgangswert] Bit NOT NULL,
CONSTRAINT FK_Alphaschein_HerausgeloestVon_Id FOREIGN KEY ([HerausgeloestVon_Id]) REFERENCES [Alphaschein]([Id]),
CONSTRAINT DF_Alphaschein_HerRedAusgangswert DEFAULT (0) FOR [HerausgeloestReduziertAusgangswert]
"
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
