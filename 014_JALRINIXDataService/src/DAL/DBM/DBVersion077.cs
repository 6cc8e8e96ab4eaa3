/*
 * Drops the Rueckstand_UQ constraint from RueckstandSAP. It also rebuilds the key of
 * RueckstandSAPInfo around a new IDENTITY column, with the (Kopf_Id, PosNr) pair kept unique by a
 * separate constraint.
 */
using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion077 : DBVersionBase, IDBVersionInit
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

            // DROP CONSTRAINT fails if RueckstandSAP has no constraint named Rueckstand_UQ.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandAlter =  @"
        ALTER TABLE [RueckstandSAP] DROP CONSTRAINT [Rueckstand_UQ]
        "
            });
            // The old primary key must be dropped first, since a table holds only one. Adding the
            // IDENTITY column numbers the existing rows. The UNIQUE constraint fails if any
            // (Kopf_Id, PosNr) pair already occurs twice.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckstandSAPInfo",
                CommandAlter =  SQLUtils.GetDropPK("RueckstandSAPInfo") + @"
        ALTER TABLE [RueckstandSAPInfo] ADD [Id] Int IDENTITY NOT NULL
        ALTER TABLE [RueckstandSAPInfo] ADD CONSTRAINT [PK_RueckSAPInfo] PRIMARY KEY CLUSTERED ([Id])
        ALTER TABLE [RueckstandSAPInfo] ADD CONSTRAINT [UQ_RueckSAPInfo_KopfPos] UNIQUE ([Kopf_Id], [PosNr])
        "});
            PostUpgradeUpdateDBVersion();
        }
    }
}
