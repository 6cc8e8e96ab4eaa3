/*
 * Registers version 24, which introduces the Rechnung, Tageslieferschein and Gutschrift document
 * tables and then wires them into DokumentZuordnung and Alphaschein. It also adds ArchiveObjectTyp
 * to OblezaDokument and stamps version 24. The entries are queued in dependency order: the new
 * tables first, then the ALTERs whose foreign keys point at them. New tables use CommandCreate and
 * changes to existing tables use CommandAlter. The other Init methods are empty.
 */
using System;
using QUAVABEX.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion024 : DBVersionBase, IDBVersionInit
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
            DBDefinition dbDef = null;

            // Rechnung is queued first because both tables below reference it through Kopf_Id. Its
            // Belegnummer is unique on its own, so two invoices can never share a number. Several
            // NULL numbers are still limited by SQL Server's UNIQUE rule, which allows only one
            // NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Rechnung",
                CommandCreate = @"
CREATE TABLE [Rechnung] ([Id] Int IDENTITY NOT NULL,
  [Belegnummer] NVarChar(10) UNIQUE,
  [Belegdatum] DateTime NOT NULL,
  [Vertriebsweg_Id] Int,
  [Wert] Decimal(15, 2) NOT NULL,
  [FreigegebenDurch_Id] Int,
  [FreigegebenAm] DateTime,
  [FreigabeBemerkung] NVarChar(100),
  [StorniertAm] DateTime,
  Primary Key ([Id]),
  FOREIGN KEY ([FreigegebenDurch_Id]) REFERENCES [User]([Id])
); -- End of Create Table Rechnung
"

            });

            // Here the uniqueness covers the pair of Belegnummer and Typ. For example, number
            // "1001" can exist once with Typ 1 and once with Typ 2, but not twice with Typ 1.
            // Kopf_Id optionally points at the Rechnung row this slip belongs to.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Tageslieferschein",
                CommandCreate = @"
CREATE TABLE [Tageslieferschein] ([Id] Int IDENTITY NOT NULL,
  [Typ] Int NOT NULL,
  [Belegnummer] NVarChar(10),
  [Belegdatum] DateTime NOT NULL,
  [Vertriebsweg_Id] Int,
  [Wert] Decimal(15, 2) NOT NULL,
  [Auftragsart] Int NOT NULL,
  [FreigegebenDurch_Id] Int,
  [FreigegebenAm] DateTime,
  [FreigabeBemerkung] NVarChar(100),
  [Kopf_Id] Int,
  [StorniertAm] DateTime,
  Primary Key ([Id]),
  FOREIGN KEY ([FreigegebenDurch_Id]) REFERENCES [User]([Id]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [Rechnung]([Id]),
  CONSTRAINT TL_Unique UNIQUE ([Belegnummer], [Typ])
); -- End of Create Table Tageslieferschein
"

            });

            // Has the same shape as Tageslieferschein plus the Fakturiert flag. That flag is NOT
            // NULL with no default, so every insert must supply it. Its own UNIQUE constraint
            // covers Belegnummer together with Typ.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Gutschrift",
                CommandCreate = @"
CREATE TABLE [Gutschrift] ([Id] Int IDENTITY NOT NULL,
  [Typ] Int NOT NULL,
  [Fakturiert] Bit NOT NULL,
  [Belegnummer] NVarChar(10),
  [Belegdatum] DateTime NOT NULL,
  [Vertriebsweg_Id] Int,
  [Wert] Decimal(15, 2) NOT NULL,
  [Auftragsart] Int NOT NULL,
  [FreigegebenDurch_Id] Int,
  [FreigegebenAm] DateTime,
  [FreigabeBemerkung] NVarChar(100),
  [Kopf_Id] Int,
  [StorniertAm] DateTime,
  Primary Key ([Id]),
  FOREIGN KEY ([FreigegebenDurch_Id]) REFERENCES [User]([Id]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [Rechnung]([Id]),
  CONSTRAINT G_Unique UNIQUE ([Belegnummer], [Typ])
); -- End of Create Table Gutschrift

"

            });

            // The steps run in a fixed order: rename the three old columns to _Id names, add the
            // three new link columns, then add the foreign keys. The keys need the renamed columns
            // and the tables created above to exist. REFERENCES without a column list targets the
            // referenced table's primary key.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "DokumentZuordnung",
                CommandAlter = @"
EXEC sp_rename 'DokumentZuordnung.AlphascheinNr', 'Alphaschein_Id', 'COLUMN'
EXEC sp_rename 'DokumentZuordnung.AgendaNr', 'Agenda_Id', 'COLUMN'
EXEC sp_rename 'DokumentZuordnung.OblezaDokumentNr', 'OblezaDokument_Id', 'COLUMN'

ALTER TABLE DokumentZuordnung ADD Gutschrift_Id Int
ALTER TABLE DokumentZuordnung ADD Rechnung_Id Int
ALTER TABLE DokumentZuordnung ADD Tageslieferschein_Id Int

ALTER TABLE DokumentZuordnung ADD CONSTRAINT FK_DokZuord_Agenda FOREIGN KEY (Agenda_Id) REFERENCES Agenda
ALTER TABLE DokumentZuordnung ADD CONSTRAINT FK_DokZuord_Gutschrift FOREIGN KEY (Gutschrift_Id) REFERENCES Gutschrift
ALTER TABLE DokumentZuordnung ADD CONSTRAINT FK_DokZuord_Rechnung FOREIGN KEY (Rechnung_Id) REFERENCES Rechnung
ALTER TABLE DokumentZuordnung ADD CONSTRAINT FK_DokZuord_Tageslieferschein FOREIGN KEY (Tageslieferschein_Id) REFERENCES Tageslieferschein
"
            });

            // Links each Alphaschein to at most one Tageslieferschein and one Gutschrift. Both
            // columns are nullable, so existing rows stay unlinked.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alphaschein",
                CommandAlter = @"
  ALTER TABLE [Alphaschein] ADD [Tageslieferschein_Id] Int
  ALTER TABLE [Alphaschein] ADD [Gutschrift_Id] Int

  ALTER TABLE Alphaschein ADD CONSTRAINT FK_Alpha_Tageslieferschein FOREIGN KEY ([Tageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id])
  ALTER TABLE Alphaschein ADD CONSTRAINT FK_Alpha_Gutschrift FOREIGN KEY ([Gutschrift_Id]) REFERENCES [Gutschrift]([Id])
"

            });

            // Adds a nullable five-character code column. Existing rows get NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "OblezaDokument",
                CommandAlter = @"
ALTER TABLE OblezaDokument ADD ArchiveObjectTyp nvarchar(5)
"
            });

            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // "DBVersion024" yields Versionsnummer 24.
            dbDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart(new char[] { '0' }) + "\r\n";
            lstPostUpgrade.Add(dbDef);

        }

    }
}
