/*
 * Builds a hierarchical archive structure. RekoLieferantConfig holds per-supplier settings, and
 * ArchiveNode forms a tree through Parent_Id and may point to a config. Six document tables
 * (Alphaschein, Evidenz, Gutschrift, Rechnung, Tageslieferschein, RueckstandSession) each gain a
 * RekoLieferant_Id column that references ArchiveNode, plus an index on it. The definitions are
 * queued so every referenced table exists before a constraint names it: config first, then node,
 * then the per-table column and index pairs, then the version bump.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region ArchiveNode
    public class DBVersion156 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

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
            // Created first because ArchiveNode references it; its own foreign key needs
            // FibuParameter to exist. GHKennungen and ForderungMailAdresse are plain nullable text
            // columns.
            lstUpgrade.Add(new DBDefinition() { Name = "InsertRekoLieferantConfig", CommandAlter = @"
CREATE TABLE [RekoLieferantConfig] ([Id] Int IDENTITY NOT NULL,
  [Name] NVarChar(120),
  [RekoTyp] Int NOT NULL,
  [GHKennungen] NVarChar(120),  
  [ForderungMailAdresse] NVarChar(100),
  [OffeneLieferungen] Bit NOT NULL,
  [FibuParameter_Id] Int,
  CONSTRAINT PK_RekoLieferantConfig Primary Key ([Id]),
  CONSTRAINT FK_RekoLieferantConfig_FibuParameter_Id FOREIGN KEY ([FibuParameter_Id]) REFERENCES [FibuParameter]([Id])
)
" });

            // Parent_Id references the same table, so nodes form a tree, and a NULL Parent_Id
            // marks a root. No cascade is declared, so deleting a node that still has children or
            // is referenced by a document row is rejected by the foreign keys.
            lstUpgrade.Add(new DBDefinition() { Name = "InsertArchiveNodeDao", CommandAlter = @"
CREATE TABLE [ArchiveNode] ([Id] Int IDENTITY NOT NULL,
  [Parent_Id] Int,
  [Name] NVarChar(120),
  [Typ] Int NOT NULL,
  [AktivStatus] Int NOT NULL,
  [RekoLieferantConfig_Id] Int,
  [SortIndex] Int NOT NULL,
  [SystemGuid] UNIQUEIDENTIFIER,
  CONSTRAINT PK_ArchiveNode Primary Key ([Id]),
  CONSTRAINT FK_ArchiveNode_Parent_Id FOREIGN KEY ([Parent_Id]) REFERENCES [ArchiveNode]([Id]),
  CONSTRAINT FK_ArchiveNode_RekoLieferantConfig_Id FOREIGN KEY ([RekoLieferantConfig_Id]) REFERENCES [RekoLieferantConfig]([Id])
)
" });

            // The filtered index enforces uniqueness only among non-NULL SystemGuid values. Any
            // number of nodes may have no guid, but two nodes can never share one.
            lstUpgrade.Add(new DBDefinition() { Name = "SystemGuidUnique", CommandAlter = @"
CREATE UNIQUE INDEX UQ_ArchiveNode_SystemGuid
ON dbo.[ArchiveNode] (SystemGuid)
WHERE (SystemGuid IS NOT NULL)
" });

            // A plain non-unique index, so equal SortIndex values are allowed.
            lstUpgrade.Add(new DBDefinition() { Name = "SortIndex", CommandAlter = @"
CREATE INDEX IX_ArchiveNode_SortIndex
ON dbo.[ArchiveNode] (SortIndex)
" });

            // One ALTER adds both the nullable column and its constraint, and the foreign key
            // references ArchiveNode. Existing rows get NULL. The same column, constraint and
            // index pattern repeats for the other five tables below.
            lstUpgrade.Add(new DBDefinition() { Name = "AlphascheinRekoLieferant", CommandAlter = @"
ALTER TABLE ALPHASCHEIN ADD [RekoLieferant_Id] Int,
CONSTRAINT FK_Alphaschein_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id])
" });

            // Each index step follows its ALTER, because the column must exist first.
            lstUpgrade.Add(new DBDefinition() { Name = "AlphascheinIndexRekoLieferant", CommandAlter = @"
CREATE INDEX IX_Alphaschein_RekoLieferant
ON dbo.[Alphaschein] (RekoLieferant_Id)
" });

            lstUpgrade.Add(new DBDefinition() { Name = "EvidenzRekoLieferant", CommandAlter = @"
ALTER TABLE EVIDENZ ADD [RekoLieferant_Id] Int,
CONSTRAINT FK_Evidenz_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id])
" });

            lstUpgrade.Add(new DBDefinition() { Name = "EvidenzIndexRekoLieferant", CommandAlter = @"
CREATE INDEX IX_Evidenz_RekoLieferant
ON dbo.[Evidenz] (RekoLieferant_Id)
" });

            lstUpgrade.Add(new DBDefinition() { Name = "GutschriftRekoLieferant", CommandAlter = @"
ALTER TABLE GUTSCHRIFT ADD [RekoLieferant_Id] Int,
CONSTRAINT FK_Gutschrift_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id])
" });

            lstUpgrade.Add(new DBDefinition() { Name = "GutschriftIndexRekoLieferant", CommandAlter = @"
CREATE INDEX IX_Gutschrift_RekoLieferant
ON dbo.[Gutschrift] (RekoLieferant_Id)
" });

            lstUpgrade.Add(new DBDefinition() { Name = "RechnungRekoLieferant", CommandAlter = @"
ALTER TABLE RECHNUNG ADD [RekoLieferant_Id] Int,
CONSTRAINT FK_Rechnung_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id])
" });

            lstUpgrade.Add(new DBDefinition() { Name = "RechnungIndexRekoLieferant", CommandAlter = @"
CREATE INDEX IX_Rechnung_RekoLieferant
ON dbo.[Rechnung] (RekoLieferant_Id)
" });

            lstUpgrade.Add(new DBDefinition() { Name = "TageslieferscheinRekoLieferant", CommandAlter = @"
ALTER TABLE Tageslieferschein ADD [RekoLieferant_Id] Int,
CONSTRAINT FK_Tageslieferschein_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id])
" });

            lstUpgrade.Add(new DBDefinition() { Name = "TageslieferscheinIndexRekoLieferant", CommandAlter = @"
CREATE INDEX IX_Tageslieferschein_RekoLieferant
ON dbo.[Tageslieferschein] (RekoLieferant_Id)
" });

            lstUpgrade.Add(new DBDefinition() { Name = "RueckstandSessionRekoLieferant", CommandAlter = @"
ALTER TABLE RUECKSTANDSESSION ADD [RekoLieferant_Id] Int,
CONSTRAINT FK_RueckstandSession_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id])
" });

            lstUpgrade.Add(new DBDefinition() { Name = "RueckstandSessionIndexRekoLieferant", CommandAlter = @"
CREATE INDEX IX_RueckstandSession_RekoLieferant
ON dbo.[RueckstandSession] (RekoLieferant_Id)
" });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }
    #endregion
}
