/*
 * Turns sheets of the Excel workbook at _belegPath into in-memory document records: credit notes,
 * daily delivery notes, invoices, Alphaschein heads, their positions and their surcharges. Each
 * reader loads a named sheet through ExcelHelper.ReadXlsx, skips the header row and blank rows,
 * and builds one poco per row whose id is one above the current count of its list. Records link to
 * one another in two ways: by key-only pocos that carry just an id, or by looking up earlier
 * records by Belegnummer with Single. So heads must be read before positions, and positions before
 * surcharges. The lists are shared: several readers append to AlphascheinPocos and
 * TageslieferscheinPocos, and the position and surcharge readers add into head totals.
 */
#pragma warning disable S3458, S103, S3776, S104, SA1401, S109

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    using Microsoft.Extensions.Logging;
    using Poco;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public partial class ExcelSource
        : IMemorySource
    {
        #region Methods

        #region Private


        /// <summary>
        /// Reads the "Alpha_Zuschläge" sheet into surcharge pocos, then settles Import against
        /// Importdeckel for each position. It looks up heads of type Received by Belegnummer, and
        /// their positions, so those lists must be filled before this runs. A Belegnummer with no
        /// Received head, or with several, makes Single throw.
        /// </summary>
        private void ReadAlphascheinPositionZuschlaege()
        {
            List<List<string>> content = new();

            // ReadXlsx fills content with one string list per row. The loop starts at 1 to skip
            // the header row, and it skips rows where every cell is blank.
            ExcelHelper.ReadXlsx(this._logger, _belegPath, "Alpha_Zuschläge", content);

            for (int i = 1; i < content.Count; i++)
            {
                var lstLine = content[i];

                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var poco = new AlphascheinPositionZuschlagPoco();
                { // Füllen
                    // The id is a running count over all surcharges, so ids stay unique across
                    // the surcharge sheets.
                    poco.Id = AlphascheinPositionZuschlagPocos.Count + 1; 
                    poco.IstAnwendbar = true;
                    // Belegnummer;Pos.-Nr;Bezeichnung;Summe
                    int kopf = this.AlphascheinPocos.Single(n => n.Belegnummer == lstLine[0] && n.Typ == AlphascheinTyp.Received).Id;
                    // The position is found by head id and by comparing PosNrSAP as text with the
                    // raw cell, so a cell "010" does not match PosNrSAP 10. When no position
                    // matches, FirstOrDefault yields null and reading Id throws. The match is
                    // stored as a key-only position that carries just the id.
                    poco.Position = new AlphascheinPositionPoco() { Id = this.AlphascheinPositionPocos.FirstOrDefault(n => n.Kopf.Id == kopf && n.PosNrSAP.ToString() == lstLine[1]).Id };
                    poco.Bezeichnung = lstLine[2];
                    // Importdeckel is tested before Import because any text containing
                    // "Importdeckel" also contains "Import". The first matching keyword wins, and
                    // text with none of them becomes Unknown.
                    if (poco.Bezeichnung.Contains("Importdeckel"))
                    {
                        poco.TypZuschlag = ZuschlagTyp.ImportDeckel;
                    }
                    else if (poco.Bezeichnung.Contains("Import"))
                    {
                        poco.TypZuschlag = ZuschlagTyp.Import;
                    }
                    else if (poco.Bezeichnung.Contains("Mindermenge"))
                    {
                        poco.TypZuschlag = ZuschlagTyp.Mindermenge;
                    }
                    else if (poco.Bezeichnung.Contains("Blitz"))
                    { 
                        poco.TypZuschlag = ZuschlagTyp.Blitzservice;
                    }
                    else if (poco.Bezeichnung.Contains("Beschaffungsspesen"))
                    {
                        poco.TypZuschlag = ZuschlagTyp.Beschaffungsspesen;
                    }
                    else
                    {
                        poco.TypZuschlag = ZuschlagTyp.Unknown;
                    }
                    // An empty cell counts as 0. Values are rounded to two places with
                    // decimal.Round's default banker's rounding, so "2.345" gives 2.34 and "2.355"
                    // gives 2.36.
                    poco.NettoWert = Parse(() => poco.NettoWert, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 3); ;

                    this.AlphascheinPositionZuschlagPocos.Add(poco);
                }


            }

            // Runs over every surcharge in the list, not only the rows just read, grouping them by
            // position with AlphascheinPositionPoco.KeyEqComparer. SingleOrDefault throws when one
            // position has two Import or two Importdeckel surcharges.
            foreach (var group in AlphascheinPositionZuschlagPocos.GroupBy(p => p.Position, AlphascheinPositionPoco.KeyEqComparer))
            {
                var imports = group.SingleOrDefault(z => z.TypZuschlag == ZuschlagTyp.Import);
                var importdeckel = group.SingleOrDefault(z => z.TypZuschlag == ZuschlagTyp.ImportDeckel);

                // When a position has both, only the smaller one stays applicable. Import 8.00
                // with Importdeckel 5.00 turns Import off, and Import 3.00 with Importdeckel 5.00
                // turns the Deckel off. On a tie, Import is turned off. A position with only one
                // of them keeps it applicable.
                if (imports != null && importdeckel != null)
                {
                    if (imports.NettoWert < importdeckel.NettoWert)
                        importdeckel.IstAnwendbar = false;
                    else
                        imports.IstAnwendbar = false;
                }
            }
        }

        /// <summary>
        /// Reads "GS_Köpfe" into GutschriftPocos and, for each row, a matching Alphaschein head of
        /// type InvoicePosition. ReadGutschriftPositionen finds its lines through that head's
        /// Belegnummer, so this must run first.
        /// </summary>
        private void ReadGutschriftKoepfe()
        {
            List<List<string>> content = new();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "GS_Köpfe", content);

            for (int i = 1; i < content.Count; i++)
            {
                var lstLine = content[i];

                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var poco = new GutschriftPoco();
                { // Füllen
                    poco.Id = GutschriftPocos.Count + 1;
                    poco.Belegnummer = lstLine[0];
                    poco.Belegdatum = Parse(() => poco.Belegdatum, DateTime.Parse, lstLine, 1);
                    // ParseVertriebsweg splits column 2 into the sales channel id and the
                    // reconciliation supplier id, and both are kept as references that hold only
                    // the id.
                    var pk = ParseVertriebsweg(lstLine[2]);
                    poco.Vertriebsweg = new VertriebswegPoco() { Id = pk.Vertriebsweg };
                    poco.RekoLieferant = new ArchiveNodePoco {Id=pk.rekoLieferant };
                    var belegart = lstLine[3];
                    // Lower-casing applies only to the manual check: "Manuell GS" gives
                    // GutschriftManual and "manuell LS" gives LastschriftManual. Otherwise exactly
                    // "GS" gives GutschriftReceived, and any other text, including "gs", gives
                    // LastschriftReceived.
                    if (belegart.ToLower().Contains("manuell")) {
                        poco.Typ = belegart.ToLower().Contains("gs") ? GutschriftTyp.GutschriftManual : GutschriftTyp.LastschriftManual ;
                    }
                    else
                    {
                        poco.Typ = belegart == "GS" ? GutschriftTyp.GutschriftReceived : GutschriftTyp.LastschriftReceived;
                    }
                    // Only the exact text "N" marks the document as not invoiced; an empty cell
                    // counts as invoiced.
                    poco.Fakturiert = lstLine[4] != "N";
                    poco.Wert = Parse(() => poco.Wert, ParseToDecimal_N2, lstLine, 6);
                    poco.WertMWSt = ParseOptional(() => poco.WertMWSt, decimal.Parse, lstLine, 7);
                    poco.WertBrutto = ParseOptional(() => poco.WertBrutto, decimal.Parse, lstLine, 8);

                    // Column 9 is optional, and the Count check guards rows read shorter than ten
                    // cells. A filled cell marks the document as a cancellation of the Belegnummer
                    // given there.
                    if (lstLine.Count > 9 && !DB.DALH.IsNullOrEmpty(lstLine[9]))
                    {
                        poco.StornoVonGutschriftBelegnummer = lstLine[9];
                        poco.IsStorno = true;
                    }
                    this.GutschriftPocos.Add(poco);

                    // The head mirrors the number, date, value and supplier of the credit note and
                    // takes its Pos from column 5. Its id continues the shared Alphaschein count.
                    var alphaPoco = new AlphascheinPoco();
                    alphaPoco.Id = AlphascheinPocos.Count + 1;
                    alphaPoco.Gutschrift = poco;
                    alphaPoco.Wert = poco.Wert;
                    alphaPoco.Typ = AlphascheinTyp.InvoicePosition;
                    alphaPoco.Pos = Parse(() => alphaPoco.Pos, int.Parse, lstLine, 5);
                    alphaPoco.Belegnummer = poco.Belegnummer;
                    alphaPoco.Belegdatum = poco.Belegdatum;
                    alphaPoco.RekoLieferant = poco.RekoLieferant;
                    AlphascheinPocos.Add(alphaPoco);

                    // create row position for manual documents
                    if (poco.Typ == GutschriftTyp.GutschriftManual || poco.Typ == GutschriftTyp.LastschriftManual)
                    {

                        // A manual document gets one position under the new head, keyed only by
                        // the head's id and carrying the whole net value.
                        var rekoPoco = new AlphascheinPositionPoco
                        {
                            Id = AlphascheinPositionPocos.Count + 1,
                            Kopf = new AlphascheinPoco { Id = alphaPoco.Id, IsKeyOnly = true },
                            NettoWert = poco.Wert,
                        };
                        AlphascheinPositionPocos.Add(rekoPoco);
                    }
                }
            }
        }

        /// <summary>
        /// Reads "GS_Positionen" into Alphaschein positions under the heads made by
        /// ReadGutschriftKoepfe. dctZaehler numbers lines per head in sheet order, so three rows
        /// for one Belegnummer get PosNr 1, 2 and 3 whatever their PosNrSAP.
        /// </summary>
        private void ReadGutschriftPositionen()
        {
            Dictionary<AlphascheinPoco, int> dctZaehler = new();

            List<List<string>> content = new();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "GS_Positionen", content);

            for (int i = 1; i < content.Count; i++)
            {
                var lstLine = content[i];

                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var poco = new AlphascheinPositionPoco();
                { // Füllen
                    poco.Id = AlphascheinPositionPocos.Count + 1;
                    // Single throws if no InvoicePosition head has this Belegnummer, or more than
                    // one does. That list is also filled by the Tageslieferschein readers below.
                    var kopf = AlphascheinPocos.Single(n => n.Belegnummer == lstLine[0] && n.Typ == AlphascheinTyp.InvoicePosition);
                    poco.Kopf = new AlphascheinPoco() { Id = kopf.Id, IsKeyOnly = true }; 
                    
                    // A head not yet in the dictionary starts at 1. The value stored after each
                    // line is the number for the next one.
                    if (!dctZaehler.TryGetValue(kopf, out int _posNrInAlphaschein))
                        _posNrInAlphaschein = 1;
                    
                    poco.PosNr = _posNrInAlphaschein;
                    dctZaehler[kopf] = ++_posNrInAlphaschein;

                    poco.PosNrSAP = Parse(() => poco.PosNrSAP, int.Parse, lstLine, 1);
                    poco.Typ = lstLine[10];
                    // TryParse leaves PZN unset when column 11 is empty or not a number.
                    if (int.TryParse(lstLine[11], out int _pzn))
                        poco.PZN = _pzn;
                    poco.Bezeichnung = lstLine[12];
                    // Quantity is rounded to four places and, unlike the price columns, has no
                    // branch for an empty cell.
                    poco.Menge = Parse(() => poco.Menge, x => decimal.Round(decimal.Parse(x), 4), lstLine, 13);
                    poco.NettoPreis = Parse(() => poco.NettoPreis, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 14);
                    // An empty discount stays null. Otherwise the value is scaled by 100 and
                    // rounded, so "0.125" becomes 12.50.
                    poco.Rabatt = Parse(() => poco.Rabatt, x => string.IsNullOrEmpty(x) ? (decimal?)null : decimal.Round(decimal.Parse(x) * 100, 2), lstLine, 15);
                    poco.NettoWert = Parse(() => poco.NettoWert, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 16);
                    // The sheet's tax code maps 1 to MWSt20, 2 to MWSt10 and 5 to MWSt13. Any
                    // other number falls back to MWSt0 and logs a warning.
                    switch (Parse("MWSt", int.Parse, lstLine, 17))
                    {
                        case 1:
                            poco.MWSt = MWStEnum.MWSt20;
                            break;
                        case 2:
                            poco.MWSt = MWStEnum.MWSt10;
                            break;
                        case 5:
                            poco.MWSt = MWStEnum.MWSt13;
                            break;
                        default:
                            poco.MWSt = MWStEnum.MWSt0;
                            this._logger.LogWarning("Ungültiger MwST-Code, setze auf 0.");
                            break;
                    }
                    this.AlphascheinPositionPocos.Add(poco);
                }
            }
        }

        /// <summary>
        /// Reads the "TL_Köpfe" and "ER_Köpfe" sheets, in that order, into TageslieferscheinPocos,
        /// with ids running on across both sheets. Column 2 is split into channel and supplier as
        /// for credit notes.
        /// </summary>
        private void ReadTagesliefscheinKoepfe()
        {
            foreach (var item in new string[] { "TL_Köpfe", "ER_Köpfe" })
            {
                List<List<string>> content = new();

                ExcelHelper.ReadXlsx(_logger, _belegPath, item, content);
                for (int i = 1; i < content.Count; i++)
                {
                    var lstLine = content[i];

                    if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                        continue;

                    var poco = new TageslieferscheinPoco();
                    { // Füllen
                        poco.Id = TageslieferscheinPocos.Count + 1;
                        poco.Belegnummer = lstLine[0];
                        poco.Belegdatum = Parse(() => poco.Belegdatum, DateTime.Parse, lstLine, 1);
                        var pk = ParseVertriebsweg(lstLine[2]);
                        poco.Vertriebsweg = new VertriebswegPoco() { Id = pk.Vertriebsweg };
                        poco.RekoLieferant = new ArchiveNodePoco() { Id = pk.rekoLieferant };

                        // "manuell" in column 3, in any case, gives Manual. Otherwise column 4
                        // decides: exactly "N" gives Received, and anything else gives Invoiced.
                        if (lstLine[3].ToLower() == "manuell")
                        {
                            poco.Typ = TageslieferscheinTyp.Manual;
                        }else
                        {
                            poco.Typ = lstLine[4] == "N" ? TageslieferscheinTyp.Received : TageslieferscheinTyp.Invoiced;
                        }
                        poco.Wert = Parse(() => poco.Wert, ParseToDecimal_N2, lstLine, 6);
                        poco.WertMWSt = ParseOptional(() => poco.WertMWSt, decimal.Parse, lstLine, 7);
                        poco.WertBrutto = ParseOptional(() => poco.WertBrutto, decimal.Parse, lstLine, 8);
                        if (lstLine.Count > 9 && !DB.DALH.IsNullOrEmpty(lstLine[9]))
                        {
                            poco.StornoVonTageslieferscheinBelegnummer = lstLine[9];
                            poco.IsStorno= true;
                        }

                        this.TageslieferscheinPocos.Add(poco);


                        // create row position for manual documents
                        if (poco.Typ == TageslieferscheinTyp.Manual)
                        {

                            // A manual delivery note gets an Alphaschein head of type
                            // InvoicePosition that copies its date, number and supplier and points
                            // back only by id. Its Wert is left unset, unlike the head built for
                            // credit notes.
                            var rekoPoco = new AlphascheinPoco
                            {
                                Id = AlphascheinPocos.Count + 1,
                                Typ = AlphascheinTyp.InvoicePosition,
                                Belegdatum = poco.Belegdatum,
                                Belegnummer = poco.Belegnummer,
                                RekoLieferant = poco.RekoLieferant,
                                Tageslieferschein = new TageslieferscheinPoco { Id = poco.Id, IsKeyOnly = true },
                            };
                            AlphascheinPocos.Add(rekoPoco);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Reads "TL_Positionen" and "ER_Positionen", creating Alphaschein heads on the fly with
        /// positions beneath them, and keeps each head's line count, net sum and quantity sum up to
        /// date. TageslieferscheinPocos must already be loaded, since each row's delivery note is
        /// found there with Single.
        /// </summary>
        private void ReadTagesliefscheinPositionen()
        {
            foreach (var item in new string[] { "TL_Positionen", "ER_Positionen" })
            {
                // The line counter is reset for each sheet.
                Dictionary<AlphascheinPoco, int> dctZaehler = new();

                List<List<string>> content = new();

                ExcelHelper.ReadXlsx(_logger, _belegPath, item, content);

                // kopf and poco_tl hold the head of the previous row, so consecutive rows can
                // share it.
                AlphascheinPoco kopf = null;
                TageslieferscheinPoco poco_tl = null;
                for (int i = 1; i < content.Count; i++)
                {
                    var lstLine = content[i];

                    if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                        continue;

                    var poco = new AlphascheinPositionPoco();
                    { // Füllen
                        poco.Id = AlphascheinPositionPocos.Count + 1;
                        // A new head starts when the delivery note number in column 0 or the
                        // Alphaschein number in column 2 differs from the previous row. kopf ==
                        // null is tested first, so poco_tl is not read on the first row. Rows of
                        // one head must therefore be contiguous: if the pair A/X reappears after
                        // A/Y, a second head for X is created and its counter starts at 1 again.
                        if (kopf == null || lstLine[0] != poco_tl.Belegnummer || lstLine[2] != kopf.Belegnummer)
                        {

                            // Single throws when no delivery note has this number, or more than
                            // one does, for example the same number on both the TL and ER sheets.
                            poco_tl = TageslieferscheinPocos.Single(tl => tl.Belegnummer == lstLine[0]);
                            kopf = new AlphascheinPoco();
                            kopf.Id = AlphascheinPocos.Count() + 1;
                            kopf.Tageslieferschein = new TageslieferscheinPoco() { Id = poco_tl.Id, IsKeyOnly = true };
                            kopf.Belegnummer = lstLine[2];
                            // The head takes its date from column 4, its SAP position from column
                            // 1 and its order kind from column 9, parsed by name into
                            // AlphascheinAuftragsartEnum. Pos and Wert start at 0 so the lines
                            // below can be summed into them.
                            kopf.Belegdatum = Parse(() => kopf.Belegdatum, DateTime.Parse, lstLine, 4);
                            kopf.PosNrSAP = Parse(() => kopf.PosNrSAP, int.Parse, lstLine, 1);
                            kopf.Vertriebsweg = null;
                            kopf.Auftragsart = Parse(() => kopf.Auftragsart, x => (AlphascheinAuftragsartEnum)Enum.Parse(typeof(AlphascheinAuftragsartEnum), x), lstLine, 9);
                            kopf.Pos = 0;
                            kopf.Wert = 0;
                            kopf.Typ = AlphascheinTyp.InvoicePosition;
                            kopf.RekoLieferant = poco_tl.RekoLieferant;

                            AlphascheinPocos.Add(kopf);
                        }

                        // Lines refer to the head only by id, while the running totals below are
                        // added to the shared kopf object itself.
                        poco.Kopf = new AlphascheinPoco() { Id = kopf.Id, IsKeyOnly = true };

                        if(!dctZaehler.TryGetValue(kopf, out int _posNrInAlpha))
                            _posNrInAlpha = 1;
                        poco.PosNr = _posNrInAlpha;
                        dctZaehler[kopf] = ++_posNrInAlpha;

                        poco.PosNrSAP = Parse(() => poco.PosNrSAP, int.Parse, lstLine, 3);
                        poco.BestellNummer = lstLine[5];
                        // Order number and date come from columns 5 and 6, which the credit-note
                        // position reader does not set.
                        poco.BestellDatum = Parse(() => poco.BestellDatum, DateTime.Parse, lstLine, 6);
                        if (int.TryParse(lstLine[11], out int _pzn))
                            poco.PZN = _pzn;
                        poco.Bezeichnung = lstLine[12];
                        poco.Menge = Parse(() => poco.Menge, x => decimal.Round(decimal.Parse(x), 4), lstLine, 13);
                        poco.NettoPreis = Parse(() => poco.NettoPreis, x => decimal.Round(string.IsNullOrEmpty(x)? 0 : decimal.Parse(x), 2), lstLine, 14);
                        poco.NettoWert = Parse(() => poco.NettoWert, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x),2), lstLine, 16);
                        var mwst = Parse("MWSt", int.Parse, lstLine, 17);
                        switch (mwst)
                        {
                            case 1:
                                poco.MWSt = MWStEnum.MWSt20;
                                break;
                            case 2:
                                poco.MWSt = MWStEnum.MWSt10;
                                break;
                            case 5:
                                poco.MWSt = MWStEnum.MWSt13;
                                break;
                            default:
                                poco.MWSt = MWStEnum.MWSt0;
                                this._logger.LogWarning("Ungültiger MwST-Code, setze auf 0.");
                                break;
                        }

                        poco.Typ = lstLine[10];

                        // For example, two lines with NettoWert 10.00 and 5.50 and Menge 1 and 2
                        // leave the head at Pos 2, Wert 15.50 and Menge 3.
                        kopf.Pos += 1;
                        kopf.Wert += poco.NettoWert;
                        // The header is new here and starts without a quantity, which counts as
                        // zero, so Menge sums the quantities of its lines.
                        kopf.Menge = (kopf.Menge ?? 0) + poco.Menge;
                        AlphascheinPositionPocos.Add(poco);
                    }
                }
            }
        }

        /// <summary>
        /// Reads "TL_Zuschläge" and "ER_Zuschläge" into surcharges for the positions made by
        /// ReadTagesliefscheinPositionen. Unlike the Alpha sheet, the head number sits in column 1
        /// and the SAP position in column 2, and heads are searched with type InvoicePosition.
        /// </summary>
        private void ReadTagesliefscheinPositionZuschlaege()
        {
            foreach (var item in new string[] { "TL_Zuschläge", "ER_Zuschläge" })
            {
                List<List<string>> content = new();

                ExcelHelper.ReadXlsx(_logger, _belegPath, item, content);

                for (int i = 1; i < content.Count; i++)
                {
                    var lstLine = content[i];

                    if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                        continue;

                    var poco = new AlphascheinPositionZuschlagPoco();
                    { // Füllen
                        // Ids run on across both sheets, so surcharges from the daily and the
                        // receipt sheet never share an id.
                        poco.Id = AlphascheinPositionZuschlagPocos.Count + 1;
                        poco.IstAnwendbar = true;
                        // kopf is the stored head object, so the value added below changes the
                        // head that ReadTagesliefscheinPositionen summed.
                        var kopf = this.AlphascheinPocos.Single(n => n.Belegnummer == lstLine[1] && n.Typ == AlphascheinTyp.InvoicePosition);
                        poco.Position = new AlphascheinPositionPoco() { Id = this.AlphascheinPositionPocos.FirstOrDefault(n => n.Kopf.Id == kopf.Id && n.PosNrSAP.ToString() == lstLine[2]).Id };
                        poco.Bezeichnung = lstLine[3];
                        // This keyword chain has no Beschaffungsspesen branch, so such text ends
                        // up as Unknown here.
                        if (poco.Bezeichnung.Contains("Importdeckel"))
                        {
                            poco.TypZuschlag = ZuschlagTyp.ImportDeckel;
                        }
                        else if (poco.Bezeichnung.Contains("Import"))
                        {
                            poco.TypZuschlag = ZuschlagTyp.Import;
                        }
                        else if (poco.Bezeichnung.Contains("Mindermenge"))
                        {
                            poco.TypZuschlag = ZuschlagTyp.Mindermenge;
                        }
                        else if (poco.Bezeichnung.Contains("Blitz"))
                        {
                            poco.TypZuschlag = ZuschlagTyp.Blitzservice;
                        }
                        else
                        {
                            poco.TypZuschlag = ZuschlagTyp.Unknown;
                        }
                        poco.NettoWert = Parse(() => poco.NettoWert, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 4); ;

                        // Every surcharge except Mindermenge is added to the head's Wert. With a
                        // head at 15.50, an Import surcharge of 2.00 makes 17.50, and a
                        // Mindermenge of 3.00 leaves it at 17.50. This method does not settle
                        // Import against Importdeckel, so both are added.
                        if (poco.TypZuschlag != ZuschlagTyp.Mindermenge)
                        {
                            kopf.Wert += poco.NettoWert;
                        }

                        this.AlphascheinPositionZuschlagPocos.Add(poco);
                    }
                }
            }
        }

        /// <summary>
        /// Reads "SR_Köpfe" into RechnungPocos. The type is Manual only for "manuell" in column 3,
        /// in any case, and Invoiced for everything else.
        /// </summary>
        private void ReadRechnungKoepfe()
        {
            List<List<string>> content = new();

            ExcelHelper.ReadXlsx(_logger, _belegPath, "SR_Köpfe", content);

            for (int i = 1; i < content.Count; i++)
            {
                var lstLine = content[i];

                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var poco = new RechnungPoco();
                { // Füllen
                    poco.Id = RechnungPocos.Count + 1;
                    poco.Belegnummer = lstLine[0];
                    poco.Belegdatum = Parse(() => poco.Belegdatum, DateTime.Parse, lstLine, 1);
                    var pk = ParseVertriebsweg(lstLine[2]);
                    poco.Vertriebsweg = new VertriebswegPoco() { Id = pk.Vertriebsweg };
                    poco.RekoLieferant = new ArchiveNodePoco() { Id = pk.rekoLieferant };

                    if (lstLine[3].ToLower() == "manuell" )
                    {
                        poco.Typ = RechnungTyp.Manual;
                    }else
                    {
                        poco.Typ = RechnungTyp.Invoiced;
                    }
                    poco.Wert = Parse(() => poco.Wert, ParseToDecimal_N2, lstLine, 6);
                    poco.WertMWSt = ParseOptional(() => poco.WertMWSt, decimal.Parse, lstLine, 7);
                    poco.WertBrutto = ParseOptional(() => poco.WertBrutto, decimal.Parse, lstLine, 8);

                    if (lstLine.Count > 9 && !DB.DALH.IsNullOrEmpty(lstLine[9]))
                    {
                        poco.StornoVonRechnungBelegnummer = lstLine[9];
                        poco.IsStorno = true;
                    }

                    this.RechnungPocos.Add(poco);


                    // create row position for manual documents
                    if (poco.Typ == RechnungTyp.Manual)
                    {

                        // A manual invoice gets a delivery note of type InvoicePosition that
                        // copies its date, value, number and supplier and points to the invoice by
                        // key. It shares TageslieferscheinPocos and its id count, so a later
                        // lookup there by Belegnummer sees it too.
                        var rekoPoco = new TageslieferscheinPoco
                        {
                            Id = TageslieferscheinPocos.Count + 1,
                            Typ = TageslieferscheinTyp.InvoicePosition,
                            Belegdatum = poco.Belegdatum,
                            Wert = poco.Wert,
                            Belegnummer = poco.Belegnummer, 
                            RekoLieferant = poco.RekoLieferant,
                            Kopf = new RechnungPoco { Id = poco.Id, IsKeyOnly = true },
                        };
                        TageslieferscheinPocos.Add(rekoPoco);
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
