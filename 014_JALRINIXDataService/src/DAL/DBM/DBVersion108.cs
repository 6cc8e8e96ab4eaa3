/*
 * Upgrade step that creates six tables for a contract model: sessions, contracts, mix groups,
 * contract positions, conditions and condition tiers. Each table is one DBDefinition whose
 * CommandAlter holds its CREATE TABLE script, added to the inherited lstUpgrade in dependency
 * order so each foreign key points at a table added earlier. The four Init hooks stay empty, and
 * InitUpgrade ends with PostUpgradeUpdateDBVersion once all steps are added.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion108 : DBVersionBase, IDBVersionInit
  {
    public DBVersion108() { }

    /// <summary>
    /// The trigger, view, table and procedure hooks required by IDBVersionInit add nothing in this
    /// version.
    /// </summary>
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
      // Start and Status are mandatory, while both user columns are nullable, so a session can be
      // stored before anyone completes it; both reference [User], which must already exist.
      lstUpgrade.Add(new DBDefinition() { Name = "AktionenSession",
        CommandAlter = @"
     CREATE TABLE [AktionenSession] ([Id] Int IDENTITY NOT NULL,
       [Start] DateTime NOT NULL,
       [ErledigtAm] DateTime,
       [Status] Int NOT NULL,
       [AngelegtVon_Id] Int,
       [ErledigtVon_Id] Int,
       CONSTRAINT PK_AktionenSession Primary Key ([Id]),
       CONSTRAINT FK_AktionenSession_AngelegtVon_Id FOREIGN KEY ([AngelegtVon_Id]) REFERENCES [User]([Id]),
       CONSTRAINT FK_AktionenSession_ErledigtVon_Id FOREIGN KEY ([ErledigtVon_Id]) REFERENCES [User]([Id])
     ); -- End of Create Table AktionenSession"
      });
      
      // A contract links to a session through the nullable ZuAktionenSession_Id, so this step must
      // come after AktionenSession. GueltigBis is nullable, so a contract can have an open end.
      // Mindestwert uses Decimal(15, 2), which allows up to 13 integer digits and two decimals.
      lstUpgrade.Add(new DBDefinition() { Name = "Kontrakt",
        CommandAlter = @"
     CREATE TABLE[Kontrakt] ([Id] Int IDENTITY NOT NULL,
       [ZuAktionenSession_Id] Int,
       [Bezeichnung] NVarChar(100),
       [GueltigVon] DateTime NOT NULL,
       [GueltigBis] DateTime,
       [Abrufer] Bit NOT NULL,
       [Periode] Int,
       [AbruferMaximaldauer] Int NOT NULL,
       [AbruferEinschreibungBis] DateTime,
       [AbruferWiederholungen] Int NOT NULL,
       [AbruferZielmengenBerechnung] Int,
       [Mindestwert] Decimal(15, 2) NOT NULL,
       [Ueberweiser] Int NOT NULL,
       [Auszahlung] Int NOT NULL,
       [Ueberschneidung] Int NOT NULL,
       [Text] NVarChar(MAX),
       [NaechsteEndabrechnung] DateTime NOT NULL,
       CONSTRAINT PK_Kontrakt Primary Key([Id]),
       CONSTRAINT FK_Kontrakt_ZuAktionenSession_Id FOREIGN KEY([ZuAktionenSession_Id]) REFERENCES[AktionenSession] ([Id])
     ); -- End of Create Table Kontrakt"
      });
      // A mix group belongs to a contract through the nullable ZuKontrakt_Id, so it is added after
      // Kontrakt.
      lstUpgrade.Add(new DBDefinition() { Name = "Mischgruppe",
        CommandAlter = @"
     CREATE TABLE[Mischgruppe] ([Id] Int IDENTITY NOT NULL,
       [ZuKontrakt_Id] Int,
       [Bezeichnung] NVarChar(100),
       [GueltigVon] DateTime NOT NULL,
       [GueltigBis] DateTime,
       CONSTRAINT PK_Mischgruppe Primary Key([Id]),
       CONSTRAINT FK_Mischgruppe_ZuKontrakt_Id FOREIGN KEY([ZuKontrakt_Id]) REFERENCES[Kontrakt] ([Id])
     ); -- End of Create Table Mischgruppe"
      });
      // A position needs a PZN and may also belong to a mix group through TeilVonMg_Id, so it
      // depends on both Kontrakt and Mischgruppe, which are added earlier. AEP is mandatory while
      // AEPFolgemonat may be null.
      lstUpgrade.Add(new DBDefinition() { Name = "KontraktPosition",
        CommandAlter = @"
       CREATE TABLE[KontraktPosition] (
         [Id] Int IDENTITY NOT NULL,
         [ZuKontrakt_Id] Int,
         [PZN] Int NOT NULL,
         [TeilVonMg_Id] Int,
         [GueltigVon] DateTime NOT NULL,
         [GueltigBis] DateTime,
         [Mindestmenge] Int NOT NULL,
         [Maximalmenge] Int,
         [Text] NVarChar(MAX),
         [Bezeichnung] NVarChar(100),
         [Hersteller] NVarChar(100),
         [SuchtgiftKennzeichen] Int,
         [Lagerhinweis] Int,
         [Kodex] Int,
         [KodexFolgemonat] Int,
         [AEP] Decimal(15, 2) NOT NULL,
         [AEPFolgemonat] Decimal(15, 2),
         CONSTRAINT PK_KontraktPosition Primary Key([Id]),
         CONSTRAINT FK_KontraktPosition_ZuKontrakt_Id FOREIGN KEY([ZuKontrakt_Id]) REFERENCES[Kontrakt]([Id]),
         CONSTRAINT FK_KontraktPosition_TeilVonMg_Id FOREIGN KEY([TeilVonMg_Id]) REFERENCES[Mischgruppe]([Id])
       ); --End of Create Table KontraktPosition"
      });
      
      // The CHECK constraint ties each condition to exactly one owner, either a position or a mix
      // group. For example, ZuKontraktPosition_Id = 5 with ZuMischgruppe_Id NULL passes, but a row
      // with both set or both NULL is rejected. EinschreiberAufstockfaktor is Decimal(5, 5), so it
      // only holds values whose magnitude is below 1, such as 0.25.
      lstUpgrade.Add(new DBDefinition() { Name = "Kondition",
        CommandAlter = @"
     CREATE TABLE[Kondition] (
       [Id] Int IDENTITY NOT NULL,
       [ZuKontraktPosition_Id] Int,
       [ZuMischgruppe_Id] Int,
       [GueltigVon] DateTime NOT NULL,
       [GueltigBis] DateTime,
       [Rabattform] Int NOT NULL,
       [EinschreiberSAPId] NVarChar(10),
       [EinschreiberVon] DateTime,
       [EinschreiberBis] DateTime,
       [EinschreiberWiederholungenTage] Int,
       [EinschreiberWiederholungenAnz] Int,
       [EinschreiberEndeBeiZielmenge] Bit NOT NULL,
       [EinschreiberArtRelevanz] Int,
       [EinschreiberAufstocken] Int,
       [EinschreiberAufstockfaktor] Decimal(5, 5) NOT NULL,
       [EinschreiberZielmenge] Int,
       [EinkaufMenge] Int NOT NULL,
       [EinkaufWert] Decimal(15, 2) NOT NULL,
       [EinkaufRabatt] Decimal(15, 2) NOT NULL,
       CONSTRAINT PK_Kondition Primary Key([Id]),
       CONSTRAINT FK_Kondition_ZuKontraktPosition_Id FOREIGN KEY([ZuKontraktPosition_Id]) REFERENCES[KontraktPosition] ([Id]),
       CONSTRAINT FK_Kondition_ZuMischgruppe_Id FOREIGN KEY([ZuMischgruppe_Id]) REFERENCES[Mischgruppe] ([Id]),
       CONSTRAINT CHK_KontraktPosition_XOR_Mischgruppe CHECK ((ZuKontraktPosition_Id IS NOT NULL AND ZuMischgruppe_Id IS NULL) OR (ZuKontraktPosition_Id IS NULL AND ZuMischgruppe_Id IS NOT NULL))
     ); -- End of Create Table Kondition"
      });
      
      // Tier rows reference KontraktPosition and Mischgruppe ids, and neither column is required.
      // FaktorRabatt is Decimal(5, 5) NOT NULL, so every tier needs a factor below 1.
      lstUpgrade.Add(new DBDefinition() { Name = "KonditionStaffel",
        CommandAlter = @"
     CREATE TABLE[KonditionStaffel] (
       [Id] Int IDENTITY NOT NULL,
       [ZuKPKondition_Id] Int,
       [ZuMGKondition_Id] Int,
       [Staffelmenge] Int,
       [Staffelwert] Decimal(15, 2),
       [FaktorRabatt] Decimal(5, 5) NOT NULL,
       [FixPreis] Decimal(15, 2),
       [PreisZuschuss] Decimal(15, 2),
       [NaturalrabattMenge] Int,
       CONSTRAINT PK_KonditionStaffel Primary Key([Id]),
       CONSTRAINT FK_KonditionStaffel_ZuKPKondition_Id FOREIGN KEY([ZuKPKondition_Id]) REFERENCES[KontraktPosition] ([Id]),
       CONSTRAINT FK_KonditionStaffel_ZuMGKondition_Id FOREIGN KEY([ZuMGKondition_Id]) REFERENCES[Mischgruppe] ([Id])
     ); -- End of Create Table KonditionStaffel"
      });

      // Called only after all six definitions are added.
      PostUpgradeUpdateDBVersion();
    }
  }
}
