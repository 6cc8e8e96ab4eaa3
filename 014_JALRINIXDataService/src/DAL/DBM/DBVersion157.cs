using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region umbenannnte Dokumentenzuordnungen und Dokument

    /// <summary>
    /// - Tabelle DokumentZuordnung in Beleg umbenennen
    /// - Spalte Id von DokumentZuordnungNr in Id umbenennen
    /// - Spalte DokumentZuordnungNr von Dokument in BelegId umbenennen.
    /// - Primary Key Constraint von PK_dbo_DokumentZuordnung in PK_dbo_Beleg umbenennen
    /// - Foreign Key Constraint von FK_Dok_DokumentZuordnungNr in FK_Dok_BelegId umbenennen
    /// - IstQueue Spalte löschen
    /// - ReorgFlag Spalte löschen
    /// 
    /// Einheitliche Namen in der Datenbank. Suchen auf der Zuodnungsnummer oder ZuordId kann entfallen.
    /// Suchparameter sind immer die DokumentId oder BelegId unabhängig von den Stellen im Dünnclient oder Dicken Client
    /// die nur für die Anzeige relevant sind. Also Rechnung, Packzettel, Lieferschein, Rechnung+Lieferschein, Packzettel+Lieferschein in der Dokumentenliste.
    /// Tageslieferschein und Retoure kann ermittelt werden anhand Unternr_Id
    /// </summary>
    public class DBVersion157 : DBVersionBase, IDBVersionInit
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
            // The schema-qualified path still uses the old table name, so this must run before the
            // table rename below.
            lstUpgrade.Add(new DBDefinition() { Name = "RenameDokZuordPK", CommandAlter = @"
EXEC sp_rename 'dbo.DokumentZuordnung.PK_dbo_DokumentZuordnung', 'PK_dbo_Beleg'
" });

            // Constraints are renamed as schema objects, so the table name is not part of the
            // path.
            lstUpgrade.Add(new DBDefinition() { Name = "RenameDokZuordFK", CommandAlter = @"
EXEC sp_rename 'dbo.FK_Dok_DokumentZuordnungNr', 'FK_Dok_BelegId'
" });

            // Also uses the old table path, so it must come before the table is renamed.
            lstUpgrade.Add(new DBDefinition() { Name = "RenameDokZuordId", CommandAlter = @"
EXEC sp_rename 'dbo.DokumentZuordnung.DokumentZuordnungNr', 'Id'
" });

            // Every later step that names Beleg depends on this rename.
            lstUpgrade.Add(new DBDefinition() { Name = "RenameDokZuordToBeleg", CommandAlter = @"
EXEC sp_rename 'dbo.DokumentZuordnung', 'Beleg'
" });

            // Dokument keeps its name; only its column is renamed. The FK constraint renamed above
            // still points at the renamed table.
            lstUpgrade.Add(new DBDefinition() { Name = "RenameDokumentBeleg", CommandAlter = @"
EXEC sp_rename 'dbo.Dokument.DokumentZuordnungNr', 'BelegId'
" });

            // Uses the new table name, so it must follow the rename. Dropping the column deletes
            // its data.
            lstUpgrade.Add(new DBDefinition() { Name = "DropBelegIstQueue", CommandAlter = @"
ALTER TABLE [dbo].[Beleg] DROP COLUMN [IstQueue]
" });

            lstUpgrade.Add(new DBDefinition() { Name = "DropBelegIstQueue", CommandAlter = @"
ALTER TABLE [dbo].[Beleg] DROP COLUMN [ReorgFlag]
" });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
