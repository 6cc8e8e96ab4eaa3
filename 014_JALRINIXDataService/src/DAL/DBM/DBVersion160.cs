/*
 * Rewrites expected documents in one SQL batch inside an explicit transaction. Placeholder heads
 * of expected collective invoices and expected daily delivery notes are replaced by new heads, one
 * per document number found on their positions. The positions are re-pointed before the old
 * placeholders are deleted.
 */
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region TransformErwTlRe

    /// <summary>
    /// - UPDATE Statement anpassen, das den Fehler beim erwarteten TL und ERW_RE ausbügelt
    /// </summary>
    public class DBVersion160 : DBVersionBase, IDBVersionInit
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
            // Each block has three steps. INSERT builds Typ 0 heads from position data, with UNION
            // or DISTINCT dropping duplicate rows. MERGE then moves each position to the Typ 0
            // head whose Belegnummer equals its own. DELETE removes heads whose number starts with
            // ERWR or ERWTL, matched case-insensitively through UPPER. For example, old head
            // erwr-7 with positions TL-1 and GS-2 yields new heads TL-1 and GS-2, each with Wert 0
            // and erwr-7's Vertriebsweg_Id. The positions get those Kopf_Id values, and then
            // erwr-7 is deleted. Re-pointing must come before the delete, or positions would still
            // reference the removed head.
            lstUpgrade.Add(new DBDefinition() { Name = "TransformErwTlRe", CommandAlter = @"
BEGIN TRANSACTION

-- ERWARTETE SAMMELRECHNUNG

-- Erwartete Rechnungsköpfe für alle bisherigen Positionen anlegen
INSERT INTO Rechnung (Typ, Belegnummer, Belegdatum, RekoLieferant_Id, Wert, Vertriebsweg_Id)
(
SELECT 0, t.Belegnummer, t.Belegdatum, t.RekoLieferant_Id, 0, r.Vertriebsweg_Id
FROM Rechnung r
JOIN Tageslieferschein t on t.Kopf_Id = r.id 
WHERE r.Typ = 0
AND UPPER(r.Belegnummer) LIKE 'ERWR%'
UNION
SELECT 0, g.Belegnummer, g.Belegdatum, g.RekoLieferant_Id, 0, r.Vertriebsweg_Id
FROM Rechnung r
JOIN Gutschrift g on g.Kopf_Id = r.id 
WHERE r.Typ = 0
AND UPPER(r.Belegnummer) LIKE 'ERWR%'
);

-- Alle Positinen der erwarteten Rechnungen, welche Tageslieferscheine sind,
-- auf die neuen Köpfe umhängen
WITH eT AS 
(
SELECT t.*
FROM Rechnung r
JOIN Tageslieferschein t on t.Kopf_Id = r.id 
WHERE r.Typ = 0
AND UPPER(r.Belegnummer) LIKE 'ERWR%'
)
MERGE eT AS T
USING (
SELECT r.Id, r.Belegnummer FROM Rechnung r WHERE r.Typ = 0
) AS S
ON (T.Belegnummer = S.Belegnummer)
WHEN MATCHED THEN UPDATE SET T.Kopf_Id = S.ID;

-- Alle Positinen der erwarteten Rechnungen, welche Gutschriften sind,
-- auf die neuen Köpfe umhängen
WITH eT AS 
(
SELECT g.*
FROM Rechnung r
JOIN Gutschrift g on g.Kopf_Id = r.id 
WHERE r.Typ = 0
AND UPPER(r.Belegnummer) LIKE 'ERWR%'
)
MERGE eT AS T
USING (
SELECT r.Id, r.Belegnummer FROM Rechnung r WHERE r.Typ = 0
) AS S
ON (T.Belegnummer = S.Belegnummer)
WHEN MATCHED THEN UPDATE SET T.Kopf_Id = S.ID;

-- Alte Köpfe löschen
DELETE FROM Rechnung WHERE Typ = 0 AND UPPER(Belegnummer) LIKE 'ERWR%'; 


-- ERWARTETER TAGESLIEFERSCHEIN

-- Erwartete Tageslieferscheinköpfe für alle bisherigen Positionen anlegen
INSERT INTO Tageslieferschein (Typ, Belegnummer, Belegdatum, RekoLieferant_Id, Wert, Auftragsart, Vertriebsweg_Id)
(
SELECT DISTINCT 0, a.Belegnummer, a.Belegdatum, a.RekoLieferant_Id, 0, 0, t.Vertriebsweg_Id
FROM Tageslieferschein t
JOIN Alphaschein a on a.Tageslieferschein_Id = t.Id 
WHERE t.Typ = 0
AND UPPER(t.Belegnummer) LIKE 'ERWTL%'
);

-- Positionen auf neue Köpfe umhängen
WITH eT AS 
(
SELECT a.*
FROM Tageslieferschein t
JOIN Alphaschein a on a.Tageslieferschein_Id = t.Id  
WHERE t.Typ = 0
AND UPPER(t.Belegnummer) LIKE 'ERWTL%'
)
MERGE eT AS T
USING (
SELECT tl.Id, tl.Belegnummer FROM Tageslieferschein tl WHERE tl.Typ = 0
) AS S
ON (T.Belegnummer = S.Belegnummer)
WHEN MATCHED THEN UPDATE SET T.Tageslieferschein_Id = S.ID;

-- Alte Köpfe löschen
DELETE FROM Tageslieferschein WHERE Typ = 0 AND UPPER(Belegnummer) LIKE 'ERWTL%'; 

COMMIT;
" });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
