
/*
 * Queues two upgrade steps in order: creation of the AktionenBestellInfo table, then a new
 * Lagerstand column on KontraktPosition. Both go into lstUpgrade before PostUpgradeUpdateDBVersion
 * is called; the other Init methods stay empty.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion130 : DBVersionBase, IDBVersionInit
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
            // ZuAktionenSession_Id is nullable here, so rows may exist without a session, while
            // any non-null value must match an AktionenSession Id; Wert is Decimal(15, 2), up to
            // 13 integer digits and two decimals.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "AktionenBestellInfo",
                CommandAlter = @"
       CREATE TABLE [AktionenBestellInfo] ([Id] Int IDENTITY NOT NULL,
       [ZuAktionenSession_Id] Int,
       [Typ] Int NOT NULL,
       [Unguenstig] Bit NOT NULL,
       [Vorgangsnummer] NVarChar(30),
       [VorgangsPosNr] Int NOT NULL,
       [BestellZeitpunkt] DateTime NOT NULL,
       [IDF] NVarChar(7),
       [GHKennung] NVarChar(10),
       [LieferantName] NVarChar(100),
       [PZN] Int NOT NULL,
       [Menge] Int NOT NULL,
       [Wert] Decimal(15, 2) NOT NULL,
       CONSTRAINT PK_AktionenBestellInfo Primary Key ([Id]),
       CONSTRAINT FK_AktionenBestellInfo_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id])
     );"
            });

            // DEFAULT 0 fills Lagerstand on existing KontraktPosition rows so the NOT NULL column
            // can be added.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kontraktposition_Lagerstand",
                CommandAlter =@"
       ALTER TABLE[KontraktPosition] ADD [Lagerstand] Int NOT NULL
        CONSTRAINT DF_dbo_KontraktPosition_Lagerstand DEFAULT 0"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
