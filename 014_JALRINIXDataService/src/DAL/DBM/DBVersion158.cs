/*
 * Extends Beleg with descriptive and timing columns and a reference to an archive node. It then
 * adds one index per reference column of Beleg plus a composite index on node and date. All steps
 * are queued before the version bump.
 */
using System;
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Belegverlinkung

    /// <summary>
    /// Belegverlinkung
    /// </summary>
    public class DBVersion158 : DBVersionBase, IDBVersionInit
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
            // Belegdatum and Zeitpunkt are NOT NULL with a GETDATE() default, so rows existing at
            // upgrade time get the server time of the upgrade as their value. ArchiveNode_Id is a
            // plain nullable Int, with no foreign key declared here.
            lstUpgrade.Add(new DBDefinition() { Name = "BelegErweitern", CommandAlter = @"
ALTER TABLE [dbo].[Beleg] ADD 
[Bezeichnung] NVarChar(255),
[Belegdatum] DateTime NOT NULL CONSTRAINT DF_dbo_Beleg_Belegdatum DEFAULT GETDATE(),
[Bemerkung] NVarChar(1000),
[Zeitpunkt] DateTime NOT NULL CONSTRAINT DF_dbo_Beleg_Zeitpunkt DEFAULT GETDATE(),
[ArchiveNode_Id] Int
" });

            // These indexes assume Beleg already has the named *_Id columns; the CREATE fails for
            // any column that does not exist.
            lstUpgrade.Add(new DBDefinition() { Name = "IndexAgenda", CommandAlter = @"CREATE INDEX [IX_Beleg_Agenda] ON [dbo].[Beleg] ([Agenda_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexAlphaschein", CommandAlter = @"CREATE INDEX [IX_Beleg_Alphaschein] ON [dbo].[Beleg] ([Alphaschein_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexGutschrift", CommandAlter = @"CREATE INDEX [IX_Beleg_Gutschrift] ON [dbo].[Beleg] ([Gutschrift_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexRechnung", CommandAlter = @"CREATE INDEX [IX_Beleg_Rechnung] ON [dbo].[Beleg] ([Rechnung_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexTageslieferschein", CommandAlter = @"CREATE INDEX [IX_Beleg_Tageslieferschein] ON [dbo].[Beleg] ([Tageslieferschein_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexRueckruf", CommandAlter = @"CREATE INDEX [IX_Beleg_Rueckruf] ON [dbo].[Beleg] ([Rueckruf_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexEvidenz", CommandAlter = @"CREATE INDEX [IX_Beleg_Evidenz] ON [dbo].[Beleg] ([Evidenz_Id] ASC)" });
            lstUpgrade.Add(new DBDefinition() { Name = "IndexFibuExport", CommandAlter = @"CREATE INDEX [IX_Beleg_FibuExport] ON [dbo].[Beleg] ([FibuExport_Id] ASC)" });
            // Key order matters: ArchiveNode_Id comes first, then Belegdatum. Queries that fix a
            // node and filter or sort by date can seek into this index, while a date-only filter
            // cannot use it for a seek.
            lstUpgrade.Add(new DBDefinition() { Name = "IndexArchiveNodeBelegDatum", CommandAlter = @"CREATE INDEX [IX_Beleg_ArchiveNode] ON [dbo].[Beleg] ([ArchiveNode_Id] ASC, [Belegdatum] ASC)" });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
