/*
 * Builds the upgrade steps that add the TageslieferscheinMatch and RechnungMatch link tables and
 * fill them from existing rows. Only InitUpgrade does work. It appends DBDefinition entries to
 * lstUpgrade in a fixed order: drop four constraints, create both tables, copy matches into them,
 * check the copied data with RAISERROR, and clear the WertAlreadyUsed flags of positions left
 * without a match. Every step after the table creation reads tables or rows made by an earlier
 * one, so the entries must keep this order.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion164 : DBVersionBase, IDBVersionInit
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
            // Each constraint is dropped by its exact name, and SQL Server rejects DROP CONSTRAINT
            // for a name the table does not have. Once these four are gone, the migrations below
            // can join several rows on one Belegnummer, which is why the checks further down look
            // for positions with more than one match.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Alphaschein drop unique Belegnummer",
                CommandAlter = "ALTER TABLE [Alphaschein] DROP CONSTRAINT UC_Alphaschein_TypBelegnummer"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Tageslieferschein drop unique Belegnummer",
                CommandAlter = "ALTER TABLE [Tageslieferschein] DROP CONSTRAINT TL_Unique"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Gutschrift drop unique Belegnummer",
                CommandAlter = "ALTER TABLE [Gutschrift] DROP CONSTRAINT G_Unique"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Rechnung drop unique Belegnummer",
                CommandAlter = "ALTER TABLE [Rechnung] DROP CONSTRAINT UQ_dbo_Rechnung"
            });

            // One row links a Tageslieferschein to an Alphaschein with a Decimal(15, 2) amount.
            // TageslieferscheinPosition_Id is the only nullable reference and, like
            // Alphaschein_Id, points at Alphaschein.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "TageslieferscheinMatch Table",
                CommandAlter = @"
CREATE TABLE [TageslieferscheinMatch] ([Id] Int IDENTITY NOT NULL,
  [Tageslieferschein_Id] Int NOT NULL,
  [TageslieferscheinPosition_Id] Int,
  [Alphaschein_Id] Int NOT NULL,
  [Wert] Decimal(15, 2) NOT NULL,
  CONSTRAINT PK_TageslieferscheinMatch Primary Key ([Id]),
  CONSTRAINT FK_TageslieferscheinMatch_Tageslieferschein_Id FOREIGN KEY ([Tageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id]),
  CONSTRAINT FK_TageslieferscheinMatch_TageslieferscheinPosition_Id FOREIGN KEY ([TageslieferscheinPosition_Id]) REFERENCES [Alphaschein]([Id]),
  CONSTRAINT FK_TageslieferscheinMatch_Alphaschein_Id FOREIGN KEY ([Alphaschein_Id]) REFERENCES [Alphaschein]([Id])
)
"
            });

            // Each row belongs to one Rechnung and to exactly one of a Tageslieferschein or a
            // Gutschrift. With Tageslieferschein_Id = 5 and Gutschrift_Id NULL the XOR check
            // passes; with both set or both NULL it rejects the row. RechnungPositionTl_Id = 8
            // with Tageslieferschein_Id NULL fails the first implication check.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "RechnungMatch Table",
                CommandAlter = @"
CREATE TABLE [RechnungMatch] ([Id] Int IDENTITY NOT NULL,
  [Rechnung_Id] Int NOT NULL,
  [RechnungPositionTl_Id] Int,
  [Tageslieferschein_Id] Int,
  [RechnungPositionGu_Id] Int,
  [Gutschrift_Id] Int,
  [Wert] Decimal(15, 2) NOT NULL,
  CONSTRAINT PK_RechnungMatch Primary Key ([Id]),
  CONSTRAINT FK_RechnungMatch_Rechnung_Id FOREIGN KEY ([Rechnung_Id]) REFERENCES [Rechnung]([Id]),
  CONSTRAINT FK_RechnungMatch_RechnungPositionGu_Id FOREIGN KEY ([RechnungPositionGu_Id]) REFERENCES [Gutschrift]([Id]),
  CONSTRAINT FK_RechnungMatch_Gutschrift_Id FOREIGN KEY ([Gutschrift_Id]) REFERENCES [Gutschrift]([Id]),
  CONSTRAINT FK_RechnungMatch_RechnungPositionTl_Id FOREIGN KEY ([RechnungPositionTl_Id]) REFERENCES [Tageslieferschein]([Id]),
  CONSTRAINT FK_RechnungMatch_Tageslieferschein_Id FOREIGN KEY ([Tageslieferschein_Id]) REFERENCES [Tageslieferschein]([Id]),
  CONSTRAINT CHK_RechnungMatch_XOR_TL_GU_MatchFk CHECK ((Tageslieferschein_Id IS NOT NULL OR Gutschrift_Id IS NOT NULL) AND (Tageslieferschein_Id IS NULL OR Gutschrift_Id IS NULL)),
  CONSTRAINT CHK_RechnungMatch_TlPos_Implies_TlMatchFk CHECK (NOT (RechnungPositionTl_Id IS NOT NULL) OR Tageslieferschein_Id IS NOT NULL), -- If the position is not null, this implies that the corresponding match is also not null
  CONSTRAINT CHK_RechnungMatch_GuPos_Implies_GuMatchFk CHECK (NOT (RechnungPositionGu_Id IS NOT NULL) OR Gutschrift_Id IS NOT NULL) -- If the position is not null, this implies that the corresponding match is also not null
)
"
            });
            
            // Inserts one row per pair of an Alphaschein ak attached to a non-cancelled
            // Tageslieferschein and a received or manual Alphaschein akm with the same Belegnummer
            // and RekoLieferant_Id; the inner joins drop positions without such a partner. Wert is
            // akm.Wert only while the flag is 0: flag 0 with 12.50 gives 12.50, and flag 1 gives
            // 0. The ORDER BY fixes the order in which identity Ids are assigned.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "TageslieferscheinMatch Migration",
                    CommandAlter =
                        @"
INSERT INTO TageslieferscheinMatch ([Tageslieferschein_Id], [TageslieferscheinPosition_Id], [Alphaschein_Id], [Wert])
  SELECT tl.Id AS Tageslieferschein_Id, ak.Id AS TageslieferscheinPosition_Id, akm.Id AS Alphaschein_Id, (CASE WHEN ak.ReceivedAlphMatchesWertAlreadyUsed = 0 THEN akm.Wert ELSE 0 END) AS Wert
  FROM Tageslieferschein tl
    INNER JOIN Alphaschein ak ON ak.Tageslieferschein_Id = tl.Id
    INNER JOIN Alphaschein akm ON ak.Belegnummer = akm.Belegnummer         
        AND ak.RekoLieferant_Id = akm.RekoLieferant_Id
        AND akm.Typ in (1, 4) -- Received, Manual
  WHERE tl.IsStorno = 0 AND tl.StorniertAm IS NULL
  ORDER BY tl.Id, ak.PosNrSAP
"
                });
            // The first branch fills only the Tl columns and the second only the Gu columns, which
            // matches the XOR check. The second branch also needs at least one Alphaschein
            // pointing at the Gutschrift position. If several do, they yield identical rows, and
            // UNION, unlike UNION ALL, collapses them to one. Belegnummer is carried only for the
            // ORDER BY.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "RechnungMatch Migration",
                    CommandAlter =
                        @"
INSERT INTO RechnungMatch ([Rechnung_Id], [RechnungPositionTl_Id], [Tageslieferschein_Id], [RechnungPositionGu_Id], [Gutschrift_Id], [Wert])
  SELECT [Rechnung_Id], [RechnungPositionTl_Id], [Tageslieferschein_Id], [RechnungPositionGu_Id], [Gutschrift_Id], [Wert]
  FROM
  (
    SELECT r.Id AS Rechnung_Id, tag.Id AS RechnungPositionTl_Id, tagm.Id AS Tageslieferschein_Id, NULL AS [RechnungPositionGu_Id], NULL AS [Gutschrift_Id], (CASE WHEN tag.ReceivedMatchesWertAlreadyUsed = 0 THEN tagm.Wert ELSE 0 END) AS Wert, tag.Belegnummer as Belegnummer
    FROM Rechnung r
    INNER JOIN Tageslieferschein tag ON (r.Id=tag.Kopf_Id AND tag.Typ = 3) -- InvoicePosition
    INNER JOIN Tageslieferschein tagm ON tag.Belegnummer = tagm.Belegnummer         
        AND tag.RekoLieferant_Id = tagm.RekoLieferant_Id
        AND tagm.Typ in (1, 4) -- Received, Manual
    WHERE r.IsStorno = 0 AND r.StorniertAm IS NULL
    
    UNION
    
    SELECT r.Id AS Rechnung_Id, NULL, NULL, g.Id AS RechnungPositionGu_Id, gm.Id AS Gutschrift_Id, (CASE WHEN g.ReceivedMatchesWertAlreadyUsed = 0 THEN gm.Wert ELSE 0 END) AS Wert, g.Belegnummer as Belegnummer
    FROM Rechnung r
    INNER JOIN Gutschrift g ON r.Id=g.Kopf_Id AND g.Typ IN (3,4) -- GutschriftInvoicePosition, LastschriftInvoicePosition
    INNER JOIN Alphaschein a ON g.Id=a.Gutschrift_Id
    INNER JOIN Gutschrift gm ON g.Belegnummer = gm.Belegnummer 
        AND g.RekoLieferant_Id = gm.RekoLieferant_Id
        AND gm.Typ IN (1,2,5,6) -- GutschriftReceived, LastschriftReceived, GutschriftManual, LastschriftManual
    WHERE r.IsStorno = 0 AND r.StorniertAm IS NULL
  ) u
  ORDER BY Rechnung_Id, Belegnummer
"
                });

            // The first three queries raise an error when a position id occurs in more than one
            // match row, which the Belegnummer joins above can produce. The fourth raises one when
            // a linked Gutschrift position has a Typ other than 3 or 4, or is paired with a
            // partner of the wrong kind. Each RAISERROR uses severity 16 and its own state, 2 to
            // 5, to tell which check failed.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "Check the migration",
                    CommandAlter =
                        @"
IF EXISTS (
  SELECT tlm.TageslieferscheinPosition_Id, count(*)
  FROM TageslieferscheinMatch tlm
  WHERE tlm.TageslieferscheinPosition_Id IS NOT NULL
  GROUP BY tlm.TageslieferscheinPosition_Id
  HAVING count(*) > 1
)
  RAISERROR ('Mindestens einer Tageslieferscheinposition wurden zwei oder mehr Alphascheine (Matches) zugeordnet, was nicht passieren sollte.', 16, 2);

IF EXISTS (
  SELECT rm.RechnungPositionTl_Id, count(*)
  FROM RechnungMatch rm
  WHERE rm.RechnungPositionTl_Id IS NOT NULL
  GROUP BY rm.RechnungPositionTl_Id
  HAVING count(*) > 1
)
  RAISERROR ('Mindestens einer Rechnungsposition wurden zwei oder mehr Tageslieferscheine (Matches) zugeordnet, was nicht passieren sollte.', 16, 3);

IF EXISTS (
  SELECT rm.RechnungPositionGu_Id, count(*)
  FROM RechnungMatch rm
  WHERE rm.RechnungPositionGu_Id IS NOT NULL
  GROUP BY rm.RechnungPositionGu_Id
  HAVING count(*) > 1
)
  RAISERROR ('Mindestens einer Rechnungsposition wurden zwei oder mehr Gutschriften (Matches) zugeordnet, was nicht passieren sollte.', 16, 4);

IF EXISTS (
  SELECT *
  FROM RechnungMatch rm
    INNER JOIN Gutschrift g on rm.RechnungPositionGu_Id = g.Id
    INNER JOIN Gutschrift gm on rm.Gutschrift_Id = gm.Id
  WHERE NOT (
    g.Typ in (3, 4)
    AND (NOT(g.Typ = 3) OR gm.Typ in (1, 5)) -- GutschriftInvoicePosition (3) implies GutschriftReceived (1) or GutschriftManual (5)
    AND (NOT(g.Typ = 4) OR gm.Typ in (2, 6)) -- LastschriftInvoicePosition (4) implies LastschriftReceived (2) or LastschriftManual (6)
  )
)
  RAISERROR ('Mindestens einer Rechnungsposition vom Typ Gu/La wurden eine La/Gu (Matches) zugeordnet, was nicht passieren sollte.', 16, 5);


"
                });

            // Must run after the migration, because NOT EXISTS reads the freshly filled
            // TageslieferscheinMatch. Run earlier, it would reset every flagged Typ 2 row.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "TageslieferscheinMatch Alpha-Altdaten bzgl. ReceivedAlphMatchesWertAlreadyUsed richtigstellen.",
                    CommandAlter =
                        @"
UPDATE a SET ReceivedAlphMatchesWertAlreadyUsed = 0
FROM Alphaschein a
WHERE a.Typ = 2 -- InvoicePosition
  AND a.ReceivedAlphMatchesWertAlreadyUsed = 1
  AND NOT EXISTS (SELECT * FROM TageslieferscheinMatch tm WHERE tm.TageslieferscheinPosition_Id = a.Id)
"
                });
            // Same reset for Tageslieferschein positions of Typ 3 with no RechnungMatch row on
            // RechnungPositionTl_Id.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "RechnungMatch TL-Altdaten bzgl. ReceivedMatchesWertAlreadyUsed richtigstellen.",
                    CommandAlter =
                        @"
UPDATE t SET ReceivedMatchesWertAlreadyUsed = 0
FROM Tageslieferschein t
WHERE t.Typ = 3 -- InvoicePosition
  AND t.ReceivedMatchesWertAlreadyUsed = 1
  AND NOT EXISTS (SELECT * FROM RechnungMatch rm WHERE rm.RechnungPositionTl_Id = t.Id)
"
                });
            // Same reset for Gutschrift positions of Typ 3 or 4, checked against
            // RechnungPositionGu_Id.
            lstUpgrade.Add(
                new DBDefinition
                {
                    Name = "RechnungMatch GU/LA-Altdaten bzgl. ReceivedMatchesWertAlreadyUsed richtigstellen.",
                    CommandAlter =
                        @"
UPDATE g SET ReceivedMatchesWertAlreadyUsed = 0
FROM Gutschrift g
WHERE g.Typ in (3,4) -- InvoicePosition
  AND g.ReceivedMatchesWertAlreadyUsed = 1
  AND NOT EXISTS (SELECT * FROM RechnungMatch rm WHERE rm.RechnungPositionGu_Id = g.Id)
"
                });
            PostUpgradeUpdateDBVersion();
        }
    }
}
