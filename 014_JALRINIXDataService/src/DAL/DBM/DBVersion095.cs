/*
 * Adds a nullable ZuFibuExport_Id column to Agenda, with the foreign key FK_Agenda_FibuExport to
 * FibuExport.Id, queued as one CommandUpdate entry.
 */
using System.Data.SqlClient;
using Obleza.DB;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion095 : DBVersionBase, IDBVersionInit //FibuExport FibuExport Id als Verweis in Agendenposition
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
            // WITH CHECK makes SQL Server validate existing rows when the key is created. The
            // check passes because the new column is NULL in every existing row.
            lstCreates.Add(new DBDefinition
            {
                Name = "Agenda",
                CommandUpdate = @"
        ALTER TABLE [Agenda] ADD [ZuFibuExport_Id] Int
ALTER TABLE [dbo].[Agenda]  WITH CHECK ADD  CONSTRAINT [FK_Agenda_FibuExport] FOREIGN KEY([ZuFibuExport_Id])
REFERENCES [dbo].[FibuExport] ([Id])
        "
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
