/*
 * Builds a new archive tree while the database is upgraded to version 162, then files existing
 * documents into it. PreUpdateHook looks up the root node by its system GUID and does all of its
 * work only when that node is missing, so a database that already has the tree is left as it is.
 * It creates the folder, supplier and special nodes through TreeUpdateHelper. For each supplier,
 * CreateAndInsertRekoLiefNode adds a RekoLieferantConfig row, the supplier node and its sub-nodes.
 * It then points six document tables at the four Vertriebsweg supplier nodes, and last of all
 * UpdateBelege assigns Beleg rows to the new sub-nodes. All SQL runs on commands from the one
 * delegate that is passed in.
 */
using QUAVABEX.Logging;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// The four schema Init methods are empty, and InitUpgrade adds no lstUpgrade entries, so all
    /// of this version's changes happen in PreUpdateHook.
    /// </summary>
    public class DBVersion162 : DBVersionBase, IDBVersionInit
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

        /// <summary>
        /// Only records the version. There is nothing to create, because the tree rows are written
        /// in PreUpdateHook.
        /// </summary>
        public void InitUpgrade()
        {
            PostUpgradeUpdateDBVersion();
        }

        /// <summary>
        /// Runs the base hook first, then builds the whole tree in a fixed order. Parent nodes must
        /// exist before their children can be given a Parent_Id. The supplier nodes must exist
        /// before TransferVertriebswegToRekoLiefNode can write their ids. UpdateBelege must come
        /// last, because it finds its target folders through the sub-nodes.
        /// </summary>
        internal override void PreUpdateHook(Func<SqlCommand> buildSqlCommandInTransaction)
        {
            base.PreUpdateHook(buildSqlCommandInTransaction);

            // The helper is built on the same command delegate as the Execute calls below, so its
            // inserts and these UPDATEs go through the same command source.
            var treeUpdater = new TreeUpdateHelper(buildSqlCommandInTransaction);

            // This lookup is the only guard against running twice. If a root with RootGuid exists,
            // nothing below runs, including the document moves.
            var rootNodedId = treeUpdater.FindArchiveNodeIdBySystemGuid(ArchiveTreeService.RootGuid);
            if (rootNodedId == null)
            {
                // create new tree
                // root
                rootNodedId = treeUpdater.InsertArchiveNode(null, "Archivwurzel", ArchiveNodeTyp.Ordner, ArchiveNodeAktivStatus.Aktiv, null, ArchiveTreeService.RootGuid);

                // Großhandel
                var ghId = treeUpdater.InsertArchiveNode(rootNodedId, "Großhandel", ArchiveNodeTyp.Ordner, ArchiveNodeAktivStatus.Aktiv, null, ArchiveTreeService.GhGuid);

                // Maps each Obleza Vertriebsweg id (0, 10, 20, 30) to its new supplier node id;
                // only these four are filled, so only their records are moved to a supplier below.
                var ghVertriebswegIdRkLiefIdDict = new Dictionary<int, int>();
                // Despite its name, this holds the archive node id that
                // CreateAndInsertRekoLiefNode returns, not the RekoLieferantConfig id.
                int rekoLiefId;
                
                {
                    // obleza
                    rekoLiefId = CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Obleza", ArchiveTreeService.GhOblezaGuid00, "HER80;HER");
                    // Dictionary.Add throws on a repeated key. The four keys 0, 10, 20 and 30 are
                    // distinct, so each Vertriebsweg gets exactly one node.
                    ghVertriebswegIdRkLiefIdDict.Add(0, rekoLiefId);
                }
                {
                    // obleza services
                    rekoLiefId = CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Obleza Services", ArchiveTreeService.GhOblezaGuid10, "");
                    ghVertriebswegIdRkLiefIdDict.Add(10, rekoLiefId);
                }
                {
                    // obleza 20
                    rekoLiefId = CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Obleza 20", ArchiveTreeService.GhOblezaGuid20, "");
                    ghVertriebswegIdRkLiefIdDict.Add(20, rekoLiefId);
                }
                {
                    // obleza 30
                    rekoLiefId = CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Obleza 30", ArchiveTreeService.GhOblezaGuid30, "");
                    ghVertriebswegIdRkLiefIdDict.Add(30, rekoLiefId);
                }
                {
                    // jacoby
                    CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Jacoby", ArchiveTreeService.GhJacobyGuid, "JGM;GMP;HOP;JAC;KOE;BIC");
                }
                {
                    // kwizda
                    CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Kwizda", ArchiveTreeService.GhKwizdaGuid, "KWI;MAY");

                }
                {
                    // phoenix
                    CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Phoenix", ArchiveTreeService.GhPhoenixGuid, "PHO;HES");
                }
                {
                    // richter
                    CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        ghId, "Richter", ArchiveTreeService.GhRichterGuid, "RIC");
                }

                // Direktlieferanten

                var dlId = treeUpdater.InsertArchiveNode(rootNodedId, "Direktlieferanten", ArchiveNodeTyp.Ordner, ArchiveNodeAktivStatus.Aktiv, null, ArchiveTreeService.DirektLiefGuid);

                {
                    // sonstige
                    CreateAndInsertRekoLiefNode(buildSqlCommandInTransaction, treeUpdater,
                        dlId, "Sonstige", ArchiveTreeService.SonstLiefGuid, "");
                }

                // Agenda
                treeUpdater.InsertArchiveNode(rootNodedId, "Agenda", ArchiveNodeTyp.Agenda, ArchiveNodeAktivStatus.Aktiv, null, ArchiveTreeService.AgendaGuid);

                // Fibu Export
                treeUpdater.InsertArchiveNode(rootNodedId, "Fibu Export", ArchiveNodeTyp.FibuExport, ArchiveNodeAktivStatus.Aktiv, null, ArchiveTreeService.FibuExportGuid);

                // Rückrufe
                treeUpdater.InsertArchiveNode(rootNodedId, "Rückrufe", ArchiveNodeTyp.Rückrufliste, ArchiveNodeAktivStatus.Aktiv, null, ArchiveTreeService.RueckrufGuid);

                // Migrationsfehler
                treeUpdater.InsertArchiveNode(rootNodedId, "Migrationsfehler", ArchiveNodeTyp.Ordner, ArchiveNodeAktivStatus.Hidden, null, ArchiveTreeService.MigrationsfehlerGuid);

                // Four Vertriebsweg entries times six tables gives 24 UPDATE statements. Rows
                // whose Vertriebsweg_Id is not 0, 10, 20 or 30 keep their RekoLieferant_Id.
                foreach (var kvp in ghVertriebswegIdRkLiefIdDict)
                {
                    var vertriebswegId = kvp.Key;
                    var rekoLiefNodeId = kvp.Value;

                    // Each call rewrites RekoLieferant_Id for every row of that table with the
                    // given Vertriebsweg_Id, e.g. all Rechnung rows with Vertriebsweg_Id 20 get
                    // the node id of "Obleza 20".
                    TransferVertriebswegToRekoLiefNode(buildSqlCommandInTransaction, "Alphaschein", vertriebswegId, rekoLiefNodeId);
                    TransferVertriebswegToRekoLiefNode(buildSqlCommandInTransaction, "Evidenz", vertriebswegId, rekoLiefNodeId);
                    TransferVertriebswegToRekoLiefNode(buildSqlCommandInTransaction, "Gutschrift", vertriebswegId, rekoLiefNodeId);
                    TransferVertriebswegToRekoLiefNode(buildSqlCommandInTransaction, "Rechnung", vertriebswegId, rekoLiefNodeId);
                    TransferVertriebswegToRekoLiefNode(buildSqlCommandInTransaction, "Tageslieferschein", vertriebswegId, rekoLiefNodeId);
                    TransferVertriebswegToRekoLiefNode(buildSqlCommandInTransaction, "RueckstandSession", vertriebswegId, rekoLiefNodeId);
                }

                // Runs after all nodes exist, because the document queries join on the sub-nodes
                // below the Obleza supplier nodes.
                UpdateBelege(buildSqlCommandInTransaction);
            }
        }

        /// <summary>
        /// Builds one UPDATE with both ids written into the SQL text. It overwrites
        /// RekoLieferant_Id even where a value is already set, and it touches only rows of the
        /// given Vertriebsweg. For example, table "Evidenz", 10 and 57 give "UPDATE Evidenz SET
        /// RekoLieferant_Id = 57 WHERE Vertriebsweg_Id = 10".
        /// </summary>
        private void TransferVertriebswegToRekoLiefNode(Func<SqlCommand> buildSqlCommandInTransaction, string table, int vertriebswegId, int rekoLiefNodeId)
        {
            Execute(buildSqlCommandInTransaction, $@"
UPDATE {table} SET RekoLieferant_Id = {rekoLiefNodeId} WHERE Vertriebsweg_Id = {vertriebswegId}
");
        }

        /// <summary>
        /// Chooses one branch by comparing systemGuid with the four Vertriebsweg GUIDs. Those four
        /// branches insert the config row under a fixed name and copy settings from Einstellungen
        /// and FibuParameter. Every other GUID uses the name argument. The archive node always
        /// takes name and the new config id. Then status and name are adjusted for Vertriebsweg 10,
        /// 20 and 30, and one sub-node is added per entry of SubRekoLiefArchiveNodeTypes. The
        /// return value is the supplier node's id, which callers store and later write into
        /// RekoLieferant_Id.
        /// </summary>
        private int CreateAndInsertRekoLiefNode(Func<SqlCommand> buildSqlCommandInTransaction, TreeUpdateHelper treeUpdater, int parentId, string name, ArchiveTreeService.RekoGuid systemGuid, string ghKennungen = null)
        {
            // Every branch of the chain below assigns this id, so it is always set before the
            // archive node is inserted.
            int rekoLiefId;

            // insert reko liefs
            if (systemGuid == ArchiveTreeService.GhOblezaGuid00)
            {
                // Only this Vertriebsweg 0 config is inserted with true as the fourth argument;
                // the other Vertriebsweg configs pass false.
                rekoLiefId = treeUpdater.InsertRekoLieferantConfig("Obleza", "", ghKennungen, true, RechnungsKontrolleTyp.HandelsRechnungObleza);
                // Replaces the passed GHKennungen only when Einstellungen.Vertriebsweg00ApoLiefIds
                // has text after trimming. A NULL or a value of only spaces COALESCEs and trims to
                // '', fails the filter, and the value passed to the insert stays.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE rlc
SET GHKennungen = e.Vertriebsweg00ApoLiefIds
FROM RekoLieferantConfig rlc, Einstellungen e
WHERE rlc.Id = {rekoLiefId} AND LTRIM(RTRIM(COALESCE(Vertriebsweg00ApoLiefIds, ''))) <> '';
");
                // If Einstellungen has no row with a non-null ForderungMailAdresse, the scalar
                // subquery yields NULL, and NULL is written.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET ForderungMailAdresse = (Select ForderungMailAdresse from Einstellungen where ForderungMailAdresse IS NOT NULL)
WHERE Id = {rekoLiefId}
");
                // Links the FibuParameter row of Vertriebsweg 0. If there is no such row,
                // FibuParameter_Id becomes NULL.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET FibuParameter_Id = (Select Id from FibuParameter where Vertriebsweg_Id = 0)
WHERE Id = {rekoLiefId}
");
            }
            else if (systemGuid == ArchiveTreeService.GhOblezaGuid10)
            {
                // Same three copies as for Vertriebsweg 0, but from Vertriebsweg10ApoLiefIds and
                // the FibuParameter row of Vertriebsweg 10.
                rekoLiefId = treeUpdater.InsertRekoLieferantConfig("Obleza Services", "", ghKennungen, false, RechnungsKontrolleTyp.HandelsRechnungObleza);
                Execute(buildSqlCommandInTransaction, $@"
UPDATE rlc
SET GHKennungen = e.Vertriebsweg10ApoLiefIds
FROM RekoLieferantConfig rlc, Einstellungen e
WHERE rlc.Id = {rekoLiefId} AND LTRIM(RTRIM(COALESCE(Vertriebsweg10ApoLiefIds, ''))) <> '';
");
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET ForderungMailAdresse = (Select ForderungMailAdresse from Einstellungen where ForderungMailAdresse IS NOT NULL)
WHERE Id = {rekoLiefId}
");
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET FibuParameter_Id = (Select Id from FibuParameter where Vertriebsweg_Id = 10)
WHERE Id = {rekoLiefId}
");
            }
            else if (systemGuid == ArchiveTreeService.GhOblezaGuid20)
            {
                // Same three copies for Vertriebsweg 20, plus a name override from Einstellungen.
                rekoLiefId = treeUpdater.InsertRekoLieferantConfig("Obleza 20", "", ghKennungen, false, RechnungsKontrolleTyp.HandelsRechnungObleza);
                Execute(buildSqlCommandInTransaction, $@"
UPDATE rlc
SET GHKennungen = e.Vertriebsweg20ApoLiefIds
FROM RekoLieferantConfig rlc, Einstellungen e
WHERE rlc.Id = {rekoLiefId} AND LTRIM(RTRIM(COALESCE(Vertriebsweg20ApoLiefIds, ''))) <> '';
");
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET ForderungMailAdresse = (Select ForderungMailAdresse from Einstellungen where ForderungMailAdresse IS NOT NULL)
WHERE Id = {rekoLiefId}
");
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET FibuParameter_Id = (Select Id from FibuParameter where Vertriebsweg_Id = 20)
WHERE Id = {rekoLiefId}
");
                // Keeps the default name "Obleza 20" when Einstellungen has no
                // Vertriebsweg20Name.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET Name = COALESCE((Select Vertriebsweg20Name from Einstellungen where Vertriebsweg20Name IS NOT NULL), Name)
WHERE Id = {rekoLiefId}
");
            }
            else if (systemGuid == ArchiveTreeService.GhOblezaGuid30)
            {
                // Mirrors the Vertriebsweg 20 branch, with the Vertriebsweg 30 columns and
                // FibuParameter row.
                rekoLiefId = treeUpdater.InsertRekoLieferantConfig("Obleza 30", "", ghKennungen, false, RechnungsKontrolleTyp.HandelsRechnungObleza);
                Execute(buildSqlCommandInTransaction, $@"
UPDATE rlc
SET GHKennungen = e.Vertriebsweg30ApoLiefIds
FROM RekoLieferantConfig rlc, Einstellungen e
WHERE rlc.Id = {rekoLiefId} AND LTRIM(RTRIM(COALESCE(Vertriebsweg30ApoLiefIds, ''))) <> '';
");
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET ForderungMailAdresse = (Select ForderungMailAdresse from Einstellungen where ForderungMailAdresse IS NOT NULL)
WHERE Id = {rekoLiefId}
");
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET FibuParameter_Id = (Select Id from FibuParameter where Vertriebsweg_Id = 30)
WHERE Id = {rekoLiefId}
");
                // Vertriebsweg30Name replaces the default config name only when such a non-null
                // value exists; otherwise COALESCE keeps the current Name.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE RekoLieferantConfig
SET Name = COALESCE((Select Vertriebsweg30Name from Einstellungen where Vertriebsweg30Name IS NOT NULL), Name)
WHERE Id = {rekoLiefId}
");
            }
            else
            {
                // Every supplier except the four Obleza ones gets the Hersteller invoice check
                // type and no copied settings.
                rekoLiefId = treeUpdater.InsertRekoLieferantConfig(name, "", ghKennungen, false, RechnungsKontrolleTyp.HandelsRechnungHersteller);
            }
            // insert archive node
            var rekoLiefNodeId =
                treeUpdater.InsertArchiveNode(parentId, name, ArchiveNodeTyp.Lieferanten, ArchiveNodeAktivStatus.Aktiv,
                    rekoLiefId, systemGuid.Guid);

            // update aktiv status
            if (systemGuid == ArchiveTreeService.GhOblezaGuid10)
            {
                // The "Obleza Services" node is hidden unless at least one Alphaschein already
                // uses Vertriebsweg 10.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE ArchiveNode
SET AktivStatus = {(int) ArchiveNodeAktivStatus.Hidden}
WHERE Id = {rekoLiefNodeId}
AND NOT EXISTS
(
SELECT 1 
FROM Alphaschein
WHERE Vertriebsweg_Id = 10
)
");
            }
            else if (systemGuid == ArchiveTreeService.GhOblezaGuid20)
            {
                {
                    // The Vertriebsweg 20 node is hidden when no Alphaschein has Vertriebsweg_Id
                    // 20. This must run after InsertArchiveNode, because it needs rekoLiefNodeId.
                    Execute(buildSqlCommandInTransaction, $@"
UPDATE ArchiveNode
SET AktivStatus = {(int)ArchiveNodeAktivStatus.Hidden}
WHERE Id = {rekoLiefNodeId}
AND NOT EXISTS
(
SELECT 1 
FROM Alphaschein
WHERE Vertriebsweg_Id = 20
)
");

                }
                // Gives the archive node the same Einstellungen name as its config row, so the
                // tree and the config row show the same label; without a value both keep their
                // default.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE ArchiveNode
SET Name = COALESCE((Select Vertriebsweg20Name from Einstellungen where Vertriebsweg20Name IS NOT NULL), Name)
WHERE Id = {rekoLiefNodeId}
");

            }
            else if (systemGuid == ArchiveTreeService.GhOblezaGuid30)
            {
                {
                    // Hides the Vertriebsweg 30 node on the same rule: no Alphaschein with
                    // Vertriebsweg_Id 30.
                    Execute(buildSqlCommandInTransaction, $@"
UPDATE ArchiveNode
SET AktivStatus = {(int)ArchiveNodeAktivStatus.Hidden}
WHERE Id = {rekoLiefNodeId}
AND NOT EXISTS
(
SELECT 1 
FROM Alphaschein
WHERE Vertriebsweg_Id = 30
)
");

                }
                // Renames the Vertriebsweg 30 node from Vertriebsweg30Name, falling back to its
                // current name.
                Execute(buildSqlCommandInTransaction, $@"
UPDATE ArchiveNode
SET Name = COALESCE((Select Vertriebsweg30Name from Einstellungen where Vertriebsweg30Name IS NOT NULL), Name)
WHERE Id = {rekoLiefNodeId}
");
            }

            // insert subnodes
            foreach (var supportedSubArchiveNodeTypeKVP in ArchiveNodePoco.SubRekoLiefArchiveNodeTypes)
            {
                // Each entry pairs a sub-node type with its default display name, and one child
                // node is created per entry.
                var subArchiveNodeTyp = supportedSubArchiveNodeTypeKVP.Key;
                var subArchiveNodeName = supportedSubArchiveNodeTypeKVP.Value;

                // Reset to Aktiv on every pass, so a sub-node hidden on one pass does not make the
                // next one hidden.
                var aaktivStatus = ArchiveNodeAktivStatus.Aktiv;
                // Obleza nodes rename the Alphascheine and Tageslieferscheine sub-nodes; for
                // Vertriebsweg 10 these two are also hidden.
                if (systemGuid == ArchiveTreeService.GhOblezaGuid00 || systemGuid == ArchiveTreeService.GhOblezaGuid10 || systemGuid == ArchiveTreeService.GhOblezaGuid20 || systemGuid == ArchiveTreeService.GhOblezaGuid30)
                {
                    // rename subnodes for obleza
                    if (subArchiveNodeTyp == ArchiveNodeTyp.Alphascheine)
                    {
                        subArchiveNodeName = "Alphascheine";
                        // For example, the Vertriebsweg 10 supplier gets a hidden Alphascheine
                        // sub-node, while the Vertriebsweg 0, 20 and 30 suppliers get a visible
                        // one.
                        if (systemGuid == ArchiveTreeService.GhOblezaGuid10)
                        {
                            aaktivStatus = ArchiveNodeAktivStatus.Hidden;
                        }
                    }
                    else if (subArchiveNodeTyp == ArchiveNodeTyp.Tageslieferscheine)
                    {
                        subArchiveNodeName = "Tageslieferscheine";
                        if (systemGuid == ArchiveTreeService.GhOblezaGuid10)
                        {
                            aaktivStatus = ArchiveNodeAktivStatus.Hidden;
                        }
                    }
                }
                else if (systemGuid == ArchiveTreeService.GhJacobyGuid || systemGuid == ArchiveTreeService.GhPhoenixGuid)
                {
                    // hide tageslieferscheine
                    if (subArchiveNodeTyp == ArchiveNodeTyp.Tageslieferscheine)
                    {
                        // For these two supplier GUIDs only the Tageslieferscheine sub-node is
                        // hidden; their other sub-nodes stay Aktiv.
                        aaktivStatus = ArchiveNodeAktivStatus.Hidden;
                    }
                }
                // Sub-nodes get no config id and no system GUID, so they can be found only through
                // their parent. That is why UpdateBelege joins each node to its parent's
                // SystemGuid.
                treeUpdater.InsertArchiveNode(rekoLiefNodeId, subArchiveNodeName, subArchiveNodeTyp, aaktivStatus, null, null);
            }

            // This is the node id, not the config id, so RekoLieferant_Id in the document tables
            // ends up holding ArchiveNode ids.
            return rekoLiefNodeId;
        }

        /// <summary>
        /// Fills and assigns Beleg rows in a fixed order. itemsSelect lists each sub-node of the
        /// four Vertriebsweg suppliers with its Typ and its number, 0, 10, 20 or 30. A document
        /// finds its folder by matching both values. For example, a Rechnung with Vertriebsweg_Id
        /// 20 joins the Rechnungen sub-node of the Vertriebsweg 20 supplier. A Rechnung with
        /// Vertriebsweg_Id 40 finds no row, so no Beleg is created for it. The first MERGE only
        /// sets Zeitpunkt to the earliest Dokument time per Beleg. The unassigned-Beleg sweep must
        /// stay last, or it would take rows the MERGEs still have to file.
        /// </summary>
        private void UpdateBelege(Func<SqlCommand> buildSqlCommandInTransaction)
        {

            // Lists every sub-node of the four Obleza supplier nodes with its Typ and
            // Vertriebsweg number; the document queries join on both to find the target folder.
            var itemsSelect = $@"(
SELECT a.Id, a.Typ, 0 as Vertriebsweg
FROM ArchiveNode a JOIN ArchiveNode b ON a.Parent_Id = b.Id
WHERE b.SystemGuid = '{ArchiveTreeService.GhOblezaGuid00}'
UNION
SELECT a.Id, a.Typ, 10 as Vertriebsweg
FROM ArchiveNode a JOIN ArchiveNode b ON a.Parent_Id = b.Id
WHERE b.SystemGuid = '{ArchiveTreeService.GhOblezaGuid10}'
UNION
SELECT a.Id, a.Typ, 20 as Vertriebsweg
FROM ArchiveNode a JOIN ArchiveNode b ON a.Parent_Id = b.Id
WHERE b.SystemGuid = '{ArchiveTreeService.GhOblezaGuid20}'
UNION
SELECT a.Id, a.Typ, 30 as Vertriebsweg
FROM ArchiveNode a JOIN ArchiveNode b ON a.Parent_Id = b.Id
WHERE b.SystemGuid = '{ArchiveTreeService.GhOblezaGuid30}'
 )";

            // Dokumente
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT min(Zeitpunkt) Zeitpunkt, Beleg_Id 
 FROM Dokument
 GROUP BY Beleg_Id
) as i ON b.Id = i.Beleg_Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Zeitpunkt = i.Zeitpunkt;
");

            // alphascheine
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, Belegnummer, Belegdatum, t.Id as ArchiveNode_Id 
 FROM Alphaschein a JOIN {itemsSelect} t ON t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Alphascheine}
 WHERE a.Typ = {(int)AlphascheinTyp.Alphaschein}
) as i ON b.Alphaschein_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Belegnummer, b.Belegdatum = i.Belegdatum, b.ArchiveNode_Id = i.ArchiveNode_Id
WHEN NOT MATCHED THEN INSERT (Alphaschein_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id)
VALUES (i.Id, i.Belegnummer, i.Belegdatum, '', i.Belegdatum, i.ArchiveNode_Id);
");

            //gutschriften
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, Belegnummer, Belegdatum, t.Id as ArchiveNode_Id  
 FROM Gutschrift a JOIN {itemsSelect} t ON t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Gutschriften}
 WHERE a.Typ = {(int) GutschriftTyp.Belastung}
) as i ON b.Gutschrift_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Belegnummer, b.Belegdatum = i.Belegdatum, b.ArchiveNode_Id = i.ArchiveNode_Id
WHEN NOT MATCHED THEN INSERT (Gutschrift_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id)
VALUES (i.Id, i.Belegnummer, i.Belegdatum, '', i.Belegdatum, i.ArchiveNode_Id);
");

            // Like the MERGEs around it, this one matches only a Beleg that has no ArchiveNode_Id
            // yet. A match gets Bezeichnung, Belegdatum and the node; a source row without such a
            // Beleg gets a new Beleg with Bemerkung '' and Zeitpunkt set to Belegdatum. This pass
            // reads Gutschrift rows of GutschriftTyp.Gutschrift against the Abbuchungen sub-node.
            // The later Rueckruf, Agenda, Evidenz and FibuExport MERGEs have no insert branch, so
            // they only assign existing Beleg rows. Any Beleg still unassigned then goes to the
            // Migrationsfehler node, which is unhidden only if it received at least one.
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, Belegnummer, Belegdatum, t.Id as ArchiveNode_Id  
 FROM Gutschrift a JOIN {itemsSelect} t ON t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Abbuchungen}
 WHERE a.Typ = {(int) GutschriftTyp.Gutschrift}
) as i ON b.Gutschrift_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Belegnummer, b.Belegdatum = i.Belegdatum, b.ArchiveNode_Id = i.ArchiveNode_Id
WHEN NOT MATCHED THEN INSERT (Gutschrift_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id)
VALUES (i.Id, i.Belegnummer, i.Belegdatum, '', i.Belegdatum, i.ArchiveNode_Id);
");

            // rechnung
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, Belegnummer, Belegdatum, t.Id as ArchiveNode_Id 
 FROM Rechnung a JOIN {itemsSelect} t on t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Rechnungen}
 WHERE a.Typ = {(int) RechnungTyp.Rechnung}
) as i ON b.Rechnung_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Belegnummer, b.Belegdatum = i.Belegdatum, b.ArchiveNode_Id = i.ArchiveNode_Id
WHEN NOT MATCHED THEN INSERT (Rechnung_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id)
VALUES (i.Id, i.Belegnummer, i.Belegdatum, '', i.Belegdatum, i.ArchiveNode_Id);
");

            // tageslieferschein
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, Belegnummer, Belegdatum, t.Id as ArchiveNode_Id 
 FROM Tageslieferschein a JOIN {itemsSelect} t ON t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Tageslieferscheine}
 WHERE a.Typ IN ({(int) TageslieferscheinTyp.Tageslieferschein})
) as i ON b.Tageslieferschein_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Belegnummer, b.Belegdatum = i.Belegdatum, b.ArchiveNode_Id = i.ArchiveNode_Id
WHEN NOT MATCHED THEN INSERT (Tageslieferschein_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id)
VALUES (i.Id, i.Belegnummer, i.Belegdatum, '', i.Belegdatum, i.ArchiveNode_Id);
");


            // rechnung
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, Belegnummer, Belegdatum, t.Id as ArchiveNode_Id 
 FROM Tageslieferschein a JOIN {itemsSelect} t ON t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Rechnungen}
 WHERE a.Typ IN ({(int) TageslieferscheinTyp.Rechnung})
) as i ON b.Tageslieferschein_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Belegnummer, b.Belegdatum = i.Belegdatum, b.ArchiveNode_Id = i.ArchiveNode_Id
WHEN NOT MATCHED THEN INSERT (Tageslieferschein_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id)
VALUES (i.Id, i.Belegnummer, i.Belegdatum, '', i.Belegdatum, i.ArchiveNode_Id);
");

            // rueckruf
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, CONCAT('Rückruf ', Artikel, ' (', PZN ,')') as Bezeichnung, COALESCE(DatumVon, GETDATE()) as Datum, t.Id as ArchiveNode_Id
 FROM Rueckruf a JOIN ArchiveNode t ON t.Typ = {(int)ArchiveNodeTyp.Rückrufliste}
) as i ON b.Rueckruf_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Bezeichnung, b.Belegdatum = i.Datum, b.ArchiveNode_Id = i.ArchiveNode_Id;
");

            // agenda
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, SUBSTRING(Aufgabe, 1, 255) Bezeichnung, Datum, t.Id as ArchiveNode_Id
 FROM Agenda a JOIN ArchiveNode t on t.Typ = {(int)ArchiveNodeTyp.Agenda}
) as i ON b.Agenda_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Bezeichnung, b.Belegdatum = i.Datum, b.ArchiveNode_Id = i.ArchiveNode_Id;
");

            // evidenz
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, CONCAT('Evidenz ', a.Id) Bezeichnung, Datum, t.Id as ArchiveNode_Id
 FROM Evidenz a JOIN {itemsSelect} t ON t.Vertriebsweg = a.Vertriebsweg_Id and t.Typ = {(int)ArchiveNodeTyp.Evidenzen}
) as i ON b.Evidenz_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Bezeichnung, b.Belegdatum = i.Datum, b.ArchiveNode_Id = i.ArchiveNode_Id;
");
            // fibu
            Execute(buildSqlCommandInTransaction, $@"
MERGE dbo.Beleg as b
USING (
 SELECT a.Id, CONCAT('FibuExport ', Nummer) Bezeichnung, COALESCE(ExportiertAm, GETDATE()) AS Datum, t.Id as ArchiveNode_Id
 FROM FibuExport a JOIN ArchiveNode t on t.Typ = {(int)ArchiveNodeTyp.FibuExport}
) as i ON b.FibuExport_Id = i.Id AND b.ArchiveNode_Id IS NULL
WHEN MATCHED THEN UPDATE SET b.Bezeichnung = i.Bezeichnung, b.Belegdatum = i.Datum, b.ArchiveNode_Id = i.ArchiveNode_Id;
");
            // error nodes
            Execute(buildSqlCommandInTransaction, $@"
UPDATE dbo.Beleg
SET Bezeichnung = CONCAT('Fehler Id ', Id),
ArchiveNode_Id = (SELECT Id FROM ArchiveNode where SystemGuid = '{ArchiveTreeService.MigrationsfehlerGuid}')
WHERE ArchiveNode_Id IS NULL
");

            //Unhiding of the node if there are any entries
            Execute(buildSqlCommandInTransaction, $@"
UPDATE ArchiveNode
SET AktivStatus = {(int)ArchiveNodeAktivStatus.Aktiv}
WHERE SystemGuid = '{ArchiveTreeService.MigrationsfehlerGuid}'
AND EXISTS 
(
SELECT 1 FROM Beleg
WHERE ArchiveNode_Id = ArchiveNode.Id
)
");

        }
    }
}
