/*
 * Queues two new tables, RueckstandSAP and its detail table RueckstandSAPInfo, plus Agenda columns
 * that link to RueckstandSAP, then stamps version 57. The three lstCreates entries are added in
 * dependency order: the referenced table first, then the tables whose foreign keys point to it.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion057 : DBVersionBase, IDBVersionInit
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
            DBDefinition tDB = null;

            // The pair BestellnummerSAP plus BestellPosNrSAP must be unique, with NULLs compared
            // as equal. Typ and EntstandenAm are required. Vertriebsweg_Id has no foreign key
            // here, unlike Alphaschein_Id and AufgeloestDurch_Id.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAP",
                CommandCreate =
@"
CREATE TABLE [RueckstandSAP] ([Id] Int IDENTITY NOT NULL,
  [Typ] Int NOT NULL,
  [BestellnummerSAP] NVarChar(10),
  [BestellPosNrSAP] NVarChar(6),
  [EntstandenAm] DateTime NOT NULL,
  [Bestellnummer] NVarChar(35),
  [Vertriebsweg_Id] Int,
  [Bezeichnung] NVarChar(40),
  [Menge] Decimal(15, 2),
  [Alphaschein_Id] Int,
  [AufgeloestDurch_Id] Int,
  [AufgeloestAm] DateTime,
  Primary Key ([Id]),
  FOREIGN KEY ([Alphaschein_Id]) REFERENCES [Alphaschein]([Id]),
  FOREIGN KEY ([AufgeloestDurch_Id]) REFERENCES [User]([Id]),
  CONSTRAINT Rueckstand_UQ UNIQUE ([BestellnummerSAP], [BestellPosNrSAP])
); -- End of Create Table RueckstandSAP"
            });

            // Kopf_Id is declared without NOT NULL, but as part of the primary key SQL Server
            // makes it NOT NULL. Each info row therefore belongs to one RueckstandSAP row, with
            // PosNr unique within that row.
            lstCreates.Add(new DBDefinition()
            {
                Name = "RueckstandSAPInfo",
                CommandCreate =
@"
CREATE TABLE [RueckstandSAPInfo] ([Kopf_Id] Int,
  [PosNr] Int NOT NULL,
  [Code] NVarChar(4),
  [Text] NVarChar(45),
  [ExternalText1] NVarChar(45),
  [ExternalText2] NVarChar(45),
  [ExternalText3] NVarChar(45),
  [ExternalText4] NVarChar(45),
  Primary Key ([Kopf_Id], [PosNr]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [RueckstandSAP]([Id])
); -- End of Create Table RueckstandSAPInfo"
            });

            // This entry sets CommandUpdate rather than CommandAlter. The foreign key has no name,
            // so SQL Server generates the constraint name.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandUpdate =
@"
ALTER TABLE [Agenda] ADD [Fehlermeldung] NVarChar(1000)
ALTER TABLE [Agenda] ADD [Referenz] NVarChar(50)
ALTER TABLE [Agenda] ADD [ZuRueckstandSAP_Id] Int
ALTER TABLE [Agenda] ADD FOREIGN KEY ([ZuRueckstandSAP_Id]) REFERENCES [RueckstandSAP]([Id])"
            });


            tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
