/*
 * Creates the AktionenProduktVerknuepfung table, which ties a PZN to a reference PZN and label
 * within an AktionenSession, and then indexes its session column. Both steps are queued on
 * lstUpgrade before the version bump call.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region AktionenProduktAktionsverknuepfung   

    /// <summary>
    /// Aktionsbestellungen
    /// </summary>
    public class DBVersion149 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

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

            // ZuAktionenSession_Id is nullable, so rows may exist without a session. When it is
            // set, the foreign key requires a matching AktionenSession row, and that table must
            // already exist for the CREATE to succeed.
            lstUpgrade.Add(new DBDefinition() { Name = "AktionenProduktVerknuepfung", CommandAlter = @"
 CREATE TABLE [AktionenProduktVerknuepfung] ([Id] Int IDENTITY NOT NULL,
   [ZuAktionenSession_Id] Int,
   [PZN] Int NOT NULL,
   [Satzart] Int NOT NULL,
   [RefPZN] Int NOT NULL,
   [RefBezeichnung] NVarChar(100),
   CONSTRAINT PK_AktionenProduktVerknuepfung Primary Key ([Id]),
   CONSTRAINT FK_AktionenProduktVerknuepfung_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id])
 ); -- End of Create Table AktionenProduktVerknuepfung
      " });

            // Queued after the table definition because the index needs the table to exist.
            lstUpgrade.Add(new DBDefinition() { Name = "IndexAktionenProduktVerknuepfung", CommandAlter = @"
CREATE INDEX I_AktionenProduktVerknuepfung_ZuAktionenSession_Id ON dbo.AktionenProduktVerknuepfung (  ZuAktionenSession_Id  )
      " });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
