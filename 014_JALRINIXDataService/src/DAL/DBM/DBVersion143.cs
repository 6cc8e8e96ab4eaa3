
/*
 * Empties the Aktionen data and then ties Mischgruppe, KontraktPosition, Kondition,
 * KonditionStaffel and Agenda to AktionenSession through new foreign key columns. Ten data steps
 * come first as CommandUpdate entries, deleting rows or clearing a reference, followed by five
 * CommandAlter steps that add nullable ZuAktionenSession_Id columns. All fifteen entries go into
 * lstUpgrade in this order, so the deletes are queued ahead of the column additions. Of the tables
 * touched, Agenda alone keeps its rows; only its KontraktPosition link is cleared.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion143 : DBVersionBase, IDBVersionInit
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
            // Absatzstatistik, AktionenBestellInfo and SubstituendenSession each hold a foreign
            // key to AktionenSession, so they are emptied before AktionenSession is deleted at the
            // end.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete Absatzstatistik",
                CommandUpdate = @"
          DELETE FROM [Absatzstatistik];"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete AktionenBestellInfo",
                CommandUpdate = @"
          DELETE FROM [AktionenBestellInfo];"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete SubstituendenSession",
                CommandUpdate = @"
          DELETE FROM [SubstituendenSession];"
            });
            // Deletes run in the order they are queued; keep that order when adding steps, since a
            // row still referenced through a foreign key cannot be deleted.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete KonditionStaffel",
                CommandUpdate = @"
          DELETE FROM [KonditionStaffel];"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete Kondition",
                CommandUpdate = @"
          DELETE FROM [Kondition];"
            });
            // FK_Agenda_ZuKP_Id points to KontraktPosition, so Agenda references are set to NULL
            // here before KontraktPosition is emptied, while the Agenda rows themselves stay.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Update Agenda",
                CommandUpdate = @"
          UPDATE [Agenda] set [ZuKP_Id] = null where [ZuKP_Id] is not null;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete KontraktPosition",
                CommandUpdate = @"
          DELETE FROM [KontraktPosition];"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete Mischgruppe",
                CommandUpdate = @"
          DELETE FROM [Mischgruppe];"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete Kontrakt",
                CommandUpdate = @"
          DELETE FROM [Kontrakt];"
            });
            // AktionenSession goes last, after every table here that already has a foreign key to
            // it has been emptied.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Delete AktionenSession",
                CommandUpdate = @"
          DELETE FROM [AktionenSession];"
            });
            // The new columns are nullable without defaults, so they can be added without
            // supplying values, and the Agenda rows kept above get NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "MG_ZuAktionenSession",
                CommandAlter = @"
          ALTER TABLE [Mischgruppe] ADD 
          [ZuAktionenSession_Id] Int,
          CONSTRAINT FK_Mischgruppe_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id]);"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "KP_ZuAktionenSession",
                CommandAlter = @"
          ALTER TABLE [KontraktPosition] ADD 
          [ZuAktionenSession_Id] Int,
          CONSTRAINT FK_KontraktPosition_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id]);"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kond_ZuAktionenSession",
                CommandAlter = @"
          ALTER TABLE [Kondition] ADD 
          [ZuAktionenSession_Id] Int,
          CONSTRAINT FK_Kondition_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id]);"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "KondStaffel_ZuAktionenSession",
                CommandAlter = @"
          ALTER TABLE [KonditionStaffel] ADD 
          [ZuAktionenSession_Id] Int,
          CONSTRAINT FK_KonditionStaffel_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id]);"
            });
            // Agenda's column is added last; its existing rows start with no session.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Agenda_ZuAktionenSession",
                CommandAlter = @"
          ALTER TABLE [Agenda] ADD 
          [ZuAktionenSession_Id] Int,
          CONSTRAINT FK_Agenda_ZuAktionenSession_Id FOREIGN KEY ([ZuAktionenSession_Id]) REFERENCES [AktionenSession]([Id]);"
            });

            PostUpgradeUpdateDBVersion();
        }
    }
}
