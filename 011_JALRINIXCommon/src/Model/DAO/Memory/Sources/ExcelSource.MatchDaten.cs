/*
 * Reads and writes the in-memory lists of this source from Excel sheets: matches between
 * Alphaschein positions and Wareneingang positions, and the supplier archive tree. ReadMatchDaten
 * builds matches whose Alphaschein and Wareneingang objects are stubs carrying only key values.
 * ResolveMatchDatenFKs swaps those stubs for the loaded pocos, so the Alphaschein and Wareneingang
 * lists must be filled before it runs. CreateDanglingMatches then sums matched quantities per
 * position Id and adds matches for uncovered remainders, so it relies on the stubs being resolved
 * first. SplitPositionenMitMixedNR and ReadArchiveTree work on the same shared lists.
 */
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    public partial class ExcelSource : IMemorySource
    {
        /// <summary>
        /// Paths to the workbooks the source reads; ReadArchiveTree takes its sheet from
        /// ArchiveTreePath.
        /// </summary>
        public struct Config
        {
            public string belegPath;
            public string wareneingangPath;
            public string matchPath;
            public string rueckrufPath;
            public string aktionenPath;
            public string datendienstPath;
            public string wawiDatenPath;
            public string testCaseAktionenPath;
            public string alternativenPath;
            public string ArchiveTreePath;
        }

        /// <summary>
        /// splitting the Positions which have both a "N" and a "R" Flag into 2 Positions with the splitted values,
        /// reassigning the MatchedPocos , without "real" changes to the DB
        /// </summary>
        /// <param name="wareneingangService"></param>
        public void SplitPositionenMitMixedNR(IWareneingangService wareneingangService)
        {
            // Builds heads whose Positionen are filled from the flat position list by Kopf.Id, as
            // input for the service.
            var copyPocos = WareneingangPocos.Select(w =>
            {
                var copyWE = w.Copy();
                copyWE.Positionen = WareneingangPositionPocos
                    .Where(p => p.Kopf.Id == w.Id)
                    .ToList();
                return copyWE;
            }).ToList();
            // Each tuple pairs an existing position (Item1) with a new split-off part (Item2);
            // only the new parts are appended to the position list.
            var splits = wareneingangService.SplitPositionenMitMixedNR(copyPocos);
            WareneingangPositionPocos.AddRange(splits.Select(x => x.Item2));
            // reassigning ids so they arent the same
            if (WareneingangPositionPocos.Any())
            {
                // The new parts are already in the list, so the maximum covers them too; with a
                // maximum of 10, the new parts get 11, 12 and so on, above every existing id.
                var wePosCount = WareneingangPositionPocos.Max(p => p.Id);
                foreach (var wp in splits.Select(x => x.Item2))
                {
                    wp.Id = ++wePosCount;
                }
            }
            // With no matches loaded, the split positions get no matches at all.
            if (AlphascheinMatchPocos.Any())
            {
                var alphaCount = AlphascheinMatchPocos.Max(p => p.Id);
                foreach (var splitPos in splits)
                {
                    // Single throws unless exactly one match points at the original position, and
                    // that match must cover both parts together: parts of 3 and 2 need a match
                    // Menge of 5.
                    var matched = AlphascheinMatchPocos.Single(x => x.WareneingangPosition?.EqualsKey(splitPos.Item1) ?? false);
                    if (splitPos.Item1.Menge + splitPos.Item2.Menge != matched.Menge)
                        throw new NotSupportedException("Splitten von WE-Positionen wird nur unterstützt wenn es dafür nur einen Match gibt.");
                    // The existing match keeps the first part; a copy with the next free Id takes
                    // the second part and its quantity.
                    matched.Menge = splitPos.Item1.Menge;
                    var newMatch = matched.Copy();
                    newMatch.Id = ++alphaCount;
                    newMatch.WareneingangPosition = splitPos.Item2;
                    newMatch.Menge = splitPos.Item2.Menge;
                    AlphascheinMatchPocos.Add(newMatch);
                }
            }

        }

        private void WriteWareneingangDaten()
        {
        }

        /// <summary>
        /// Writes the AlphaPosMatch sheet in the columns ReadMatchDaten reads: 0 Belegnummer,
        /// 1 Alphaschein PosNr, 2 Vorgangsnummer, 3 Wareneingang PosNr and 4 Menge.
        /// </summary>
        private void WriteMatchDaten()
        {
            // One row per match; a missing Alphaschein, position or head leaves its cell null.
            var lstLines = new List<List<string>>();
            foreach (var match in AlphascheinMatchPocos)
            {
                lstLines.Add(new List<string>
                {
                    match.Alphaschein?.Belegnummer,
                    match.AlphascheinPosition?.PosNrSAP.ToString(),
                    match.WareneingangPosition?.Kopf?.Vorgangsnummer,
                    match.WareneingangPosition?.PosNr.ToString(),
                    match.Menge.ToString(),
                });
            }

            ExcelHelper.WriteXlsx(_matchPath, "AlphaPosMatch", lstLines);
        }


        /// <summary>
        /// Row 0 is skipped as a header, and fully blank rows are ignored. Each match gets stub
        /// objects holding only Belegnummer, PosNrSAP, Vorgangsnummer and PosNr, for
        /// ResolveMatchDatenFKs to replace.
        /// </summary>
        private void ReadMatchDaten()
        {
            _logger.LogInformation("Lese Match-Daten ein.");
            var matchMatrix = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _matchPath, "AlphaPosMatch", matchMatrix);

            for (int row = 1; row < matchMatrix.Count; row++)
            {
                var lstLine = matchMatrix[row];
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n))) continue;

                // The Id is the sheet row index, so it has gaps where blank rows were skipped,
                // e.g. 1, 2, 4 when row 3 is empty.
                var poco = new AlphascheinMatchPoco
                {
                    Id = row
                };
                if (!string.IsNullOrWhiteSpace(lstLine[0]))
                {
                    poco.Alphaschein = new AlphascheinPoco()
                    {
                        Belegnummer = lstLine[0],
                    };
                }
                // The Wareneingang stub depends only on the PosNr column; its Vorgangsnummer is
                // copied even when that cell is blank.
                if (!string.IsNullOrWhiteSpace(lstLine[3]))
                {
                    poco.WareneingangPosition = new WareneingangPositionPoco()
                    {
                        Kopf = new WareneingangPoco()
                        {
                            Vorgangsnummer = lstLine[2],
                        },
                        PosNr = Parse("WareneingangPosition.PosNr", int.Parse, lstLine, 3),
                    };
                }
                else
                {
                    poco.WareneingangPosition = null;
                }

                if (!string.IsNullOrWhiteSpace(lstLine[1]))
                {
                    poco.AlphascheinPosition = new AlphascheinPositionPoco()
                    {
                        PosNrSAP = Parse("AlphascheinPosition.PosNr", int.Parse, lstLine, 1),
                    };
                }

                // Menge is read from column 4 for every non-blank row, including rows with no
                // position on either side.
                poco.Menge = Parse(() => poco.Menge, decimal.Parse, lstLine, 4);
                AlphascheinMatchPocos.Add(poco);
            }
        }

        /// <summary>
        /// The first block resolves the Alphaschein side and the second block resolves the
        /// Wareneingang side. After this step, a match with an Alphaschein position refers to its
        /// head only through the position's Kopf, and its Alphaschein is null. A match without a
        /// position keeps Alphaschein as its head.
        /// </summary>
        private void ResolveMatchDatenFKs()
        {
            foreach (var match in AlphascheinMatchPocos)
            {
                {
                    // The head is looked up by Belegnummer from the stub, which is null when
                    // column 0 was blank.
                    var alpha = AlphascheinPocos
                        .FirstOrDefault(a => a.Belegnummer == match.Alphaschein?.Belegnummer);
                    if (alpha != null)
                    {
                        if (match.AlphascheinPosition != null)
                        {
                            // The position must belong to the found head, by Kopf.Id, and carry
                            // the same PosNrSAP.
                            var foundAlphaPos = AlphascheinPositionPocos.FirstOrDefault(alphaPos => alphaPos.Kopf.Id == alpha.Id && alphaPos.PosNrSAP == match.AlphascheinPosition.PosNrSAP);
                            if (foundAlphaPos != null)
                            {
                                match.AlphascheinPosition = foundAlphaPos;
                                match.AlphascheinPosition.Kopf = alpha;
                            }
                            else if (match.Alphaschein != null)//existiert alpha wird immer eine Position angelegt
                            {
                                // The position is not loaded, so the stub stays, hung under the
                                // stub Alphaschein that holds only the Belegnummer.
                                match.AlphascheinPosition.Kopf = match.Alphaschein;
                            }
                            match.Alphaschein = null;
                        }
                        else
                        {
                            match.Alphaschein = alpha;
                        }
                    }
                    else if (match.AlphascheinPosition != null)
                    {
                        // With no loaded head, the position stub is parented to the Alphaschein
                        // stub, or to null if column 0 was blank.
                        match.AlphascheinPosition.Kopf = match.Alphaschein; //parent = Alphaschein existiert nicht 
                        match.Alphaschein = null;
                    }
                }
                {
                    if (match.WareneingangPosition != null)
                    {
                        var we = WareneingangPocos
                            .FirstOrDefault(w => w.Vorgangsnummer == match.WareneingangPosition.Kopf.Vorgangsnummer);
                        if (we != null)
                        {
                            // The head's RekoLieferant is copied from the Alphaschein side: from
                            // the match's own Alphaschein when set, otherwise from the position's
                            // Kopf.
                            if (match.Alphaschein != null || match.AlphascheinPosition?.Kopf != null)
                            {
                                we.RekoLieferant = match.Alphaschein?.RekoLieferant ?? match.AlphascheinPosition.Kopf.RekoLieferant;
                            }
                            // If no position with this PosNr exists under the head, the stub
                            // remains on the match.
                            var wePos = WareneingangPositionPocos.FirstOrDefault(wp => wp.Kopf.Id == we.Id && wp.PosNr == match.WareneingangPosition.PosNr);
                            if (wePos != null)
                            {
                                match.WareneingangPosition = wePos;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds matches for quantities that no match covers yet. The Alphaschein side only counts
        /// positions whose head exists and has neither Gutschrift nor Tageslieferschein. Example: a
        /// position with Menge 10 and matches totalling 4 gets a new match of 6, and an unmatched
        /// one gets 10. Positions matched to their full Menge or beyond get nothing.
        /// </summary>
        private void CreateDanglingMatches()
        {
            var MatchedAlphaMengen = new Dictionary<int, decimal>();
            var MatchedWEMengen = new Dictionary<int, decimal>();

            foreach (var item in AlphascheinMatchPocos)
            {
                if (item.AlphascheinPosition != null)
                {
                    // Quantities are summed per position Id, so several matches on one position
                    // add up.
                    MatchedAlphaMengen[item.AlphascheinPosition.Id] = MatchedAlphaMengen.GetValueOrDefault(item.AlphascheinPosition.Id) + item.Menge;
                }
                if (item.WareneingangPosition != null)
                {
                    MatchedWEMengen[item.WareneingangPosition.Id] = MatchedWEMengen.GetValueOrDefault(item.WareneingangPosition.Id) + item.Menge;
                }
            }
            // New ids continue after the highest existing Id, or start at 0 on an empty list.
            var matchId = !AlphascheinMatchPocos.Any() ? 0 : AlphascheinMatchPocos.Max(m => m.Id) + 1;
            foreach (var alphaPos in AlphascheinPositionPocos)
            {
                // SingleOrDefault throws if two heads share this Id.
                var alpha = AlphascheinPocos
                    .Where(a => a.Id == alphaPos.Kopf.Id)
                    .SingleOrDefault();
                if (alpha != null && alpha.Gutschrift == null && alpha.Tageslieferschein == null)
                {
                    // When the key is missing, mengeMatched is 0, so the full Menge goes into the
                    // new match.
                    if (MatchedAlphaMengen.TryGetValue(alphaPos.Id, out var mengeMatched) == false || mengeMatched < alphaPos.Menge)
                    {
                        // Unlike resolved matches, these carry both the head and the position.
                        var newMatch = new AlphascheinMatchPoco
                        {
                            Id = matchId++,
                            Alphaschein = alpha,
                            AlphascheinPosition = alphaPos,
                            Menge = alphaPos.Menge - mengeMatched,
                        };
                        AlphascheinMatchPocos.Add(newMatch);
                    }
                }
            }
            // Wareneingang positions are not filtered by head, and their new matches have no
            // Alphaschein side.
            foreach (var wePos in WareneingangPositionPocos)
            {
                if (MatchedWEMengen.TryGetValue(wePos.Id, out var mengeMatched) == false || mengeMatched < wePos.Menge)
                {
                    var newMatch = new AlphascheinMatchPoco
                    {
                        Id = matchId++,
                        WareneingangPosition = wePos,
                        Menge = wePos.Menge - mengeMatched,
                    };
                    AlphascheinMatchPocos.Add(newMatch);
                }
            }
        }



        /// <summary>
        /// Rows before the first one containing all three column names are skipped, and that row
        /// serves as the header that fixes the column indexes. Each later row yields a node, a
        /// config and one name entry per non-empty cell from the WaWi column onward. A failing row
        /// is logged, and reading continues so that every bad row gets reported. If any row fails,
        /// all three lists are cleared and the import throws.
        /// </summary>
        public void ReadArchiveTree()
        {
            var archiveMatrix = new List<List<string>>();
            bool warnings = false;
            ExcelHelper.ReadXlsx(_logger, _config.ArchiveTreePath, "Direktlieferanten", archiveMatrix);

            var columnNameLieferantName = "Name";
            var columnNameForderungMail = "Forderung-Mail-Adresse";
            var columnNameWawiLieferant = "WaWi-Lieferantenname";
            var ordinalsDic = new Dictionary<string, int>()
            {
                {columnNameLieferantName, -1 },
                {columnNameForderungMail, -1 },
                {columnNameWawiLieferant, -1 },
            };
            var ordinalsSet = ordinalsDic.Keys.ToImmutableHashSet();
            // Ids come from a single counter that also advances per name. The header makes it 1,
            // and a data row with two names gets node and config Id 2 and name Ids 2 and 3. The
            // next row then starts at 5.
            int primaryKey = 0;
            // WithIndex keeps the original row index, so the logged row number i + 1 refers to the
            // sheet row even after blank rows are filtered out.
            foreach (var (lstLine, i) in archiveMatrix
                .WithIndex()
                .Where(l => !l.Item1.All(string.IsNullOrWhiteSpace))
                .SkipWhile(l => !ordinalsSet.IsSubsetOf(l.Item1)))
            {
                try
                {
                    if (++primaryKey == 1)
                    {
                        foreach (var column in ordinalsDic.Keys.ToList())
                        {
                            // The header row contains all three names, so no index stays -1 here.
                            ordinalsDic[column] = lstLine.IndexOf(column);
                        }
                    }
                    else
                    {
                        var conf = RekoLieferantConfigPoco.CreateDefault();
                        conf.Id = primaryKey;
                        conf.ForderungMailAdresse = lstLine[ordinalsDic[columnNameForderungMail]];
                        conf.Name = lstLine[ordinalsDic[columnNameLieferantName]];

                        var poco = new ArchiveNodePoco
                        {
                            Id = primaryKey,
                            SortIndexRelative = primaryKey,
                            SortIndexGlobal = primaryKey,
                            Name = lstLine[ordinalsDic[columnNameLieferantName]],
                            AktivStatus = ArchiveNodeAktivStatus.Aktiv,
                            Typ = ArchiveNodeTyp.RekoLieferantNode,
                            RekoLieferantConfig = conf,
                        };
                        // The WaWi column and every column to its right count as names. SortIndex
                        // is taken after empty cells are filtered out, so it has no gaps.
                        var lieferantNamePocos = lstLine.Skip(ordinalsDic[columnNameWawiLieferant])
                           .Where(n => !string.IsNullOrEmpty(n))
                           .Select((name, relativeColumnIdx) =>
                           {
                               return new RekoLieferantConfigNamePoco()
                               {
                                   Id = primaryKey++,
                                   Name = name,
                                   SortIndex = relativeColumnIdx,
                                   RekoLieferantConfig = poco.RekoLieferantConfig,
                               };
                           }).ToList();
                        // Thrown inside the try, this marks the row as failed, and the whole
                        // import is then discarded.
                        if (!lieferantNamePocos.Any())
                        {
                            throw new Exception($"Der Import von Direktlieferanten ohne {columnNameWawiLieferant} ist nicht möglich.");
                        }
                        ArchiveNodePocos.Add(poco);
                        RekoLieferantConfigPocos.Add(poco.RekoLieferantConfig);
                        RekoLieferantConfigNamePocos.AddRange(lieferantNamePocos);
                    }
                    continue;
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e, "In Zeile {zeilenNr} ist eine Exception aufgetreten.", i + 1);
                    warnings = true;
                }
            }
            // Clear empties these lists entirely, including any entries they held before this
            // call.
            if (warnings)
            {
                ArchiveNodePocos.Clear();
                RekoLieferantConfigPocos.Clear();
                RekoLieferantConfigNamePocos.Clear();
                throw new Exception($"Der Direktlieferantenimport hatte Warnungen und wurde abgebrochen.");
            }
            _logger.LogInformation("Es wurden {anzahl} Knoten aus dem Excel eingelesen.", ArchiveNodePocos.Count);
        }
    }
}
