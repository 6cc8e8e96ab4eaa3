/*
 * Reads goods-receipt, returns, backlog, demand and sales-statistics data from Excel sheets into
 * the in-memory POCO lists, and writes Alpha heads and positions back to a workbook. Each reader
 * has ExcelHelper.ReadXlsx fill a list of rows of strings, skips row 0 as the header, skips rows
 * whose cells are all blank, and appends one POCO per row. ReadWawiConfigDaten sets
 * WawiHeuteConfig, which ReadAbsatzstatistik uses to shift months, so the config must be read
 * first for the shift to apply. Within the goods-receipt read, heads are loaded before positions
 * because each position looks up its head by Vorgangsnummer.
 */
using Microsoft.Extensions.Logging;
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    public partial class ExcelSource : IMemorySource
    {
        /// <summary>
        /// Builds AbsatzstatistikPocos from the "Absatzstatistik" sheet. Column 0 is the PZN,
        /// column 1 the start year, and columns 2 to 13 twelve monthly values. The values are
        /// regrouped into per-PZN, per-year arrays of twelve months, shifted by the month distance
        /// between today and WawiHeuteConfig. The result is one POCO per PZN and year.
        /// </summary>
        private void ReadAbsatzstatistik()
        {
            var lstLines = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _wawiDatenPath, "Absatzstatistik", lstLines);

            var dctFinal = new Dictionary<int, Dictionary<int, int?[]>>(lstLines.Count);

            // Stays zero when no config date was read, so values then land in the months of their
            // own row.
            var currentMonthOffset = 0;
            if (WawiHeuteConfig.HasValue)
            {
                // Counts months as year*12+month on both sides. If today is a January and the
                // config date is the October before it, the offset is 3.
                currentMonthOffset = DateTime.Today.Year * 12 + DateTime.Today.Month - (WawiHeuteConfig.Value.Year * 12 + WawiHeuteConfig.Value.Month);
            }

            // Starts at 1 to skip the header row.
            for (var i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines.ElementAt(i);
                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var fromValues = new int?[12];
                var pzn = 0;
                pzn = Parse(() => pzn, int.Parse, lstLine, 0);
                var yearFrom = 0;
                yearFrom = Parse(() => yearFrom, int.Parse, lstLine, 1);

                // Rows sharing a PZN merge into one inner dictionary. A later row overwrites any
                // month an earlier row already set for the same year.
                if (!dctFinal.ContainsKey(pzn))
                    dctFinal[pzn] = new Dictionary<int, int?[]>();

                fromValues[0] = ParseOptional(() => fromValues[0], int.Parse, lstLine, 2);
                fromValues[1] = ParseOptional(() => fromValues[1], int.Parse, lstLine, 3);
                fromValues[2] = ParseOptional(() => fromValues[2], int.Parse, lstLine, 4);
                fromValues[3] = ParseOptional(() => fromValues[3], int.Parse, lstLine, 5);
                fromValues[4] = ParseOptional(() => fromValues[4], int.Parse, lstLine, 6);
                fromValues[5] = ParseOptional(() => fromValues[5], int.Parse, lstLine, 7);
                fromValues[6] = ParseOptional(() => fromValues[6], int.Parse, lstLine, 8);
                fromValues[7] = ParseOptional(() => fromValues[7], int.Parse, lstLine, 9);
                fromValues[8] = ParseOptional(() => fromValues[8], int.Parse, lstLine, 10);
                fromValues[9] = ParseOptional(() => fromValues[9], int.Parse, lstLine, 11);
                fromValues[10] = ParseOptional(() => fromValues[10], int.Parse, lstLine, 12);
                fromValues[11] = ParseOptional(() => fromValues[11], int.Parse, lstLine, 13);

                for (var m = 0; m < 12; m++)
                {
                    // Spreads each row across years when shifted. With offset 3 and m = 10,
                    // monatOffset is 13, giving year yearFrom + 1 and array index 1.
                    var monatOffset = m + currentMonthOffset;
                    var yearOffset = monatOffset / 12;
                    var monthOffset = monatOffset % 12;

                    var year = yearFrom + yearOffset;
                    if (!dctFinal[pzn].ContainsKey(year))
                        dctFinal[pzn][year] = new int?[12];

                    dctFinal[pzn][year][monthOffset] = fromValues[m];
                }
            }

            // The Id counter runs across all PZNs, giving each emitted POCO its own sequential Id
            // starting at 0.
            var id = 0;
            foreach (var lstPosPzn in dctFinal)
            {
                // Within one PZN, the newest year is emitted first.
                foreach (var lstPosY in lstPosPzn.Value.OrderByDescending(a => a.Key))
                {
                    var objPoco = new AbsatzstatistikPoco();
                    objPoco.Id = id;
                    objPoco.PZN = lstPosPzn.Key;
                    objPoco.Jahr = lstPosY.Key;
                    objPoco.Monat01 = lstPosY.Value[0];
                    objPoco.Monat02 = lstPosY.Value[1];
                    objPoco.Monat03 = lstPosY.Value[2];
                    objPoco.Monat04 = lstPosY.Value[3];
                    objPoco.Monat05 = lstPosY.Value[4];
                    objPoco.Monat06 = lstPosY.Value[5];
                    objPoco.Monat07 = lstPosY.Value[6];
                    objPoco.Monat08 = lstPosY.Value[7];
                    objPoco.Monat09 = lstPosY.Value[8];
                    objPoco.Monat10 = lstPosY.Value[9];
                    objPoco.Monat11 = lstPosY.Value[10];
                    objPoco.Monat12 = lstPosY.Value[11];

                    AbsatzstatistikPocos.Add(objPoco);
                    id++;
                }
            }
        }

        /// <summary>
        /// Takes the date in column 0 of the first data row of the "Config" sheet. With no data
        /// row, WawiHeuteConfig is left as it was.
        /// </summary>
        private void ReadWawiConfigDaten()
        {
            var lstLines = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _wawiDatenPath, "Config", lstLines);
            if (lstLines.Count < 2)
                return;

            var lstLine = lstLines.ElementAt(1);
            WawiHeuteConfig = ParseOptional(() => WawiHeuteConfig, DateTime.Parse, lstLine, 0);
        }

        /// <summary>
        /// Overwrites _belegPath with a copy of the template, then writes all Alpha heads to
        /// "Alpha_Köpfe" and all Alpha positions to "Alpha_Positionen" in that copy.
        /// </summary>
        private void WriteBelegDaten()
        {
            System.IO.File.Copy(BELEG_PATH_VORLAGE, _belegPath, true);

            var lstLines = new List<List<string>>();

            foreach (var objKopf in AlphascheinPocos)
            {
                var lstLine = new List<string>();
                lstLine.Add(objKopf.Belegnummer);
                // Dates are written as OLE Automation serial numbers formatted with _ciEnUs, so
                // the decimal separator does not depend on the machine culture.
                lstLine.Add(objKopf.Belegdatum.ToOADate().ToString(_ciEnUs));
                // A head without Vertriebsweg yields a null cell here.
                lstLine.Add(objKopf.Vertriebsweg?.Id.ToString());
                lstLine.Add("Alpha");
                lstLine.Add(objKopf.Auftragsart.ToString());
                lstLine.Add(objKopf.Menge.ToString());
                lstLine.Add(objKopf.Wert.ToString(_ciEnUs));
                lstLine.Add("nein");

                lstLines.Add(lstLine);
            }

            ExcelHelper.WriteXlsx(_belegPath, "Alpha_Köpfe", lstLines);

            var lstLinesPos = new List<List<string>>();

            foreach (var objAlph in AlphascheinPositionPocos)
            {
                // Single throws unless exactly one head carries the position's head Id, so every
                // position needs a matching head in AlphascheinPocos.
                var objKopf = AlphascheinPocos.Single(n => n.Id == objAlph.Kopf.Id);

                var lstLine = new List<string>();
                lstLine.Add(objKopf.Belegnummer);
                lstLine.Add(objAlph.PosNr.ToString());
                lstLine.Add(objAlph.BestellNummer.ToString());
                lstLine.Add(objAlph.BestellDatum.ToOADate().ToString(_ciEnUs));
                // Empty strings hold the unused columns, keeping every later value at its fixed
                // column index.
                lstLine.Add("");
                lstLine.Add("");
                lstLine.Add("");
                lstLine.Add("");
                lstLine.Add(objAlph.PZN.ToString());
                lstLine.Add(objAlph.Bezeichnung.ToString());
                lstLine.Add("");
                lstLine.Add("");
                lstLine.Add(objAlph.Menge.ToString(_ciEnUs));
                lstLine.Add(objAlph.NettoPreis.ToString(_ciEnUs));
                lstLine.Add(objAlph.NettoWert.ToString(_ciEnUs));
                // A missing AVP is written as 0.
                lstLine.Add((objAlph.AVP ?? 0.0m).ToString(_ciEnUs));
                lstLine.Add("");
                lstLine.Add(objAlph.MWSt.ToString());
                lstLinesPos.Add(lstLine);
            }

            ExcelHelper.WriteXlsx(_belegPath, "Alpha_Positionen", lstLinesPos);

        }

        /// <summary>
        /// Heads and positions are read together inside ReadWareneingangDaten, so their order is
        /// kept there. The other three reads take no data from each other in the code shown.
        /// </summary>
        private void ReadERPDaten()
        {
            ReadWareneingangDaten();
            ReadRetourenDaten();
            ReadRueckstaendeERP();
            ReadArtikelNachfragen();
        }

        /// <summary>
        /// Reads the "RückstandWaWi" sheet of the goods-receipt workbook. Column 0 is the name,
        /// column 1 the quantity parsed to a nullable decimal, and column 2 the PZN, kept as text.
        /// </summary>
        private void ReadRueckstaendeERP()
        {
            var lstLines = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _wareneingangPath, "RückstandWaWi", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines[i];

                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var poco = new RueckstandWaWiPoco();
                poco.Bezeichnung = lstLine[0];
                poco.Menge = Parse(() => poco.Menge, ParseToNullableDecimal_N2, lstLine, 1);

                poco.PZN = lstLine[2];

                RueckstandWaWiPocos.Add(poco);
            }
        }

        /// <summary>
        /// The first block fills WareneingangPocos from "Köpfe"; the second fills
        /// WareneingangPositionPocos from "Positionen". The blocks must stay in this order, because
        /// position rows whose head is not yet loaded cause an exception.
        /// </summary>
        private void ReadWareneingangDaten()
        {
            _logger.LogInformation("Lese Wareneingangsdaten ein.");
            {
                var lstLines = new List<List<string>>();
                ExcelHelper.ReadXlsx(_logger, _wareneingangPath, "Köpfe", lstLines);

                for (int i = 1; i < lstLines.Count; i++)
                {
                    var lstLine = lstLines[i];

                    if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                        continue;

                    var poco = new WareneingangPoco();
                    // The Id is the sheet row index, so it is unique per sheet, and skipped blank
                    // rows leave gaps.
                    poco.Id = i;
                    poco.IDF = lstLine[0];
                    // The wholesaler code is trimmed and upper-cased; it also stands in as
                    // supplier name when column 4 is blank.
                    poco.GHKennung = lstLine[1]?.Trim().ToUpperInvariant() ?? "";
                    poco.Vorgangsnummer = lstLine[2];
                    poco.LieferantenName = !string.IsNullOrWhiteSpace(lstLine[4]) ? lstLine[4].Trim() : poco.GHKennung;
                    // A cell containing "." is treated as date text for DateTime.Parse in the
                    // current culture. Otherwise it is an OLE Automation serial number, as Excel
                    // stores dates.
                    if (lstLine[7].Contains("."))
                    {
                        poco.WawiBearbeitetAm = DateTime.Parse(lstLine[7]);
                    }
                    else
                    {
                        poco.WawiBearbeitetAm = DateTime.FromOADate(double.Parse(lstLine[7]));
                    }

                    // The time is either "hh:mm" text or a fraction of a day, so 0.5 adds 12
                    // hours.
                    if (lstLine[8].Contains(":"))
                    {
                        poco.WawiBearbeitetAm = poco.WawiBearbeitetAm.Add(TimeSpan.Parse(lstLine[8]));
                    }
                    else
                    {
                        poco.WawiBearbeitetAm = poco.WawiBearbeitetAm.Add(TimeSpan.FromHours(double.Parse(lstLine[8]) * 24.0));
                    }

                    // Replaces a real creation date with a fixed base plus i seconds, so values
                    // are distinct and ascend with row order.
                    poco.DatumErstellt = new DateTime(2000, 2, 2).AddSeconds(i);
                    poco.Menge = int.Parse(lstLine[9]);
                    poco.Wert = decimal.Round(decimal.Parse(lstLine[10]), 2);
                    // Columns 11 and 12 are optional; shorter rows get false and null.
                    poco.IstDirektbestellung = lstLine.Count > 11 ? lstLine[11] == "Ja" : false;
                    poco.Auftragsnummer = lstLine.Count > 12 ? lstLine[12] : null;

                    WareneingangPocos.Add(poco);
                }
            }

            {
                var lstLines = new List<List<string>>();
                ExcelHelper.ReadXlsx(_logger, _wareneingangPath, "Positionen", lstLines);

                for (int i = 1; i < lstLines.Count; i++)
                {
                    var lstLine = lstLines[i];

                    if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                        continue;

                    var poco = new WareneingangPositionPoco();
                    poco.Id = i;

                    // The first head with the same Vorgangsnummer wins. A missing head is logged
                    // and thrown, which ends the whole read.
                    var kopf = WareneingangPocos.FirstOrDefault(n => n.Vorgangsnummer == lstLine[2]);
                    if (kopf == null)
                    {
                        var strMessage = $"Es konnte kein Kopf für die Wareneingangsposition mit der Vorgangsnummer {lstLine[2] ?? "<NULL>"} und Vorgangsposition {lstLine[3] ?? "<NULL>"} gefunden werden.";
                        _logger.LogError(strMessage);
                        throw new Exception(strMessage);
                    }

                    // Only the head's Id is carried, in a new object marked IsKeyOnly, rather than
                    // a reference to the loaded head.
                    poco.Kopf = new WareneingangPoco()
                    {
                        Id = kopf.Id,
                        IsKeyOnly = true
                    };

                    poco.PosNr = Parse(() => poco.PosNr, int.Parse, lstLine, 3);

                    poco.Menge = Parse(() => poco.Menge, ParseToDecimal_N2, lstLine, 5);
                    poco.NaturalrabattMenge = Parse(() => poco.NaturalrabattMenge, ParseToDecimal_N2, lstLine, 9);
                    poco.Wert = decimal.Round(decimal.Parse(lstLine[8]), 2);
                    poco.PZN = Parse(() => poco.PZN, int.Parse, lstLine, 0);
                    poco.Bezeichnung = lstLine[1];

                    // Column 7 holds a tax code from 0 to 3. Any other number maps to MWSt0 with a
                    // warning instead of failing.
                    switch (Parse("MWSt", int.Parse, lstLine, 7))
                    {
                        case 0: //voll
                            poco.MWSt = MWStEnum.MWSt20;
                            break;
                        case 1: //ermässigt
                            poco.MWSt = MWStEnum.MWSt10;
                            break;
                        case 2: //Befreit
                            poco.MWSt = MWStEnum.MWSt0;
                            break;
                        case 3: //Halbe
                            poco.MWSt = MWStEnum.MWSt13;
                            break;
                        default:
                            poco.MWSt = MWStEnum.MWSt0;
                            _logger.LogWarning("Ungültiger MwST-Code, setze auf 0.");
                            break;
                    }

                    if (lstLine.Count > 10)
                    {
                        poco.Charge = string.IsNullOrWhiteSpace(lstLine[10]) ? null : lstLine[10];
                    }

                    // When ParseOptional yields null for columns 11 or 12, both values fall back
                    // to the rounded column-8 value held in poco.Wert.
                    poco.WertAep = decimal.Round(ParseOptional(() => poco.WertAep, decimal.Parse, lstLine, 11) ?? poco.Wert, 2);
                    poco.WertKonditioniert = decimal.Round(ParseOptional(() => poco.WertKonditioniert, decimal.Parse, lstLine, 12) ?? poco.Wert, 2);

                    // Must stay after the two fallbacks above, since they read poco.Wert before it
                    // is overwritten here.
                    poco.Wert = -1m;
                    poco.NettoPreis = -1m;

                    WareneingangPositionPocos.Add(poco);
                }
            }
            _logger.LogInformation("Wareneingangsdaten eingelesen.");
        }

        /// <summary>
        /// Reads the "Retouren" sheet into RetourenPocos, one POCO per non-blank row, with its Id
        /// set to the row index. Column 3 is optional, while the date, position, PZN and quantity
        /// columns must parse, or an exception ends the read.
        /// </summary>
        private void ReadRetourenDaten()
        {
            _logger.LogInformation("Lese Retourendaten ein.");
            var lstLines = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _wareneingangPath, "Retouren", lstLines);

            for (int i = 1; i < lstLines.Count; i++)
            {
                var lstLine = lstLines[i];

                if (lstLine.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                var poco = new RetourePoco();
                poco.Id = i;
                poco.IDF = lstLine[0];
                poco.GHKennung = lstLine[1];
                poco.Vorgangsnummer = lstLine[2];
                // A blank external number becomes null; otherwise it gets a fixed text prefix.
                poco.ExterneNummer = string.IsNullOrWhiteSpace(lstLine[3]) ? null : "Ext. Ref. Nr. " + lstLine[3];
                poco.LieferantenName = lstLine[5].Trim();
                // Dates use the same two formats as in the goods-receipt heads: text containing
                // "." or an OLE Automation serial number.
                if (lstLine[6].Contains("."))
                {
                    poco.DatumErstellt = DateTime.Parse(lstLine[6]);
                }
                else
                {
                    poco.DatumErstellt = DateTime.FromOADate(double.Parse(lstLine[6]));
                }
                if (lstLine[7].Contains("."))
                {
                    poco.WawiBearbeitetAm = DateTime.Parse(lstLine[7]);
                }
                else
                {
                    poco.WawiBearbeitetAm = DateTime.FromOADate(double.Parse(lstLine[7]));
                }
                poco.Positionsnummer = int.Parse(lstLine[8]);
                poco.PZN = int.Parse(lstLine[9]);
                poco.Bezeichnung = lstLine[10];
                poco.Menge = int.Parse(lstLine[11]);

                RetourenPocos.Add(poco);
            }
        }
    }
}
