/*
 * Moves alternatives into two new tables and removes the Substituenden tables. AktionenAlternative
 * holds PZN entries grouped by Typ and Gruppe, and AktionenAlternativeInSession holds per-session
 * entries with stock and planning flags, indexed by session. The two DROP steps come after the
 * creates and before the version bump.
 */
using System;
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Alternativen zu Kaufvorteilen, Ersatzmedikamenten und Substituenden auslagern

    /// <summary>
    /// Alternativen zu Kaufvorteilen, Ersatzmedikamenten und Substituenden auslagern
    /// </summary>
    public class DBVersion151 : DBVersionBase, IDBVersionInit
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
            // No foreign key is declared here, so rows are independent of any session; Typ, Gruppe
            // and PZN are all required.
            lstUpgrade.Add(new DBDefinition() { Name = "AktionenAlternative", CommandAlter = @"
CREATE TABLE [AktionenAlternative] ([Id] Int IDENTITY NOT NULL,
  [Typ] Int NOT NULL,
  [Gruppe] Int NOT NULL,
  [PZN] Int NOT NULL,
  [Bezeichnung] NVarChar(100),
  CONSTRAINT PK_AktionenAlternative Primary Key ([Id])
)" });

            // Unlike in AktionenAlternative, Gruppe is nullable here, and FromMonth and ToMonth
            // are nullable DateTime columns. The foreign key needs AktionenSession to exist
            // already.
            lstUpgrade.Add(new DBDefinition() { Name = "AktionenAlternativeInSession", CommandAlter = @"
CREATE TABLE [AktionenAlternativeInSession] ([Id] Int IDENTITY NOT NULL,
  [ZuAktionenSession_Id] Int,
  [Gruppe] Int,
  [PZN] Int NOT NULL,
  [Bezeichnung] NVarChar(100),
  [Lagerstand] Int NOT NULL,
  [InPlanungVerwenden] Bit NOT NULL,
  [FromMonth] DateTime,
  [ToMonth] DateTime,
  [LagerKennzeichen] Bit NOT NULL,
  CONSTRAINT PK_AktionenAlternativeInSession Primary Key ([Id]),
  CONSTRAINT FK_AktionenAlternativeInSession_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id])
)" });

            lstUpgrade.Add(new DBDefinition() { Name = "IndexAktionenAlternativeInSession", CommandAlter = @"
CREATE INDEX I_AktionenAlternativeInSession_ZuAktionenSession_Id ON dbo.AktionenAlternativeInSession (  ZuAktionenSession_Id  )
      " });

            // SubstituendenSession is dropped before Substituenden. A plain DROP TABLE without IF
            // EXISTS fails if the table is already gone.
            lstUpgrade.Add(new DBDefinition() { Name = "DropSubstituendenSession", CommandAlter = @"
DROP TABLE SubstituendenSession
      " });
            lstUpgrade.Add(new DBDefinition() { Name = "DropSubstituenden", CommandAlter = @"
DROP TABLE Substituenden
      " });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
