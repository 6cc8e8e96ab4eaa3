/*
 * Registers version 8: four foreign keys linking the document tables created by DBVersion006, plus
 * the stamp setting Versionsnummer to 8. Each REFERENCES clause names only the table, so the key
 * points at that table's primary key.
 */
using JALRINIX.DataService.DAL.DBM;
using QUAVABEX.Logging;
using System.Windows.Forms;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion008 : DBVersionBase, IDBVersionInit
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
      definition.Name = "DokumentZuordnung.FK_DokZuord_OblezaDokumentNr";
      definition.CommandCreate = "";
      // ADD CONSTRAINT checks existing rows by default, so this step fails if any
      // DokumentZuordnung row holds an OblezaDokumentNr without a matching OblezaDokument. NULL
      // values are not checked.
      definition.CommandCreate += "ALTER TABLE DokumentZuordnung ADD CONSTRAINT FK_DokZuord_OblezaDokumentNr FOREIGN KEY (OblezaDokumentNr) REFERENCES OblezaDokument";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "DokumentZuordnung.FK_DokZuord_AlphascheinNr";
      definition.CommandCreate = "";
      definition.CommandCreate += "ALTER TABLE DokumentZuordnung ADD CONSTRAINT FK_DokZuord_AlphascheinNr FOREIGN KEY (AlphascheinNr) REFERENCES Alphaschein";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "Dokument.FK_Dok_DokumentZuordnungNr";
      definition.CommandCreate = "";
      definition.CommandCreate += "ALTER TABLE Dokument ADD CONSTRAINT FK_Dok_DokumentZuordnungNr FOREIGN KEY (DokumentZuordnungNr) REFERENCES DokumentZuordnung";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "Dokument.FK_Dok_DokumentDBInfo";
      definition.CommandCreate = "";
      // Ties each document to the DokumentDBInfo row of its yearly database; deleting such a row
      // while documents still refer to it is then rejected.
      definition.CommandCreate += "ALTER TABLE Dokument ADD CONSTRAINT FK_Dok_DokumentDBInfo FOREIGN KEY (DokumentDBInfoNr) REFERENCES DokumentDBInfo";

      lstUpgrade.Add(definition);

      definition = new DBDefinition();
      definition.Name = "DBVersion";
      definition.CommandCreate = "";
      definition.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 8\r\n";

      lstPostUpgrade.Add(definition);
    } 
    
  }
} /* namespace */
