/*
 * Adds order and discount tracking for Aktionen sessions. AktionenAuftrag stores one row per
 * document position with date, PZN, quantity and value. AktionenAuftragRabatt links discount
 * amounts to a session, an AktionenAuftrag row and optionally a Kontrakt and KontraktPosition.
 * Each table gets an index on its session column, and the definitions are queued in dependency
 * order before the version bump.
 */
using System;
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Aktionen - Auftrags- und Retourenübersicht

    /// <summary>
    /// Aktionen - Auftrags- und Retourenübersicht
    /// </summary>
    public class DBVersion153 : DBVersionBase, IDBVersionInit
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
            // Wert is Decimal(15, 2), which allows up to 13 digits before the point and 2 after
            // it, for example 1234.56. BelegDatum uses Date, so no time of day is stored.
            // Ueberweiser is a required flag.
            lstUpgrade.Add(new DBDefinition() { Name = "AktionenAuftrag", CommandAlter = @"
CREATE TABLE [AktionenAuftrag] ([Id] Int IDENTITY NOT NULL,
  [ZuAktionenSession_Id] Int,
  [BelegNummer] NVarChar(100),
  [BelegPositionNummer] NVarChar(100),
  [BelegDatum] Date NOT NULL,
  [PZN] Int NOT NULL,
  [Menge] Int NOT NULL,
  [Wert] Decimal(15, 2) NOT NULL,
  [Ueberweiser] Bit NOT NULL,
  CONSTRAINT PK_AktionenAuftrag Primary Key ([Id]),
  CONSTRAINT FK_AktionenAuftrag_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id])
)" });

            // Must follow AktionenAuftrag, since one of its foreign keys points there; Kontrakt
            // and KontraktPosition must also already exist. All four reference columns are
            // nullable, while RabattBisher and RabattBereitsAusbezahlt are required amounts.
            lstUpgrade.Add(new DBDefinition() { Name = "AktionenAuftragRabatt", CommandAlter = @"
CREATE TABLE [AktionenAuftragRabatt] ([Id] Int IDENTITY NOT NULL,
  [ZuAktionenSession_Id] Int,
  [ZuAktionenAuftrag_Id] Int,
  [ZuKontrakt_Id] Int,
  [ZuKontraktPosition_Id] Int,
  [RabattBisher] Decimal(15, 2) NOT NULL,
  [RabattBereitsAusbezahlt] Decimal(15, 2) NOT NULL,
  CONSTRAINT PK_AktionenAuftragRabatt Primary Key ([Id]),
  CONSTRAINT FK_AktionenAuftragRabatt_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id]),
  CONSTRAINT FK_AktionenAuftragRabatt_ZuAktionenAuftrag_Id FOREIGN KEY ([ZuAktionenAuftrag_Id]) REFERENCES [AktionenAuftrag]([Id]),
  CONSTRAINT FK_AktionenAuftragRabatt_ZuKontrakt_Id FOREIGN KEY ([ZuKontrakt_Id]) REFERENCES [Kontrakt]([Id]),
  CONSTRAINT FK_AktionenAuftragRabatt_ZuKontraktPosition_Id FOREIGN KEY ([ZuKontraktPosition_Id]) REFERENCES [KontraktPosition]([Id])
)" });

            // The indexes are created after both tables exist, and each covers only
            // ZuAktionenSession_Id.
            lstUpgrade.Add(new DBDefinition() { Name = "IndexAktionenAuftrag", CommandAlter = @"
CREATE INDEX I_AktionenAuftrag_ZuAktionenSession_Id ON dbo.AktionenAuftrag (  ZuAktionenSession_Id  )
      " });

            lstUpgrade.Add(new DBDefinition() { Name = "IndexAktionenAuftragRabatt", CommandAlter = @"
CREATE INDEX I_AktionenAuftragRabatt_ZuAktionenSession_Id ON dbo.AktionenAuftragRabatt (  ZuAktionenSession_Id  )
      " });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
