/*
 * Queues two UPDATEs and then the version stamp. They rename to 'Sonstige' the ArchiveNode with
 * the SonstLiefGuid system Guid and every RekoLieferantConfig linked to it, and set that node's
 * AktivStatus to Aktiv.
 */
using System;
using System.Data.SqlClient;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion191 : DBVersionBase, IDBVersionInit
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
            // The EXISTS subquery matches on ArchiveNode.RekoLieferantConfig_Id, so only configs
            // referenced by a node with that Guid are renamed. If no such node exists, nothing
            // changes.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Update RekoLieferantConfig",
                CommandAlter = $@"
UPDATE RekoLieferantConfig
SET Name = 'Sonstige'
WHERE EXISTS 
  ( SELECT 1 
    FROM ArchiveNode
    WHERE SystemGuid = '{JALRINIX.Common.Services.Impl.ArchiveTreeService.SonstLiefGuid.Guid}'
    AND RekoLieferantConfig_Id = RekoLieferantConfig.Id
  )"
            });

            lstUpgrade.Add(new DBDefinition
            {
                Name = "Update ArchiveNode",
                CommandAlter = $@"
UPDATE ArchiveNode
SET Name = 'Sonstige',
AktivStatus = {(int)ArchiveNodeAktivStatus.Aktiv}
WHERE SystemGuid = '{JALRINIX.Common.Services.Impl.ArchiveTreeService.SonstLiefGuid.Guid}'"
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
