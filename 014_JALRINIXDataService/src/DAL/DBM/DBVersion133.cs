
/*
 * Links Agenda rows to a KontraktPosition through a new nullable ZuKP_Id column with a foreign
 * key.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion133 : DBVersionBase, IDBVersionInit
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
            // The column allows NULL and has no default, so existing Agenda rows stay unlinked;
            // once set, the referenced KontraktPosition row cannot be deleted while the reference
            // remains.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "AktionenBestellen_Agenda_zuKP",
                CommandAlter = @"
ALTER TABLE[Agenda] ADD [ZuKP_Id] Int
CONSTRAINT FK_Agenda_ZuKP_Id FOREIGN KEY ([ZuKP_Id]) REFERENCES [KontraktPosition]([Id])
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
