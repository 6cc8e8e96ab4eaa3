/*
 * Points every non-NULL FreigegebenDurch_Id in Alphaschein at the superuser row, then adds a
 * foreign key from that column to User. Both definitions share the Name Alphaschein and carry
 * their SQL in CommandUpdate.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion079 : DBVersionBase, IDBVersionInit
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
            // This must come before the constraint. SQL Server checks existing rows when adding a
            // foreign key, so an Id no longer present in User would make it fail.
            lstCreates.Add(new DBDefinition() {
                Name = "Alphaschein",
                CommandUpdate = @"
        Update [JALRINIX].[dbo].[Alphaschein] SET FreigegebenDurch_Id = (Select Id From [JALRINIX].[dbo].[User] where LoginName like 'superuser')
        where FreigegebenDurch_Id is not null;
        "
            });
            // REFERENCES [User] without a column list targets the primary key of User.
            lstCreates.Add(new DBDefinition() {
                Name = "Alphaschein",
                CommandUpdate = @"
        ALTER TABLE Alphaschein ADD CONSTRAINT FK_Alphaschein_User_Freig FOREIGN KEY (FreigegebenDurch_Id) REFERENCES [User]
        "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
