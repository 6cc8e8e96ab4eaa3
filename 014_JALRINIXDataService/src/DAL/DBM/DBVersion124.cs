
/*
 * Queues one schema change for this version: a new Absatzstatistik table holding twelve monthly
 * Int counts per PZN and year, tied to an AktionenSession row. The four Init methods other than
 * InitUpgrade are empty, so this version adds no triggers, views, tables or procedures of its own.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion124 : DBVersionBase, IDBVersionInit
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
            // The unique constraint allows one row per session, PZN and year; the monthly columns
            // are nullable, so a month without data stays NULL rather than 0.
            lstUpgrade.Add(new DBDefinition 
            { 
                Name = "Absatzstatistik", 
                CommandAlter = @"
          CREATE TABLE[Absatzstatistik] ([Id] Int IDENTITY NOT NULL,
         [ZuAktionenSession_Id] Int NOT NULL,
         [PZN] Int NOT NULL,
         [Jahr] Int NOT NULL,
         [Monat01] Int,
         [Monat02] Int,
         [Monat03] Int,
         [Monat04] Int,
         [Monat05] Int,
         [Monat06] Int,
         [Monat07] Int,
         [Monat08] Int,
         [Monat09] Int,
         [Monat10] Int,
         [Monat11] Int,
         [Monat12] Int,
         CONSTRAINT PK_Absatzstatistik Primary Key([Id]),
         CONSTRAINT FK_Absatzstatistik_ZuAktionenSession_Id FOREIGN KEY([ZuAktionenSession_Id]) REFERENCES[AktionenSession]([Id]),
         CONSTRAINT UC_Absatzstatistik_SessionPznJahr UNIQUE (ZuAktionenSession_Id,PZN,Jahr)
     );"});
            PostUpgradeUpdateDBVersion();
        }
    }
}
