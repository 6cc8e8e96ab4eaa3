/*
 * Queues the creation of AlphascheinBestellung, whose rows point to an Alphaschein row, then
 * stamps version 53.
 */
using System;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion053 : DBVersionBase, IDBVersionInit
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
            // Id is an identity primary key. Kopf_Id may be NULL, and when set it must match an
            // Alphaschein Id. PosNr and Datum are required on every insert, while Bestellnummer is
            // optional. Nothing makes the pair Kopf_Id plus PosNr unique.
            lstCreates.Add(new DBDefinition()
            {
                Name = "AlphascheinBestellung",
                CommandCreate =
@"
CREATE TABLE [AlphascheinBestellung] ([Id] Int IDENTITY NOT NULL,
  [Kopf_Id] Int,
  [PosNr] Int NOT NULL,
  [Bestellnummer] NVarChar(50),
  [Datum] DateTime NOT NULL,
  Primary Key ([Id]),
  FOREIGN KEY ([Kopf_Id]) REFERENCES [Alphaschein]([Id])
);
"
            });

            DBDefinition tDB = new DBDefinition();
            tDB.Name = "DBVersion";
            tDB.CommandCreate = "";
            tDB.CommandCreate += "UPDATE DBVersion SET Versionsnummer = " + GetType().Name.Replace("DBVersion", "").TrimStart('0') + "\r\n";
            lstPostUpgrade.Add(tDB);

        }
    }
}
