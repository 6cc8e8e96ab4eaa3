/*
 * Reassigns every non-NULL user reference to the User row whose LoginName is 'superuser'. This
 * covers RueckstandKopf, Agenda, AlphascheinPosition, Evidenz, Rechnung, Tageslieferschein,
 * AlphascheinPositionZuschlag and Rueckruf. It then queues a delete of the other User rows. Each
 * table gets its own definition in lstCreates, the delete comes last, and
 * PostUpgradeUpdateDBVersion follows.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion078 : DBVersionBase, IDBVersionInit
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
            // These statements name the JALRINIX database explicitly, so they act on it whatever
            // database the connection has selected. LIKE without wildcards matches 'superuser'
            // itself. If no such user exists, the subquery yields NULL and the references are
            // cleared; if several match, the UPDATE fails as soon as it has rows to change.
            lstCreates.Add(new DBDefinition() {
                Name = "RueckstandKopf",
                CommandUpdate = @"
        Update [JALRINIX].[dbo].[RueckstandKopf] SET ErledigtDurch_Id = (Select Id From [JALRINIX].[dbo].[User] where LoginName like 'superuser')
        where ErledigtDurch_Id is not null;
        "
            });

            // AngelegtVon_Id and ErledigtVon_Id are set in separate statements. NULL references
            // stay NULL, so unassigned rows remain unassigned.
            lstCreates.Add(new DBDefinition() {
                Name = "Agenda",
                CommandUpdate = @"
        Update [JALRINIX].[dbo].[Agenda] SET AngelegtVon_Id = (Select Id From [JALRINIX].[dbo].[User] where LoginName like 'superuser')
        where AngelegtVon_Id is not null;

        Update [JALRINIX].[dbo].[Agenda] SET ErledigtVon_Id = (Select Id From [JALRINIX].[dbo].[User] where LoginName like 'superuser')
        where ErledigtVon_Id is not null;
        "
            });

            // Only rows with a non-NULL FreigegebenDurch_Id are changed. For example, a position
            // released by any user now shows the superuser's Id.
            lstCreates.Add(new DBDefinition() {
                Name = "AlphascheinPosition",
                CommandUpdate = @"
        UPDATE [JALRINIX].[dbo].[AlphascheinPosition] SET FreigegebenDurch_Id = (Select Id FROM [JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE FreigegebenDurch_Id IS NOT NULL;
        "
            });

            lstCreates.Add(new DBDefinition() {
                Name = "Evidenz",
                CommandUpdate = @"
        UPDATE [JALRINIX].[dbo].[Evidenz] SET AngelegtVon_Id = (Select Id FROM [JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE AngelegtVon_Id IS NOT NULL;

        UPDATE [JALRINIX].[dbo].[Evidenz] SET ErledigtVon_Id = (Select Id FROM [JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE ErledigtVon_Id IS NOT NULL;
        "
            });

            lstCreates.Add(new DBDefinition() {
                Name = "Rechnung",
                CommandUpdate = @"
        UPDATE [JALRINIX].[dbo].[Rechnung] SET FreigegebenDurch_Id = (Select Id FROM [JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE FreigegebenDurch_Id IS NOT NULL;
        "
            });

            lstCreates.Add(new DBDefinition() {
                Name = "Tageslieferschein",
                CommandUpdate = @"
        UPDATE[JALRINIX].[dbo].[Tageslieferschein] SET FreigegebenDurch_Id = (Select Id FROM[JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE FreigegebenDurch_Id IS NOT NULL;
        "
            });
            lstCreates.Add(new DBDefinition() {
                Name = "AlphascheinPositionZuschlag",
                CommandUpdate = @"
        UPDATE[JALRINIX].[dbo].[AlphascheinPositionZuschlag] SET FreigegebenDurch_Id = (Select Id FROM[JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE FreigegebenDurch_Id IS NOT NULL;
        "
            });

            // Rueckruf.ErledigtDurch_Id has a foreign key to User since DBVersion067. It must
            // point at a surviving row before the delete below can remove other users.
            lstCreates.Add(new DBDefinition() {
                Name = "Rueckruf",
                CommandUpdate = @"
        UPDATE[JALRINIX].[dbo].[Rueckruf] SET ErledigtDurch_Id = (Select Id FROM[JALRINIX].[dbo].[User] WHERE LoginName like 'superuser')
        WHERE ErledigtDurch_Id IS NOT NULL;
        "
            });

            // Stored as CommandDrop rather than CommandUpdate. The updates above point every
            // listed reference at the superuser row, so none still names a removed user, provided
            // they run first. Rows with a NULL LoginName are not matched by != and remain.
            lstCreates.Add(new DBDefinition() {
                Name = "User",
                CommandDrop = @"
        Delete From [JALRINIX].[dbo].[User] where LoginName != 'superuser';
        "
            });


            PostUpgradeUpdateDBVersion();
        }
    }
}
