
/*
 * Blanks the Kunde column of ArtikelNachfrage rows for some Rueckstand sessions; the definition
 * goes into lstCreates and carries only a CommandUpdate.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion140 : DBVersionBase, IDBVersionInit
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
            // Rows are reached through RueckstandKopf to RueckstandSession, and only those whose
            // session Status is 1 or 2 get Kunde set to an empty string; other rows keep their
            // value.
            lstCreates.Add(new DBDefinition
            {
                Name = "ArtikelNachfrage",
                CommandUpdate = @"
        UPDATE ArtikelNachfrage 
SET Kunde = ''
FROM ArtikelNachfrage an 
INNER JOIN RueckstandKopf rk ON an.Kopf_Id = rk.Id 
INNER JOIN RueckstandSession rs ON rk.ZuRueckstandSession_Id = rs.Id 
WHERE rs.Status IN (1,2);
        "
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
