/*
 * Gives Wareneingang a RekoLieferant_Id referencing ArchiveNode and a LieferantenName, then
 * assigns existing rows. Unmatched direct orders older than a day go to the Papierkorb node, and
 * matched receipts go to the RekoLieferant of their matched Alphaschein. Both assignments only
 * touch rows still NULL, so the second never overwrites the first.
 */
using JALRINIX.Common.Services.Impl;

namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion171 : DBVersionBase, IDBVersionInit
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
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Wareneingang für Lieferant erweitern",
                CommandAlter = @"
ALTER TABLE [Wareneingang] ADD
[RekoLieferant_Id] Int
  CONSTRAINT FK_Wareneingang_RekoLieferant_Id FOREIGN KEY ([RekoLieferant_Id]) REFERENCES [ArchiveNode]([Id]),
[LieferantenName] NVarChar(255)
      "
            });

            // If no ArchiveNode has the interpolated SystemGuid, the subquery yields NULL and the
            // rows stay unassigned. A receipt qualifies only if none of its positions has a match
            // to an Alphaschein or AlphascheinPosition. Under the minute comparison, 1441 minutes
            // qualifies and exactly 1440 does not.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alte unbenutzte Wareneingang von Direktlieferanten in den Papierkorb verschieben.",
                CommandAlter = $@"
UPDATE w SET w.RekoLieferant_Id = (SELECT Id FROM ArchiveNode WHERE SystemGuid = '{ArchiveTreeService.PapierkorbGuid}')
FROM Wareneingang w
WHERE w.IstDirektbestellung = 1 AND RekoLieferant_Id IS NULL
  AND DATEDIFF(minute, w.WawiBearbeitetAm, GETDATE()) > 24 * 60 -- DateDiff liefer wie of die Stunde weiterspringt, daher Minuten vergleichen um Grenzfälle zu vermeiden.
  AND NOT EXISTS (
    SELECT *
    FROM WareneingangPosition wep
      INNER JOIN AlphascheinMatch am ON am.WareneingangPosition_Id = wep.Id
    WHERE wep.Kopf_Id = w.Id
      AND (am.Alphaschein_Id IS NOT NULL OR  am.AlphascheinPosition_Id IS NOT NULL)
  )
;
      ",
            });
            
            // A match reaches its Alphaschein either directly or through the AlphascheinPosition's
            // Kopf_Id. MAX picks one supplier when several differ, so 7 and 9 give 9. Receipts
            // with no such match are absent from the source and keep NULL.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alte benutzte Wareneingänge (GH UND Direktlieferanten) zum gematchten Lieferanten verschieben.",
                CommandAlter = @"
MERGE INTO Wareneingang AS wu
USING
(
  SELECT w.ID, MAX(a.RekoLieferant_Id) AS RekoLieferant_Id
  FROM Wareneingang w
    INNER JOIN WareneingangPosition wep ON wep.Kopf_Id = w.Id
    INNER JOIN AlphascheinMatch am ON am.WareneingangPosition_Id = wep.Id
    LEFT JOIN AlphascheinPosition ap ON am.AlphascheinPosition_Id = ap.Id
    INNER JOIN Alphaschein a ON ap.Kopf_Id = a.Id OR am.Alphaschein_Id = a.Id
  WHERE w.RekoLieferant_Id IS NULL
  GROUP BY w.Id
) AS wo
ON wu.Id = wo.Id
WHEN MATCHED
  THEN UPDATE SET wu.RekoLieferant_Id = wo.RekoLieferant_Id
;"
            });

            // partialMatchedWe picks direct orders having both a match to an Alphaschein or
            // AlphascheinPosition and a match row with neither set. Only the latter rows are
            // deleted, so real matches stay.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Für Wareneingänge von Direktlieferanten, welche teilweise gematcht sind, die ungematchten Positionen fürs Matching verstecken.",
                CommandAlter = @"
WITH partialMatchedWe
AS
(
SELECT *
FROM Wareneingang w
WHERE w.IstDirektbestellung = 1
  -- und wo es Wareneingangspositionen gibt, welche zu einem Alphaschein oder Alphascheinposition gematched sind.
  AND EXISTS (
    SELECT *
    FROM WareneingangPosition wep
      INNER JOIN AlphascheinMatch am ON am.WareneingangPosition_Id = wep.Id
    WHERE wep.Kopf_Id = w.Id
      AND (am.Alphaschein_Id IS NOT NULL OR am.AlphascheinPosition_Id IS NOT NULL)
  )
  -- und wo es Wareneingangspositionen ganz ohne Matching gibt
  AND EXISTS (
    SELECT *
    FROM WareneingangPosition wep
      INNER JOIN AlphascheinMatch am ON am.WareneingangPosition_Id = wep.Id
    WHERE wep.Kopf_Id = w.Id
      AND (am.Alphaschein_Id IS NULL AND  am.AlphascheinPosition_Id IS NULL)
  )
)
MERGE INTO AlphascheinMatch AS am
USING
(
  SELECT wep.ID
  FROM WareneingangPosition wep
    INNER JOIN partialMatchedWe ON wep.Kopf_Id = partialMatchedWe.Id
) AS partialMatchedWeWepos
ON am.WareneingangPosition_Id = partialMatchedWeWepos.Id
WHEN MATCHED AND am.Alphaschein_Id IS NULL AND  am.AlphascheinPosition_Id IS NULL
  THEN DELETE
;"
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
