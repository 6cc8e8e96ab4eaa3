
/*
 * Creates SubstituendenSession, a per-AktionenSession list of article and replaced PZNs with an
 * optional FromMonth to ToMonth range.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion128 : DBVersionBase, IDBVersionInit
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
            // PznZuErsetzender is nullable yet part of the unique key; SQL Server treats NULLs as
            // equal in a unique constraint, so a session can hold only one row per PznArtikel with
            // a NULL replacement.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "SubstituendenSession",
                CommandAlter = @"
         CREATE TABLE[SubstituendenSession] ([Id] Int IDENTITY NOT NULL,
          [ZuAktionenSession_Id] Int NOT NULL,
          [PznArtikel] Int NOT NULL,
          [PznZuErsetzender] Int,
          [FromMonth] DateTime,
          [ToMonth] DateTime,
          CONSTRAINT PK_SubstituendenSession Primary Key([Id]),
          CONSTRAINT FK_SubstituendenSession_ZuAktionenSession_Id FOREIGN KEY([ZuAktionenSession_Id]) REFERENCES[AktionenSession]([Id]),
          CONSTRAINT UC_SubstituendenSession_PZNs UNIQUE (ZuAktionenSession_Id, PznArtikel, PznZuErsetzender)
     );"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
