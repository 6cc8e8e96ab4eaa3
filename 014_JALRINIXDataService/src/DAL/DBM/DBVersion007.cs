/*
 * Registers version 7: a stored procedure wrapping an exclusive application lock, four
 * nonclustered indexes on columns of the earlier schema, and the stamp setting Versionsnummer to
 * 7. The procedure goes into lstProcs with its drop text, the indexes into lstUpgrade and the
 * stamp into lstPostUpgrade.
 */
using JALRINIX.DataService.DAL.DBM;
using QUAVABEX.Logging;
using System.Windows.Forms;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion007 : DBVersionBase, IDBVersionInit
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
      DBDefinition definition = null;

      definition = new DBDefinition();
      definition.Name = "spQUAVABEXLock";
      definition.CommandCreate = "";
      // spQUAVABEXLock asks sp_getapplock for an exclusive lock on @name, waits at most 250 ms,
      // and returns the return code in @result. A code of 0 or 1 means granted, and a negative
      // code means not granted, for example -1 on timeout. With the default lock owner the lock
      // belongs to the caller's transaction and is released when that transaction ends.
      definition.CommandCreate += "CREATE PROCEDURE spQUAVABEXLock(@name nvarchar(250), @result int OUTPUT)\r\n" +
                                  "AS\r\n" +
                                  "BEGIN\r\n" +
                                  "\tSELECT TOP 1 object_id FROM sys.tables -- zum Öffnen der Transaktion nötig\r\n" +
                                  "\r\n" +
                                  "\tDECLARE @temp int\r\n" +
                                  "\texec @temp = sp_getapplock @name, 'Exclusive', @LockTimeout=250\r\n" +
                                  "\tSET @result = @temp\r\n" +
                                  "END";
      definition.CommandDrop = "";
      definition.CommandDrop += "IF EXISTS(SELECT * FROM sys.procedures where name = 'spQUAVABEXLock')\r\n";
      definition.CommandDrop += "DROP PROCEDURE spQUAVABEXLock\r\n";

      lstProcs.Add(definition);

      definition = new DBDefinition();
      definition.Name = "indAlphaschein_Belegnummer";
      definition.CommandCreate = "";
      definition.CommandCreate += "CREATE INDEX indAlphaschein_Belegnummer ON Alphaschein(Belegnummer)";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "indDokumentZuordnung_OblezaDokumentNr";
      definition.CommandCreate = "";
      definition.CommandCreate += "CREATE INDEX indDokumentZuordnung_OblezaDokumentNr ON DokumentZuordnung(OblezaDokumentNr)";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "indDokumentDBInfo_Name";
      definition.CommandCreate = "";
      // DokumentDBInfo.Name is the column spUpdateDokDB filters on when it writes back a yearly
      // database's version.
      definition.CommandCreate += "CREATE INDEX indDokumentDBInfo_Name ON DokumentDBInfo(Name)";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "indOblezaDokument_Keys";
      definition.CommandCreate = "";
      // Column order matters here: lookups that filter on ArchiveDocumentId, alone or together
      // with the following columns, can use this index.
      definition.CommandCreate += "CREATE INDEX indOblezaDokument_Keys ON OblezaDokument(ArchiveDocumentId, ArchiveDocumentTyp, ArchiveId)";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 7\r\n";

      lstPostUpgrade.Add(definition);
    } 
    
  }
} /* namespace */
