/*
 * Builds the database upgrade to version 161, which moves the link to an OblezaDokument from the
 * Beleg table onto each Dokument row and cleans up the Beleg data around it. InitUpgrade appends
 * sixteen named SQL steps to lstUpgrade, and their order matters: columns are added or relaxed
 * first, then data is copied, duplicate Beleg rows are merged and removed, and only then is the
 * old column dropped. Later deletions remove Beleg rows of certain types and OblezaDokument rows
 * that nothing references any more. The other Init methods contribute nothing to this version.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Fills the IDBVersionInit contract; only InitUpgrade has any content.
    /// </summary>
    public class DBVersion161 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Version 161 adds no triggers, views, tables or procedures, so this method and the next
        /// three are empty.
        /// </summary>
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
        #region InitUpgrade        
        /// <summary>
        /// Appends the steps 161S01 to 161S16 in order; each step names its prerequisites below, so
        /// reordering or removing one can break a later step.
        /// </summary>
        public void InitUpgrade()
        {
            // The new column is nullable so existing Dokument rows stay valid; its foreign key
            // means that later, in 161S14, only OblezaDokument rows no longer referenced can be
            // deleted.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S01",
                CommandAlter = @"
ALTER TABLE JALRINIX.dbo.Dokument ADD OblezaDokument_Id INT NULL
CONSTRAINT FK_Dokument_OblezaDokument_Id FOREIGN KEY ([OblezaDokument_Id]) REFERENCES [OblezaDokument]([Id]);"
            });

            // Relaxed to NULL because the insert branch of 161S05 writes NULL into this column.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S02",
                CommandAlter = "ALTER TABLE JALRINIX.dbo.Dokument ALTER COLUMN DokumentDBInfoNr INT NULL;"
            });
            // Same reason as 161S02: the placeholder rows inserted by 161S05 carry NULL here.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S03",
                CommandAlter = "ALTER TABLE JALRINIX.dbo.Dokument ALTER COLUMN DokumentdatenId INT NULL;"
            });
            // Later steps (161S05 to 161S07, 161S12) use the new name Beleg_Id, so this rename
            // must come before them.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S04",
                CommandAlter = @"EXEC JALRINIX.sys.sp_rename N'JALRINIX.dbo.Dokument.BelegId', N'Beleg_Id', 'COLUMN';"
            });
            // Copies each Beleg link onto the document table. Matching is by DokumentNr: a matched
            // document gets the link, and any unmatched source row inserts a placeholder PDF
            // document for that Beleg. This depends on the new column from 161S01, the nullable
            // columns from 161S02 and 161S03, and the renamed Beleg_Id from 161S04.
            // Beleg.OblezaDokument_Id must still exist, so this must run before 161S11.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S05",
                CommandAlter = @"
MERGE Dokument AS T
USING (
 SELECT d.*,
  b.Id BelegBelegId,
  b.OblezaDokument_Id BelegOblezaDokumentId
 FROM Beleg b
 LEFT JOIN Dokument d ON d.Beleg_Id = b.Id
 WHERE b.OblezaDokument_Id IS NOT NULL
 ) AS S
 ON T.DokumentNr = S.DokumentNr
WHEN MATCHED
 THEN
  UPDATE
  SET T.OblezaDokument_Id = S.BelegOblezaDokumentId
WHEN NOT MATCHED
 THEN
  INSERT (
   Beleg_Id,
   Typ,
   Zeitpunkt,
   Seiten,
   Rotation,
   IstGeloescht,
   IstDemo,
   ReorgFlag,
   DokumentDBInfoNr,
   DokumentdatenId,
   IstEigen,
   SortOrder,
   Name,
   OblezaDokument_Id
   )
  VALUES (
   S.BelegBelegId,
   'PDF',
   CURRENT_TIMESTAMP,
   0,
   0,
   0,
   0,
   0,
   NULL,
   NULL,
   0,
   0,
   NULL,
   S.BelegOblezaDokumentId
   );
"
            });

            // Finds Beleg rows that share the same non-null Alphaschein, Agenda, Gutschrift,
            // Rechnung, Tageslieferschein, Rueckruf, Evidenz or FibuExport id, and points all
            // their documents at the lowest Beleg id of the group. The minimum is taken only over
            // Beleg rows that have documents: with Beleg 5, 7 and 9 all on Rechnung_Id 42 and
            // documents on 7 and 9 only, both documents get Beleg_Id 7.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S06",
                CommandAlter = @"
WITH eT
AS (
 SELECT d.*,
  BelegDoppelt.BelegTyp,
  BelegDoppelt.DoppelteId
 FROM Dokument d
 INNER JOIN (
  SELECT 'Alphaschein' BelegTyp,
   b.Id,
   b.Alphaschein_Id DoppelteId
  FROM Beleg b
  WHERE Alphaschein_Id IN (
    SELECT b.Alphaschein_Id
    FROM Beleg b
    WHERE b.Alphaschein_Id IS NOT NULL
    GROUP BY b.Alphaschein_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'Agenda',
   b.Id,
   b.Agenda_Id
  FROM Beleg b
  WHERE Agenda_Id IN (
    SELECT b.Agenda_Id
    FROM Beleg b
    WHERE b.Agenda_Id IS NOT NULL
    GROUP BY b.Agenda_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'Gutschrift',
   b.Id,
   b.Gutschrift_Id
  FROM Beleg b
  WHERE Gutschrift_Id IN (
    SELECT b.Gutschrift_Id
    FROM Beleg b
    WHERE b.Gutschrift_Id IS NOT NULL
    GROUP BY b.Gutschrift_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'Rechnung',
   b.Id,
   b.Rechnung_Id
  FROM Beleg b
  WHERE Rechnung_Id IN (
    SELECT b.Rechnung_Id
    FROM Beleg b
    WHERE b.Rechnung_Id IS NOT NULL
    GROUP BY b.Rechnung_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'Tageslieferschein',
   b.Id,
   b.Tageslieferschein_Id
  FROM Beleg b
  WHERE Tageslieferschein_Id IN (
    SELECT b.Tageslieferschein_Id
    FROM Beleg b
    WHERE b.Tageslieferschein_Id IS NOT NULL
    GROUP BY b.Tageslieferschein_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'Rueckruf',
   b.Id,
   b.Rueckruf_Id
  FROM Beleg b
  WHERE Rueckruf_Id IN (
    SELECT b.Rueckruf_Id
    FROM Beleg b
    WHERE b.Rueckruf_Id IS NOT NULL
    GROUP BY b.Rueckruf_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'Evidenz',
   b.Id,
   b.Evidenz_Id
  FROM Beleg b
  WHERE Evidenz_Id IN (
    SELECT b.Evidenz_Id
    FROM Beleg b
    WHERE b.Evidenz_Id IS NOT NULL
    GROUP BY b.Evidenz_Id
    HAVING COUNT(*) > 1
    )  
  UNION  
  SELECT 'FibuExport',
   b.Id,
   b.FibuExport_Id
  FROM Beleg b
  WHERE FibuExport_Id IN (
    SELECT b.FibuExport_Id
    FROM Beleg b
    WHERE b.FibuExport_Id IS NOT NULL
    GROUP BY b.FibuExport_Id
    HAVING COUNT(*) > 1
    )
  ) BelegDoppelt ON d.Beleg_Id = BelegDoppelt.Id
 )
MERGE eT AS T
USING (
 SELECT min(Beleg_Id) MinBelegId,
  BelegTyp,
  DoppelteId
 FROM eT
 GROUP BY BelegTyp,
  DoppelteId
 ) AS S
 ON (
   T.BelegTyp = S.BelegTyp
   AND T.DoppelteId = S.DoppelteId
   )
WHEN MATCHED
 THEN
  UPDATE
  SET T.Beleg_Id = S.MinBelegId;
"
            });

            // Deletes the duplicate Beleg rows from the same groups that no Dokument references.
            // It relies on 161S06 having moved their documents first; in the example there, Beleg
            // 5 and 9 are deleted and 7 stays.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S07",
                CommandAlter = @"
DELETE
FROM Beleg
WHERE Id IN (
  SELECT Id
  FROM (
   SELECT 'Alphaschein' BelegTyp,
    b.Id,
    b.Alphaschein_Id DoppelteId
   FROM Beleg b
   WHERE Alphaschein_Id IN (
     SELECT b.Alphaschein_Id
     FROM Beleg b
     WHERE b.Alphaschein_Id IS NOT NULL
     GROUP BY b.Alphaschein_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'Agenda',
    b.Id,
    b.Agenda_Id
   FROM Beleg b
   WHERE Agenda_Id IN (
     SELECT b.Agenda_Id
     FROM Beleg b
     WHERE b.Agenda_Id IS NOT NULL
     GROUP BY b.Agenda_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'Gutschrift',
    b.Id,
    b.Gutschrift_Id
   FROM Beleg b
   WHERE Gutschrift_Id IN (
     SELECT b.Gutschrift_Id
     FROM Beleg b
     WHERE b.Gutschrift_Id IS NOT NULL
     GROUP BY b.Gutschrift_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'Rechnung',
    b.Id,
    b.Rechnung_Id
   FROM Beleg b
   WHERE Rechnung_Id IN (
     SELECT b.Rechnung_Id
     FROM Beleg b
     WHERE b.Rechnung_Id IS NOT NULL
     GROUP BY b.Rechnung_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'Tageslieferschein',
    b.Id,
    b.Tageslieferschein_Id
   FROM Beleg b
   WHERE Tageslieferschein_Id IN (
     SELECT b.Tageslieferschein_Id
     FROM Beleg b
     WHERE b.Tageslieferschein_Id IS NOT NULL
     GROUP BY b.Tageslieferschein_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'Rueckruf',
    b.Id,
    b.Rueckruf_Id
   FROM Beleg b
   WHERE Rueckruf_Id IN (
     SELECT b.Rueckruf_Id
     FROM Beleg b
     WHERE b.Rueckruf_Id IS NOT NULL
     GROUP BY b.Rueckruf_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'Evidenz',
    b.Id,
    b.Evidenz_Id
   FROM Beleg b
   WHERE Evidenz_Id IN (
     SELECT b.Evidenz_Id
     FROM Beleg b
     WHERE b.Evidenz_Id IS NOT NULL
     GROUP BY b.Evidenz_Id
     HAVING COUNT(*) > 1
     )   
   UNION   
   SELECT 'FibuExport',
    b.Id,
    b.FibuExport_Id
   FROM Beleg b
   WHERE FibuExport_Id IN (
     SELECT b.FibuExport_Id
     FROM Beleg b
     WHERE b.FibuExport_Id IS NOT NULL
     GROUP BY b.FibuExport_Id
     HAVING COUNT(*) > 1
     )
   ) basis
  WHERE NOT EXISTS (
    SELECT 1
    FROM Dokument d
    WHERE d.Beleg_Id = basis.Id
    )
  );
"
            });
            // Runs after 161S05 has copied the links onto Dokument and before the foreign key and
            // column on Beleg are dropped in 161S10 and 161S11.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S08",
                CommandAlter = @"
UPDATE Beleg SET OblezaDokument_Id = NULL 
WHERE OblezaDokument_Id IS NOT NULL
AND EXISTS (
  SELECT 1
  FROM Dokument
  WHERE Dokument.OblezaDokument_Id = OblezaDokument_Id 
);
"
            });
            // The index and the foreign key on Beleg.OblezaDokument_Id are removed first, because
            // SQL Server will not drop a column that they still depend on.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S09",
                CommandAlter = @"DROP INDEX indDokumentZuordnung_OblezaDokumentNr ON JALRINIX.dbo.Beleg;"
            });

            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S10",
                CommandAlter = @"ALTER TABLE JALRINIX.dbo.Beleg DROP CONSTRAINT FK_DokZuord_OblezaDokumentNr;"
            });

            // From here on, the only reference to OblezaDokument is Dokument.OblezaDokument_Id.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S11",
                CommandAlter = @"ALTER TABLE JALRINIX.dbo.Beleg DROP COLUMN OblezaDokument_Id;"
            });

            // Removes the documents of Beleg rows tied to a Tageslieferschein of Typ 3 or 5 or a
            // Gutschrift of Typ 3 or 4. This runs before 161S13 so no document is left pointing at
            // a deleted Beleg.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S12",
                CommandAlter = @"
DELETE
FROM Dokument
WHERE Beleg_Id IN (
  SELECT b.Id
  FROM Beleg b
  INNER JOIN Tageslieferschein t ON b.Tageslieferschein_Id = t.id
  WHERE t.Typ IN (3, 5)  
  UNION  
  SELECT b.Id
  FROM Beleg b
  INNER JOIN Gutschrift g ON b.Gutschrift_Id = g.Id
  WHERE g.Typ IN (3, 4)
  );
"
            });
            // Deletes the same Beleg selection as 161S12; the two queries must stay identical or
            // documents and Beleg rows get out of step.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S13",
                CommandAlter = @"
DELETE
FROM Beleg
WHERE Id IN (
  SELECT b.Id
  FROM Beleg b
  INNER JOIN Tageslieferschein t ON b.Tageslieferschein_Id = t.id
  WHERE t.Typ IN (3, 5)  
  UNION  
  SELECT b.Id
  FROM Beleg b
  INNER JOIN Gutschrift g ON b.Gutschrift_Id = g.Id
  WHERE g.Typ IN (3, 4)
  );
"
            });
            // Deletes OblezaDokument rows that no Dokument references, including those whose
            // documents 161S12 just removed. Because Beleg lost its column in 161S11, Dokument is
            // the only link checked here.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S14",
                CommandAlter = @"
DELETE
FROM OblezaDokument
WHERE NOT EXISTS (
  SELECT 1
  FROM Dokument d
  WHERE d.OblezaDokument_id = OblezaDokument.Id
  );
"
            });
            // For Typ 1 only, sets the header Menge to the sum of its positions: positions of 2
            // and 3 give 5. A header with no positions gets NULL, because SUM over no rows is
            // NULL.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S15",
                CommandAlter = @"
UPDATE Alphaschein
SET Menge = (
  SELECT SUM(Menge)
  FROM AlphascheinPosition
  WHERE Kopf_Id = Alphaschein.Id
  )
WHERE Typ = 1
"
            });
            // Indexes the column added in 161S01; it is created last, after all the data changes.
            lstUpgrade.Add(new DBDefinition()
            {
                Name = "161S16",
                CommandAlter = "CREATE INDEX Dokument_OblezaDokument_Id_IDX ON JALRINIX.dbo.Dokument (OblezaDokument_Id);"
            });
            // Called once, after the last step has been appended.
            PostUpgradeUpdateDBVersion();
        }
        #endregion //InitUpgrade 
    }
}
