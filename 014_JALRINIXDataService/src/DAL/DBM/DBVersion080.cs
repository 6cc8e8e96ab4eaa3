/*
 * Creates ArtikelNachfrage, whose rows point at RueckstandKopf through Kopf_Id, in a single
 * CommandCreate definition.
 */
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion080 : DBVersionBase, IDBVersionInit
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
            // Menge is required, while the other data columns may be NULL. The foreign key is
            // added by a separate ALTER after the CREATE. RueckstandKopf must already exist, as
            // created in DBVersion075.
            lstCreates.Add(new DBDefinition() {
                Name = "ArtikelNachfrage",
                CommandCreate = @"
CREATE TABLE [ArtikelNachfrage] ([Id] Int IDENTITY NOT NULL,
  [Datum] DateTime,
  [Menge] Decimal(15, 2) NOT NULL,
  [Kunde] NVarChar(40),
  [Bemerkung] NVarChar(40),
  [Kopf_Id] Int,
  Primary Key ([Id]),
)
  ALTER TABLE [ArtikelNachfrage] ADD CONSTRAINT FK_ArtNachfrage_RKopf FOREIGN KEY ([Kopf_Id]) REFERENCES [RueckstandKopf]([Id])
"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
