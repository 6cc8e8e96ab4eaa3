/*
 * Queues a WawiUserId setting filled with '1', a ZuRetoure_Id link from Agenda to Retoure, and a
 * status update for certain Agenda kinds. It then queues the version stamp by calling the
 * inherited PostUpgradeUpdateDBVersion.
 */
using JALRINIX.Common.Model;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion062 : DBVersionBase, IDBVersionInit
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
            lstCreates.Add(new DBDefinition()
            {
                Name = "Einstellungen",
                CommandAlter =
@"
ALTER TABLE [Einstellungen] ADD [WawiUserId] NVarChar(10)
"
            });

            // This entry must follow the previous one, since it writes the column that entry adds.
            // Every Einstellungen row gets '1'.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Einstellungen",
                CommandAlter =
@"
Update [Einstellungen] Set [WawiUserId] = '1'
"
            });

            lstCreates.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandAlter =
@"
ALTER TABLE [Agenda] ADD [ZuRetoure_Id] Int
ALTER TABLE [Agenda] ADD CONSTRAINT [Ag_FK_ZuRetoure] FOREIGN KEY ([ZuRetoure_Id]) REFERENCES [Retoure]([Id])
"
            });

            // The interpolation puts 96 and the three AgendaArt values, cast to int, into the SQL
            // as literals. Bitwise OR sets the 32 and 64 bits of Status without clearing any
            // others: Status 5 becomes 101, and running it again leaves 101.
            lstCreates.Add(new DBDefinition()
            {
                Name = "Agenda",
                CommandAlter =
                $@"
Update [Agenda] Set [Status] = [Status] | {96}
  Where [Art] In ({(int)AgendaArt.Retourenvorher},{(int)AgendaArt.NichtAbholfaehigeSache},{(int)AgendaArt.NichtAbholfaehigeHaendler})
"
            });

            // This call is used here in place of the inline DBVersion definition that the earlier
            // version classes build by hand.
            PostUpgradeUpdateDBVersion();
        }
    }
}
