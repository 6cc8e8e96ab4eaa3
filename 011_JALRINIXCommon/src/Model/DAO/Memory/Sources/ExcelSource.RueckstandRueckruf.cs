/*
 * Loads worksheets from Excel workbooks into the in-memory lists of POCOs, one reader method per
 * sheet. Most readers load a sheet as rows of strings through ExcelHelper.ReadXlsx, skip the
 * header row and blank rows, and map fixed column positions onto properties, using the Parse and
 * ParseOptional helpers to convert the text. Several readers find records that other readers
 * loaded (RechnungPocos, TageslieferscheinPocos, GutschriftPocos, RueckstandSAPPocos) with Single,
 * so those lists must be filled first or the lookup throws. ReadAktionenDaten runs the promotion
 * readers one after another in a fixed sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Text;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model.Poco;
using DocumentFormat.OpenXml;
using Microsoft.Extensions.Logging;

#nullable enable

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    public partial class ExcelSource : IMemorySource
    {
        /// <summary>
        /// Reads the invoice positions. Column 0 names the invoice by Belegnummer, and exactly one
        /// entry in RechnungPocos must match it, or Single throws. Column 5 chooses the kind of
        /// position that is created.
        /// </summary>
        private void ReadRechnungPositionen()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "SR_Positionen", lstLines);

            // Starting at 1 skips the header row at index 0.
            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines[i];
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue;
                }

                // Only the Id of the matched invoice is copied, and IsKeyOnly marks the object as
                // a key reference rather than the loaded invoice itself.
                var rechnung = new RechnungPoco
                {
                    Id = RechnungPocos.Where(r => r.Belegnummer == lstLine[0]).Single().Id,
                    IsKeyOnly = true
                };

                switch (lstLine[5])
                {
                    case "TL":
                        {
                            var pos = new TageslieferscheinPoco();
                            // The new Id is one more than the current count, so ids run on from
                            // entries already in the list; with 4 entries present, the new one
                            // gets 5.
                            pos.Id = TageslieferscheinPocos.Count + 1;
                            pos.Kopf = rechnung;
                            pos.Belegnummer = lstLine[2];
                            pos.Belegdatum = Parse(() => pos.Belegdatum, DateTime.Parse, lstLine, 3);
                            // Column 4 is split by ParseVertriebsweg into a route id and a reko
                            // supplier id. Both become id-only objects.
                            var vl = ParseVertriebsweg(lstLine[4]);
                            pos.Vertriebsweg = new VertriebswegPoco { Id = vl.Vertriebsweg };
                            pos.RekoLieferant = new ArchiveNodePoco() { Id = vl.rekoLieferant };
                            pos.Typ = TageslieferscheinTyp.InvoicePosition;
                            pos.Wert = Parse(() => pos.Wert, ParseToDecimal_N2, lstLine, 6);
                            TageslieferscheinPocos.Add(pos);
                            break;
                        }
                    // GS and LS share one block. Because the outer case lets in only these two
                    // codes, the inner switch only picks between the two received types.
                    case "GS":
                    case "LS":
                        {
                            var pos = new GutschriftPoco();
                            pos.Id = GutschriftPocos.Count + 1;
                            pos.Kopf = rechnung;
                            pos.Belegnummer = lstLine[2];
                            pos.Belegdatum = Parse(() => pos.Belegdatum, DateTime.Parse, lstLine, 3);
                            var vl = ParseVertriebsweg(lstLine[4]);
                            pos.Vertriebsweg = new VertriebswegPoco { Id = vl.Vertriebsweg };
                            pos.RekoLieferant = new ArchiveNodePoco { Id = vl.rekoLieferant };
                            pos.Typ = lstLine[5] switch
                            {
                                "GS" => GutschriftTyp.GutschriftReceived,
                                "LS" => GutschriftTyp.LastschriftReceived,
                                _ => throw new NotSupportedException($"Typ {lstLine[5]} in Sammelrechnung nicht unterstützt."),
                            };
                            pos.Wert = Parse(() => pos.Wert, ParseToDecimal_N2, lstLine, 6);
                            GutschriftPocos.Add(pos);

                            // Each credit or debit note also gets a matching AlphascheinPoco with
                            // the same value, route, number, date and supplier, and Pos 0. It
                            // points to the note object itself, not to a key-only copy.
                            var alphaschein = new AlphascheinPoco();
                            alphaschein.Id = AlphascheinPocos.Count + 1;
                            alphaschein.Gutschrift = pos;
                            alphaschein.Wert = pos.Wert;
                            alphaschein.Typ = AlphascheinTyp.InvoicePositionGutschrift;
                            alphaschein.Vertriebsweg = pos.Vertriebsweg;
                            alphaschein.Pos = 0;
                            alphaschein.Belegnummer = pos.Belegnummer;
                            alphaschein.Belegdatum = pos.Belegdatum;
                            alphaschein.RekoLieferant = pos.RekoLieferant;
                            AlphascheinPocos.Add(alphaschein);
                            break;
                        }
                    // Any other code in column 5 stops the whole read with NotSupportedException.
                    default:
                        throw new NotSupportedException($"Typ {lstLine[5]} in Sammelrechnung nicht unterstützt.");
                }
            }
        }

        /// <summary>
        /// Reads the SAP backlog rows. The Id is the row index, so skipped blank rows leave gaps;
        /// if row 2 is blank, the ids are 1 and 3. ReadRuecktaendeInfo later finds these entries by
        /// order number and position.
        /// </summary>
        private void ReadRueckstaende()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "RückstandSAP", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines.ElementAt(i);
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue;
                }

                var pos = new RueckstandSAPPoco();
                pos.Id = i;

                // Column 0 is parsed as an int and cast to the enum; the cast accepts a number
                // that has no matching enum member.
                pos.Typ = (RueckstandSAPTyp)int.Parse(lstLine[0]);
                pos.BestellnummerSAP = lstLine[1];
                pos.BestellPosNrSAP = lstLine[2];
                pos.EntstandenAm = Parse(() => pos.EntstandenAm, DateTime.Parse, lstLine, 3);
                pos.Bestellnummer = lstLine[4];
                // The target is a nested property, so a plain name string is passed to Parse
                // instead of a property expression.
                pos.Vertriebsweg = new VertriebswegPoco
                {
                    Id = Parse("Vertriebsweg.Id", int.Parse, lstLine, 5)
                };
                pos.Bezeichnung = lstLine[6];
                pos.Menge = Parse(() => pos.Menge, ParseToNullableDecimal_N2, lstLine, 7);
                pos.PZN = lstLine[8];
                RueckstandSAPPocos.Add(pos);
            }
        }

        /// <summary>
        /// Reads the document totals. Columns 0 to 2 are alternative references to a day delivery
        /// note, an invoice and a credit or debit note. The first non-empty one is the only one
        /// linked, and its lookup must match exactly one entry.
        /// </summary>
        private void ReadBelegSummen()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "Beleg_Summen", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines[i];
                // Unlike the other readers, this check uses IsNullOrEmpty, so a row that holds
                // only spaces is not skipped.
                if (lstLine.All(n => string.IsNullOrEmpty(n)))
                {
                    continue;
                }

                var pos = new BelegSummenPoco
                {
                    Id = BelegSummenPocos.Count + 1,
                };

                // Only delivery notes of type Invoiced match here, so the InvoicePosition entries
                // made by ReadRechnungPositionen are never found.
                if (!string.IsNullOrEmpty(lstLine[0]))
                {
                    // TagesLieferschein
                    pos.Tageslieferschein = TageslieferscheinPocos.Single(tl =>
                        tl.Belegnummer == lstLine[0] && tl.Typ == TageslieferscheinTyp.Invoiced);
                }
                else if (!string.IsNullOrEmpty(lstLine[1]))
                {
                    pos.Rechnung = RechnungPocos.Single(r =>
                        r.Belegnummer == lstLine[1] && r.Typ == RechnungTyp.Invoiced);
                }
                else if (!string.IsNullOrEmpty(lstLine[2]))
                {
                    // Received and manual credit and debit notes all qualify, but a number must
                    // still be unique across those four types.
                    pos.Gutschrift = GutschriftPocos.Single(gs => gs.Belegnummer == lstLine[2] &&
                        (gs.Typ == GutschriftTyp.GutschriftReceived || gs.Typ == GutschriftTyp.LastschriftReceived ||
                        gs.Typ == GutschriftTyp.GutschriftManual || gs.Typ == GutschriftTyp.LastschriftManual));
                }
                // An empty cell gives 0, and other values are rounded to two places with
                // decimal.Round's default to-even rule; "12.345" becomes 12.34.
                pos.Netto = Parse(() => pos.Netto, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 3);
                pos.USt = Parse(() => pos.Netto, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 4);
                pos.Brutto = Parse(() => pos.Netto, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 5);
                // Column 6 gives the kind of total: 1 is MWSt and 2 is Skonto. Any other number
                // falls back to MWSt and logs a warning.
                switch (Parse("Typ", int.Parse, lstLine, 6))
                {
                    case 1:
                        pos.SummenTyp = SummenTyp.MWSt;
                        break;
                    case 2:
                        pos.SummenTyp = SummenTyp.Skonto;
                        break;
                    default:
                        pos.SummenTyp = SummenTyp.MWSt;
                        _logger.LogWarning("Ungültiger Typ-Code, setzte auf 1");
                        break;
                }
                // Column 7 is a tax code that maps to a percentage: 1 gives 10, 2 gives 20 and 5
                // gives 13. Any other code gives rate 0 and also sets USt to zero.
                var typ = Parse("MWSt", int.Parse, lstLine, 7);
                int steuersatz;
                switch (typ)
                {
                    case 1:
                        steuersatz = 10;
                        break;
                    case 2:
                        steuersatz = 20;
                        break;
                    case 5:
                        steuersatz = 13;
                        break;
                    default:
                        steuersatz = 0;

                        pos.USt = decimal.Zero;
                        _logger.LogWarning("Ungültiger MwST-Code, setze auf 0.");
                        break;
                }
                // The enum is cast from the percentage number, not from the code read in column 7.
                pos.Steuersatz = (MWStEnum)steuersatz;
                // Brutto is recomputed, which replaces the value read from column 5. Netto 100 and
                // USt 20 give 120, and with an unknown tax code Brutto equals Netto.
                pos.Brutto = pos.Netto + pos.USt;
                BelegSummenPocos.Add(pos);
            }
        }

        /// <summary>
        /// Reads the recall sheet from a separate workbook. Each row is one recall with at most one
        /// batch. Rows that share their first five columns are then merged into a single recall
        /// that holds all of their batches.
        /// </summary>
        private void ReadRueckrufeDaten()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _rueckrufePath, "RückrufSAP", lstLines);

            var rueckrufeDaten = new List<RueckrufPoco>();

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines.ElementAt(i);
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue;
                }

                var pos = new RueckrufPoco();
                // The row index is used as the Id of the recall and, below, of its batch.
                pos.Id = i;
                pos.Zulassungsnummer = lstLine[0];
                pos.PZN = ParseOptional(() => pos.PZN, int.Parse, lstLine, 1);
                pos.DatumVon = Parse(() => pos.DatumVon, DateTime.Parse, lstLine, 2);
                pos.DatumBis = Parse(() => pos.DatumBis, DateTime.Parse, lstLine, 3);
                pos.HerstellerCode = lstLine[4];
                pos.HerstellerBezeichnung = lstLine[5];
                pos.Artikel = lstLine[6];
                pos.Typ = Parse(() => pos.Typ, x => x.ParseEnum<RueckrufTyp>(true), lstLine, 7);
                pos.Grund = lstLine[8];

                // An empty column 9 means a recall without a batch. Columns 12 to 15 then describe
                // stock at recall level instead of batch level.
                if (string.IsNullOrWhiteSpace(lstLine[9]))
                {
                    pos.LetzteBewegung = ParseOptional(() => pos.LetzteBewegung, DateTime.Parse, lstLine, 12);
                    pos.LetzterBezug = ParseOptional(() => pos.LetzterBezug, DateTime.Parse, lstLine, 13);
                    pos.Lagerstand = ParseOptional(() => pos.Lagerstand, int.Parse, lstLine, 14);
                    pos.LetzterLieferant = lstLine[15];

                    // The query time is stamped with the current time only when at least one stock
                    // field has a value.
                    if (pos.LetzteBewegung != null || pos.LetzterBezug != null || pos.Lagerstand != null || !DALH.IsNullOrEmpty(pos.LetzterLieferant))
                    {
                        pos.WaWiQueryTime = DateTime.Now;
                    }

                    // An empty list keeps the merge loop below from meeting a null Chargen.
                    pos.Chargen = new();
                }
                else
                {
                    // Otherwise columns 9 to 14 define the single batch of this row, and its stock
                    // fields stay on the batch.
                    var charge = new RueckrufChargePoco();
                    charge.Id = i;
                    charge.Bezeichnung = lstLine[9];
                    charge.Grund = lstLine[10];
                    charge.Verfalldatum = Parse(() => charge.Verfalldatum, DateTime.Parse, lstLine, 11);
                    charge.LetzteBewegung = ParseOptional(() => charge.LetzteBewegung, DateTime.Parse, lstLine, 12);
                    charge.LetzterBezug = ParseOptional(() => charge.LetzterBezug, DateTime.Parse, lstLine, 13);
                    charge.Lagerstand = ParseOptional(() => charge.Lagerstand, int.Parse, lstLine, 14);

                    if (charge.LetzteBewegung != null || charge.LetzterBezug != null || charge.Lagerstand != null)
                    {
                        charge.WaWiQueryTime = DateTime.Now;
                    }

                    pos.Chargen = new List<RueckrufChargePoco> { charge };
                }
                rueckrufeDaten.Add(pos);
            }

            // Group by the first five columns
            var grouped = rueckrufeDaten.GroupBy(r => (
                r.Zulassungsnummer,
                r.PZN,
                r.DatumVon,
                r.DatumBis,
                r.HerstellerCode
            ));
            // Tuple keys compare by value, and the first row of each group becomes the stored
            // recall. Three rows with the same key and batches A, B and none give one recall with
            // Chargen [A, B]. The other header fields of later rows, such as Grund and the stock
            // values, are dropped.
            foreach (var group in grouped)
            {
                RueckrufPocos.Add(group.First());
                foreach (var rp in group)
                {
                    foreach (var pos in rp.Chargen)
                    {
                        // Every batch is pointed at the group's first recall, including batches
                        // read from the group's other rows.
                        pos.Kopf = group.First();
                        RueckrufChargePocos.Add(pos);
                    }
                }
                // The first recall's list is replaced by the batches of all rows in the group, in
                // row order.
                group.First().Chargen = group.SelectMany(r => r.Chargen).ToList();
            }
        }

        /// <summary>
        /// Reads extra info lines for SAP backlogs. Each row must match exactly one entry already
        /// in RueckstandSAPPocos by order number and position number, so ReadRueckstaende has to
        /// run first.
        /// </summary>
        private void ReadRuecktaendeInfo()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "RückstandSAPInfo", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines.ElementAt(i);
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue;
                }

                var rueckstand = new RueckstandSAPInfoPoco();
                var excelBestellnummerSAP = lstLine[0];
                var excelBestellPosNrSAP = lstLine[1];
                var excelRueckstand = RueckstandSAPPocos.Single(x =>
                    x.BestellnummerSAP == excelBestellnummerSAP &&
                    x.BestellPosNrSAP == excelBestellPosNrSAP);
                // Only the Id of the matched backlog is kept, as a key-only reference.
                rueckstand.Kopf = new RueckstandSAPPoco
                {
                    Id = excelRueckstand.Id,
                    IsKeyOnly = true,
                };

                var pos = rueckstand;
                pos.PosNr = Parse(() => pos.PosNr, int.Parse, lstLine, 2);
                pos.Code = lstLine[3];
                pos.Text = lstLine[4];
                pos.ExternalText1 = lstLine[5];
                pos.ExternalText2 = lstLine[6];
                pos.ExternalText3 = lstLine[7];
                pos.ExternalText4 = lstLine[8];
                RueckstandSAPInfoPocos.Add(pos);
            }
        }

        /// <summary>
        /// Reads item requests from the goods-receipt workbook. The header is a new object that
        /// holds only the PZN from column 0; no existing entry is looked up.
        /// </summary>
        private void ReadArtikelNachfragen()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _wareneingangPath, "ArtikelNachfragen", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines.ElementAt(i);
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue;
                }

                var pos = new ArtikelNachfragePoco();
                pos.Id = i;
                pos.Kopf = new RueckstandKopfPoco { PZN = lstLine[0] };
                pos.Datum = Parse(() => pos.Datum, DateTime.Parse, lstLine, 1);
                pos.Menge = Parse(() => pos.Menge, ParseToDecimal_N2, lstLine, 2);
                pos.Kunde = lstLine[3];
                pos.Bemerkung = lstLine[4];
                ArtikelNachfragePocos.Add(pos);
            }
        }

        /// <summary>
        /// Runs the promotion readers in this fixed order, with the config sheet read last.
        /// </summary>
        private void ReadAktionenDaten()
        {
            ReadKontraktDaten();
            ReadMischgruppeDaten();
            ReadKontraktPositionDaten();
            ReadKonditionAndStaffelDaten();
            ReadAktionenProduktVerknuepfungDaten();
            ReadAktionenAuftragDaten();
            ReadAktionenAuftragVerknuepfungDaten();
            ReadAktionenConfigDaten();
        }

        /// <summary>
        /// Reads the expected promotion results for test cases. Columns 0, 1 and 3 use int.Parse
        /// directly, so an empty cell there throws instead of going through the Parse helper.
        /// </summary>
        private void ReadTestCaseAktionenDaten()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _testcaseAktionenPath, "TestCase", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines.ElementAt(i);
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue;
                }

                var result = new JALRINIX.Common.Model.Data.AktionenTestCaseResult();
                result.KpId = int.Parse(lstLine[0]);
                result.MengeBestellung = int.Parse(lstLine[1]);
                result.ExpectedRabatt = Parse(() => result.ExpectedRabatt, ParseToDecimal_N2, lstLine, 2);
                result.ExpectedNaturalrabatt = int.Parse(lstLine[3]);
                result.IsApplicableGlobally = Parse(() => result.IsApplicableGlobally, bool.Parse, lstLine, 4);
                AktionenTestCaseResults.Add(result);
            }
        }

        /// <summary>
        /// Only the first data row, at index 1, is read. ElementAt throws if the sheet holds only a
        /// header. Column 0 is an optional date that is stored in AktionenHeuteConfig.
        /// </summary>
        private void ReadAktionenConfigDaten()
        {
            var lstLines = new List<List<string>>();

            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "Config", lstLines);

            var lstLine = lstLines.ElementAt(1);

            AktionenHeuteConfig = ParseOptional(() => AktionenHeuteConfig, DateTime.Parse, lstLine, 0);
        }
    }
}
