/*
 * Adds an IsDeleted flag to Beleg and, in PreUpdateHook, builds a Papierkorb branch in the archive
 * tree. The hook uses a TreeUpdateHelper over transaction-bound commands to insert a
 * RekoLieferantConfig, a RekoLieferantNode under the node found by RootGuid, and one child per
 * SubRekoLiefArchiveNodeTypes entry.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion167 : DBVersionBase, IDBVersionInit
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
            // The DEFAULT 0 constraint lets a NOT NULL column be added while Beleg already holds
            // rows.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "BelegIsDeleted",
                CommandAlter = @"
ALTER TABLE [Beleg] ADD [IsDeleted] Bit NOT NULL 
CONSTRAINT DF_dbo_Beleg_IsDeleted DEFAULT 0
      "
            });
            PostUpgradeUpdateDBVersion();
        }

        internal override void PreUpdateHook(Func<SqlCommand> buildSqlCommandInTransaction)
        {
            var btu = new TreeUpdateHelper(buildSqlCommandInTransaction);

            int? parentId = btu.FindArchiveNodeIdBySystemGuid(ArchiveTreeService.RootGuid);
            // Inserted first because the node created next needs its id.
            int iRlConfigId = btu.InsertRekoLieferantConfig("Papierkorb", "", "", false, RechnungsKontrolleTyp.GeHe);
            // The node is stored with PapierkorbGuid, the SystemGuid that the SQL in DBVersion171
            // and DBVersion176 uses to look it up.
            int iNew1RootNodeId = btu.InsertArchiveNode(parentId, "Papierkorb", ArchiveNodeTyp.RekoLieferantNode, ArchiveNodeAktivStatus.Aktiv, iRlConfigId, ArchiveTreeService.PapierkorbGuid.Guid);

            foreach (var subRekoLiefArchiveNodeTypes in ArchiveNodePoco.SubRekoLiefArchiveNodeTypes)
            {
                // Each entry's Key gives the child's node type and its Value gives its name.
                int iNew2SubNodeId = btu
                    .InsertArchiveNode(iNew1RootNodeId, subRekoLiefArchiveNodeTypes.Value, subRekoLiefArchiveNodeTypes.Key, ArchiveNodeAktivStatus.Aktiv);
            }
        }
    }
}
