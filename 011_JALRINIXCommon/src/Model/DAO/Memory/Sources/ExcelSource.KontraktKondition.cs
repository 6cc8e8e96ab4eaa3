/*
 * Loads contract data from named worksheets of the workbook at _aktionenPath into the in-memory
 * lists KontraktPocos, KontraktPositionPocos, MischgruppePocos and KonditionPocos. Each reader
 * fills a list of string rows through ExcelHelper.ReadXlsx, skips the header row and fully blank
 * rows, and maps fixed column indexes to properties using Parse for required cells and
 * ParseOptional for cells that may be empty. References to another entity (contract, mix group,
 * position) are set as new pocos that carry only an Id. Conditions are read before their tiers,
 * and the list of (position number, condition) pairs built from the condition sheet is handed on
 * to ReadKonditionStaffelDaten.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Text;
using JALRINIX.Common.Services;

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    public partial class ExcelSource : IMemorySource
    {
        /// <summary>
        /// Reads the "Kontrakt" sheet and appends one KontraktPoco per non-blank data row to
        /// KontraktPocos, attaching the text of a ReadMe.txt found next to the workbook.
        /// </summary>
        private void ReadKontraktDaten()
        {
            List<List<string>> kontrakteRaw = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "Kontrakt", kontrakteRaw);

            // readme stays null unless ReadMe.txt exists in the workbook's directory; the same
            // text is then shared by every contract read below.
            string readme = null;
            var dirName = Path.GetDirectoryName(_aktionenPath);
            var readmeFile = "ReadMe.txt";
            if (dirName != null && File.Exists(Path.Combine(dirName, readmeFile)))
            {
                readme = File.ReadAllText(Path.Combine(dirName, readmeFile));
            }

            // Row 0 holds the column headers, so data starts at index 1.
            for (int rowIndex = 1; rowIndex < kontrakteRaw.Count; rowIndex++)
            {
                List<string> kontrakt = kontrakteRaw.ElementAt(rowIndex);
                // A row whose cells are all null or whitespace is skipped, so trailing empty rows
                // in the sheet produce no contract.
                if (kontrakt.All(n => string.IsNullOrWhiteSpace(n)))
                    continue;

                KontraktPoco p = new KontraktPoco();
                p.SAPId = kontrakt[0];
                // Column 5 is never read; the mapping jumps from column 4 to column 6.
                p.Id = Parse(() => p.Id, i => int.Parse(i), kontrakt, 1);
                p.Bezeichnung = DALH.IsNullOrEmpty(kontrakt[2]) ? null : kontrakt[2];
                p.GueltigVon = Parse(() => p.GueltigVon, i => DateTime.Parse(i), kontrakt, 3);
                p.GueltigBis = ParseOptional(() => p.GueltigBis, i => DateTime.Parse(i), kontrakt, 4);
                p.Periode = Parse(() => p.Periode, (period) => period.ParseEnum<KontraktPeriodeEnum>(true), kontrakt, 6);
                // An empty maximum-duration cell becomes 0 rather than null; column 9
                // (repetitions) below is handled the same way.
                p.AbruferMaximaldauer = ParseOptional(() => p.AbruferMaximaldauer, i => int.Parse(i), kontrakt, 7) ?? 0;
                p.AbruferEinschreibungBis = ParseOptional(() => p.AbruferEinschreibungBis, i => DateTime.Parse(i), kontrakt, 8);
                p.AbruferWiederholungen = ParseOptional(() => p.AbruferWiederholungen, i => int.Parse(i), kontrakt, 9) ?? 0;
                p.AbruferZielmengenBerechnung = ParseOptional(() => p.AbruferZielmengenBerechnung, (berechnung) => berechnung.ParseEnum<AbruferZielmengenBerechnungEnum>(true), kontrakt, 10);
                p.Mindestwert = Parse(() => p.Mindestwert, (w) => ParseToDecimal_N2(w), kontrakt, 11);
                p.EinkaufWert = Parse(() => p.EinkaufWert, (w) => ParseToDecimal_N2(w), kontrakt, 12);
                p.EinkaufRabatt = Parse(() => p.EinkaufRabatt, (w) => ParseToDecimal_N2(w), kontrakt, 13);
                p.Ueberweiser = Parse(() => p.Ueberweiser, (u) => u.ParseEnum<KontraktUeberweiserEnum>(true), kontrakt, 14);
                p.Auszahlung = Parse(() => p.Auszahlung, (a) => a.ParseEnum<KontraktAuszahlungEnum>(true), kontrakt, 15);
                p.Ueberschneidung = Parse(() => p.Ueberschneidung, (ue) => ue.ParseEnum<KontraktUeberschneidungEnum>(true), kontrakt, 16);
                // With an empty column 17 the text is just the readme, which may be null;
                // otherwise the cell text, a blank line and the readme are joined, and a null
                // readme leaves the cell text followed by "\n\n".
                p.Text = DALH.IsNullOrEmpty(kontrakt[17]) ? readme : kontrakt[17] + "\n\n" + readme;
                p.NaechsteEndabrechnung = Parse(() => p.NaechsteEndabrechnung, i => DateTime.Parse(i), kontrakt, 18);
                p.EinkaufWertOhneUeberweiser = ParseOptional(() => p.EinkaufWertOhneUeberweiser, (w) => ParseToDecimal_N2(w), kontrakt, 19) ?? decimal.Zero;
                p.EinkaufWertUeberweiser = ParseOptional(() => p.EinkaufWertUeberweiser, (w) => ParseToDecimal_N2(w), kontrakt, 20) ?? decimal.Zero;

                // When neither split value is given (both 0 after the ?? defaults), the whole
                // purchase value counts as the part without transferrer: EinkaufWert 120.00 gives
                // EinkaufWertOhneUeberweiser 120.00 while EinkaufWertUeberweiser stays 0. Two
                // explicit zeros in the sheet are treated the same as two empty cells.
                if (p.EinkaufWertOhneUeberweiser == 0 && p.EinkaufWertUeberweiser == 0)
                {
                    p.EinkaufWertOhneUeberweiser = p.EinkaufWert;
                }

                KontraktPocos.Add(p);
            }
        }

        /// <summary>
        /// Reads the "KontraktPosition" sheet into KontraktPositionPocos, using the same
        /// header-skip and blank-row rules as ReadKontraktDaten.
        /// </summary>
        private void ReadKontraktPositionDaten()
        {
            List<List<string>> rawKontraktPositions;
            rawKontraktPositions = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "KontraktPosition", rawKontraktPositions);

            for (int rowIndex = 1; rowIndex < rawKontraktPositions.Count; rowIndex++)
            {
                List<string> n = rawKontraktPositions.ElementAt(rowIndex);
                if (n.All(row => string.IsNullOrWhiteSpace(row)))
                    continue;

                KontraktPositionPoco p = new KontraktPositionPoco();

                int? kontraktId = null;
                // The owning contract id is optional; when present, ZuKontrakt gets a new
                // KontraktPoco holding only that Id, not an entry from KontraktPocos.
                kontraktId = ParseOptional(() => kontraktId, (kId) => int.Parse(kId), n, 0);

                p.ZuKontrakt = kontraktId == null ? null : new KontraktPoco()
                {
                    Id = kontraktId.Value
                };
                p.Id = Parse(() => p.Id, i => int.Parse(i), n, 1);
                p.PZN = Parse(() => p.PZN, i => int.Parse(i), n, 2);
                p.Bezeichnung = DALH.IsNullOrEmpty(n[3]) ? null : n[3];

                int? teilVonMgId = null;
                // Column 4 names the mix group this position belongs to; an empty cell leaves
                // TeilVonMg null, otherwise TeilVonMg gets a MischgruppePoco carrying only the Id.
                teilVonMgId = ParseOptional(() => teilVonMgId, (id) => int.Parse(id), n, 4);

                p.TeilVonMg = teilVonMgId == null ? null : new MischgruppePoco()
                {
                    Id = teilVonMgId.Value
                };
                p.GueltigVon = Parse(() => p.GueltigVon, i => DateTime.Parse(i), n, 5);
                p.GueltigBis = ParseOptional(() => p.GueltigBis, i => DateTime.Parse(i), n, 6);
                p.Mindestmenge = Parse(() => p.Mindestmenge, i => int.Parse(i), n, 7);
                p.Maximalmenge = ParseOptional(() => p.Maximalmenge, i => int.Parse(i), n, 8);
                p.EinkaufMenge = Parse(() => p.EinkaufMenge, i => int.Parse(i), n, 9);
                p.EinkaufWert = Parse(() => p.EinkaufWert, (w) => ParseToDecimal_N2(w), n, 10);
                p.EinkaufRabatt = Parse(() => p.EinkaufRabatt, (w) => ParseToDecimal_N2(w), n, 11);
                p.Text = DALH.IsNullOrEmpty(n[12]) ? null : n[12];
                p.Hersteller = DALH.IsNullOrEmpty(n[13]) ? null : n[13];
                p.AblaufKennzeichen = Parse(() => p.AblaufKennzeichen, a => bool.Parse(a), n, 14);
                p.SuchtgiftKennzeichen = Parse(() => p.SuchtgiftKennzeichen, (s) => s.ParseEnum<SuchtgiftKennzeichenEnum>(true), n, 15);
                p.Lagerhinweis = ParseOptional(() => p.Lagerhinweis, (l) => l.ParseEnum<ArtikelLagerhinweisEnum>(true), n, 16);
                p.Kodex = ParseOptional(() => p.Kodex, (k) => k.ParseEnum<ArtikelKodexEnum>(true), n, 17);
                p.KodexFolgemonat = ParseOptional(() => p.KodexFolgemonat, (kf) => kf.ParseEnum<ArtikelKodexEnum>(true), n, 18);
                p.AEP = Parse(() => p.AEP, (a) => ParseToDecimal_N2(a), n, 19);
                p.AEPFolgemonat = ParseOptional(() => p.AEPFolgemonat, (a) => ParseToDecimal_N2(a), n, 20);

                // An order quantity in column 21 sets MengeBestellung and records the current user
                // from _loginService as FreigegebenDurch; without it both keep their default
                // values.
                int? bestellMenge = null;
                bestellMenge = ParseOptional(() => bestellMenge, (m) => int.Parse(m), n, 21);
                if (bestellMenge != null)
                {
                    p.MengeBestellung = bestellMenge.Value;
                    p.FreigegebenDurch = _loginService.GetWawiUser();
                }

                p.EinkaufMengeOhneUeberweiser = ParseOptional(() => p.EinkaufMengeOhneUeberweiser, i => int.Parse(i), n, 22) ?? 0;
                p.EinkaufWertOhneUeberweiser = ParseOptional(() => p.EinkaufWertOhneUeberweiser, (w) => ParseToDecimal_N2(w), n, 23) ?? decimal.Zero;
                p.EinkaufMengeUeberweiser = ParseOptional(() => p.EinkaufMengeUeberweiser, i => int.Parse(i), n, 24) ?? 0;
                p.EinkaufWertUeberweiser = ParseOptional(() => p.EinkaufWertUeberweiser, (w) => ParseToDecimal_N2(w), n, 25) ?? decimal.Zero;

                // Same fallback as for contracts: if both value splits are 0, the full EinkaufWert
                // goes to the part without transferrer.
                if(p.EinkaufWertOhneUeberweiser == 0 && p.EinkaufWertUeberweiser == 0)
                {
                    p.EinkaufWertOhneUeberweiser = p.EinkaufWert;
                }

                // The quantity split follows the same rule independently, so a row may fall back
                // on value but not on quantity, or the reverse.
                if (p.EinkaufMengeOhneUeberweiser == 0 && p.EinkaufMengeUeberweiser == 0)
                {
                    p.EinkaufMengeOhneUeberweiser = p.EinkaufMenge;
                }

                KontraktPositionPocos.Add(p);
            }
        }

        /// <summary>
        /// Reads the "Mischgruppe" sheet into MischgruppePocos; each group optionally points to a
        /// contract and has a validity range.
        /// </summary>
        private void ReadMischgruppeDaten()
        {
            List<List<string>> mischgruppenRaw = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "Mischgruppe", mischgruppenRaw);

            for (int rowIndex = 1; rowIndex < mischgruppenRaw.Count; rowIndex++)
            {
                List<string> n = mischgruppenRaw.ElementAt(rowIndex);
                if (n.All(row => string.IsNullOrWhiteSpace(row)))
                    continue;

                MischgruppePoco p = new MischgruppePoco();

                int? kontraktId = null;
                // An empty contract cell yields null here without calling Parse; a non-empty one
                // must parse as an int.
                kontraktId = DALH.IsNullOrEmpty(n[0]) ? (int?)null : Parse(() => kontraktId, (i) => int.Parse(i), n, 0);

                p.ZuKontrakt = kontraktId == null ? null : new KontraktPoco()
                {
                    Id = kontraktId.Value
                };
                p.Id = Parse(() => p.Id, i => int.Parse(i), n, 1);
                p.Bezeichnung = DALH.IsNullOrEmpty(n[2]) ? null : n[2];
                p.GueltigVon = Parse(() => p.GueltigVon, i => DateTime.Parse(i), n, 3);
                p.GueltigBis = ParseOptional(() => p.GueltigBis, i => DateTime.Parse(i), n, 4);

                MischgruppePocos.Add(p);
            }
        }

        /// <summary>
        /// Conditions have to be read first because the tier reader receives the (position number,
        /// condition) pairs built from the condition sheet.
        /// </summary>
        private void ReadKonditionAndStaffelDaten()
        {
            List<(int PosNR, KonditionPoco Kond)> konditionen = ReadKonditionDaten();
            ReadKonditionStaffelDaten(konditionen);
        }

        /// <summary>
        /// Reads the "Kondition" sheet, appends each condition to KonditionPocos and returns every
        /// condition paired with the position number from column 2.
        /// </summary>
        private List<(int PosNR, KonditionPoco Kond)> ReadKonditionDaten()
        {
            List<List<string>> konditionenRaw = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "Kondition", konditionenRaw);

            List<(int PosNr, KonditionPoco Kond)> konditionensWithPosNR = new List<(int, KonditionPoco)>();

            for (int rowIndex = 1; rowIndex < konditionenRaw.Count; rowIndex++)
            {
                List<string> n = konditionenRaw.ElementAt(rowIndex);
                if (n.All(row => string.IsNullOrWhiteSpace(row)))
                    continue;

                KonditionPoco p = new KonditionPoco();
                // Ids are numbered from the current size of KonditionPocos: with an empty list the
                // first data row gets 1 and the next 2, and skipped blank rows use no number. This
                // relies on the list gaining exactly one entry per row, which happens in the Add
                // below.
                p.Id = (KonditionPocos.Count + 1);
                // A condition may belong to a contract position, a mix group, or both; each
                // reference is a new poco holding only the parsed Id.
                p.ZuKontraktPosition = ParseOptional(() => p.ZuKontraktPosition, (x) => new KontraktPositionPoco() { Id = int.Parse(x) }, n, 0);
                p.ZuMischgruppe = ParseOptional(() => p.ZuMischgruppe, (x) => new MischgruppePoco() { Id = int.Parse(x) }, n, 1);

                // The position number is not a property of KonditionPoco, so it is passed to Parse
                // under the plain name "PosNR" and kept only in the returned tuple.
                int posNr = Parse("PosNR", i => int.Parse(i), n, 2);

                p.GueltigVon = Parse(() => p.GueltigVon, i => DateTime.Parse(i), n, 3);
                p.GueltigBis = ParseOptional(() => p.GueltigBis, i => DateTime.Parse(i), n, 4);
                p.Rabattform = Parse(() => p.Rabattform, (r) => r.ParseEnum<RabattformEnum>(true), n, 5);
                p.EinkaufMenge = Parse(() => p.EinkaufMenge, i => int.Parse(i), n, 6);
                p.EinkaufWert = Parse(() => p.EinkaufWert, (w) => ParseToDecimal_N2(w), n, 7);
                p.EinkaufRabatt = Parse(() => p.EinkaufRabatt, (w) => ParseToDecimal_N2(w), n, 8);
                // The identity function keeps the SAP id as the raw cell string; an empty cell
                // gives null through ParseOptional.
                p.EinschreiberSAPId = ParseOptional(() => p.EinschreiberSAPId, x => x, n, 9);
                p.EinschreiberVon = ParseOptional(() => p.EinschreiberVon, i => DateTime.Parse(i), n, 10);
                p.EinschreiberBis = ParseOptional(() => p.EinschreiberBis, i => DateTime.Parse(i), n, 11);
                p.EinschreiberWiederholungenTage = ParseOptional(() => p.EinschreiberWiederholungenTage, i => int.Parse(i), n, 12);
                p.EinschreiberWiederholungenAnz = ParseOptional(() => p.EinschreiberWiederholungenAnz, i => int.Parse(i), n, 13);
                p.EinschreiberEndeBeiZielmenge = ParseOptional(() => p.EinschreiberEndeBeiZielmenge, i => bool.Parse(i), n, 14);
                p.EinschreiberArtRelevanz = ParseOptional(() => p.EinschreiberArtRelevanz, (e) => e.ParseEnum<EinschreiberRelevanzEnum>(true), n, 15);
                p.EinschreiberAufstocken = ParseOptional(() => p.EinschreiberAufstocken, (a) => a.ParseEnum<EinschreiberAufstockungEnum>(true), n, 16);
                // The top-up factor is parsed with ParseToDecimal_N5, while every money amount in
                // this file uses ParseToDecimal_N2.
                p.EinschreiberAufstockfaktor = ParseOptional(() => p.EinschreiberAufstockfaktor, (a) => ParseToDecimal_N5(a), n, 17);
                p.EinschreiberZielmenge = ParseOptional(() => p.EinschreiberZielmenge, i => int.Parse(i), n, 18);

                // Empty split cells become 0 so that the fallback checks below can test them
                // against zero.
                p.EinkaufMengeOhneUeberweiser = ParseOptional(() => p.EinkaufMengeOhneUeberweiser, i => int.Parse(i), n, 19) ?? 0;
                p.EinkaufWertOhneUeberweiser = ParseOptional(() => p.EinkaufWertOhneUeberweiser, (w) => ParseToDecimal_N2(w), n, 20) ?? decimal.Zero;
                p.EinkaufMengeUeberweiser = ParseOptional(() => p.EinkaufMengeUeberweiser, i => int.Parse(i), n, 21) ?? 0;
                p.EinkaufWertUeberweiser = ParseOptional(() => p.EinkaufWertUeberweiser, (w) => ParseToDecimal_N2(w), n, 22) ?? decimal.Zero;

                // Both zero means no split was given, so the whole value and, separately, the
                // whole quantity are put on the side without transferrer.
                if(p.EinkaufWertOhneUeberweiser == 0 && p.EinkaufWertUeberweiser == 0)
                {
                    p.EinkaufWertOhneUeberweiser = p.EinkaufWert;
                }

                if (p.EinkaufMengeOhneUeberweiser == 0 && p.EinkaufMengeUeberweiser == 0)
                {
                    p.EinkaufMengeOhneUeberweiser = p.EinkaufMenge;
                }

                KonditionPocos.Add(p);
                // The pair is added only after the condition has been added to KonditionPocos, so
                // the returned list and KonditionPocos gain entries in the same order.
                konditionensWithPosNR.Add((posNr, p));
            }

            return konditionensWithPosNR;
        }
    }
}
