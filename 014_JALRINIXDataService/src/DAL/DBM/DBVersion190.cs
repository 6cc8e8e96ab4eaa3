/*
 * Queues four UPDATEs built by UpdateGH, one per ArchiveTreeService Guid constant, then the
 * version stamp. Each UPDATE gives a mail address to the RekoLieferantConfig rows linked to that
 * Guid.
 */
using System;
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion190 : DBVersionBase, IDBVersionInit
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
            lstUpgrade.Add(UpdateGH(JALRINIX.Common.Services.Impl.ArchiveTreeService.GhJacobyGuid.Guid, "complaints@wholesaler-one.example"));
            lstUpgrade.Add(UpdateGH(JALRINIX.Common.Services.Impl.ArchiveTreeService.GhKwizdaGuid.Guid, ""));
            lstUpgrade.Add(UpdateGH(JALRINIX.Common.Services.Impl.ArchiveTreeService.GhPhoenixGuid.Guid, "service@wholesaler-three.example"));
            lstUpgrade.Add(UpdateGH(JALRINIX.Common.Services.Impl.ArchiveTreeService.GhRichterGuid.Guid, "orders@wholesaler-four.example"));

            PostUpgradeUpdateDBVersion();
        }

        /// <summary>
        /// Builds an UPDATE but does not run it. The UPDATE finds RekoLieferantConfig rows through
        /// ArchiveNode rows with the given SystemGuid and writes only where ForderungMailAdresse is
        /// NULL or empty, so addresses already set are kept. Single quotes in the address are
        /// doubled before it goes into the SQL literal.
        /// </summary>
        private DBDefinition UpdateGH(System.Guid ghGuid, string mailAdresse)
        {
            return new DBDefinition
            {
                Name = "UpdateGH mailAdresse",
                CommandAlter = $@"
UPDATE RekoLieferantConfig
SET ForderungMailAdresse = '{mailAdresse?.Replace("'", "''")}'
WHERE EXISTS 
  ( SELECT 1 
    FROM ArchiveNode
    WHERE SystemGuid = '{ghGuid}'
    AND RekoLieferantConfig_Id = RekoLieferantConfig.Id
  )
AND COALESCE(ForderungMailAdresse, '') = ''"
            };
        }
    }
}
