/*
 * Loads worksheets from Excel workbooks into in-memory lists and a dictionary of poco objects, and
 * writes favourites and alternatives back into copies of template workbooks. Each reader loads a
 * whole sheet as rows of strings through ExcelHelper.ReadXlsx, skips row 0 as the title row, skips
 * rows whose cells are all blank, then parses the columns by fixed position into a new poco and
 * appends it. Most readers take the Id from the sheet row index, so skipped rows leave gaps in the
 * ids. The write methods first copy a template and then emit rows in the same column order the
 * readers expect. ReadDatendienstDaten and ReadWawiDaten fix the order in which their sheets are
 * read.
 */
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;
using DocumentFormat.OpenXml.ExtendedProperties;
using QUAVABEX.Text;
using System.IO;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.ComponentModel.DataAnnotations;
using JALRINIX.Common.DB;

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    public partial class ExcelSource : IMemorySource
    {
        #region Einlesen
        /// <summary>
        /// Each entry in konditionWithPosNr pairs an already-read condition with its position
        /// number among non-empty rows. A staffel row points at its condition through that position
        /// number plus a contract-position or mix-group id.
        /// </summary>
        private void ReadKonditionStaffelDaten(List<(int NonEmptyIndex, KonditionPoco)> konditionWithPosNr)
        {
            var schleppblattKonditionStaffeln = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "KonditionStaffel", schleppblattKonditionStaffeln);

            for (var i = 1; i < schleppblattKonditionStaffeln.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = schleppblattKonditionStaffeln.ElementAt(i);
                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }

                // Count + 1 gives consecutive ids no matter how many blank rows were skipped. If
                // the list already holds 4 entries, the next staffel gets Id 5.
                var konditionStaffel = new KonditionStaffelPoco
                {
                    Id = KonditionStaffelPocos.Count + 1
                };

                // The lambda below captures this value, so it must be parsed before ZuKPKondition.
                int? zuKpKondPosNr = ParseOptionalStruct("zuKpKondPosNr", int.Parse, row, 1);
                // Column 0 holds a contract-position id. The lambda picks the one entry whose
                // position number equals column 1 and whose ZuKontraktPosition id equals column 0,
                // then builds a KonditionPoco carrying only that Id. Single throws when no entry
                // or more than one entry matches. Whenever the lambda runs with a null position
                // number, the comparison with null is false for every entry, so it also throws.
                konditionStaffel.ZuKPKondition =
                    ParseOptional(()=> konditionStaffel.ZuKPKondition, x => new KonditionPoco { Id = konditionWithPosNr.Single(k=> k.NonEmptyIndex == zuKpKondPosNr && k.Item2.ZuKontraktPosition?.Id == int.Parse(x)).Item2.Id }, row, 0);

                // Same lookup as above, but for the mix group: the position number is in column 3
                // and the ZuMischgruppe id is in column 2.
                var zuMgKondPosNr = ParseOptionalStruct("zuMgKondPosNr", int.Parse, row, 3);
                konditionStaffel.ZuMGKondition =
                    ParseOptional(() => konditionStaffel.ZuMGKondition,x => new KonditionPoco { Id = konditionWithPosNr.Single(k => k.NonEmptyIndex == zuMgKondPosNr && k.Item2.ZuMischgruppe?.Id == int.Parse(x)).Item2.Id }, row, 2);

                // Columns 4 to 9 are all optional. FaktorRabatt uses a different decimal parser
                // from the three money-like columns.
                konditionStaffel.Staffelmenge =
                    ParseOptional(()=> konditionStaffel.Staffelmenge, int.Parse, row, 4);
                konditionStaffel.Staffelwert =
                    ParseOptional(()=> konditionStaffel.Staffelwert,ParseToDecimal_N2, row, 5);
                konditionStaffel.FaktorRabatt =
                    ParseOptional(()=> konditionStaffel.FaktorRabatt, ParseToDecimal_N5, row, 6);
                konditionStaffel.FixPreis =
                    ParseOptional(()=> konditionStaffel.FixPreis, ParseToDecimal_N2, row, 7);
                konditionStaffel.PreisZuschuss =
                    ParseOptional(()=> konditionStaffel.PreisZuschuss, ParseToDecimal_N2, row, 8);
                konditionStaffel.NaturalrabattMenge =
                    ParseOptional(()=> konditionStaffel.NaturalrabattMenge, int.Parse, row, 9);

                KonditionStaffelPocos.Add(konditionStaffel);
            }
        }

        private void ReadAktionenProduktVerknuepfungDaten()
        {
            List<List<string>> produktVerknuepfungListe = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "ProduktVerknuepfung", produktVerknuepfungListe);

            for (var i = 1; i < produktVerknuepfungListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = produktVerknuepfungListe.ElementAt(i);

                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }
                // Id is the sheet row index, so the first data row gets 1, and a skipped blank row
                // leaves its number unused.
                var produktVerknuepfung = new AktionenProduktVerknuepfungPoco
                {
                    Id = i
                };
                produktVerknuepfung.PZN =
                    Parse(() => produktVerknuepfung.PZN, int.Parse, row, 0);

                produktVerknuepfung.Satzart =
                    Parse(() => produktVerknuepfung.Satzart, (s => s.ParseEnum<ProduktVerknuepfungSatzartEnum>(true)), row, 1);

                produktVerknuepfung.RefPZN =
                    Parse(() => produktVerknuepfung.RefPZN, int.Parse, row, 2);

                // Row 3 is indexed directly, so every non-blank row needs at least four cells. A
                // null or empty cell is stored as "" rather than null.
                produktVerknuepfung.RefBezeichnung = row[3].IsNullOrEmpty() ? "" : row[3];

                AktionenProduktVerknuepfungPocos.Add(produktVerknuepfung);
            }
        }

        /// <summary>
        /// Unlike the other readers, the Id comes from column 0 of the sheet. AuftragVerknuepfung
        /// rows refer to orders by exactly this id.
        /// </summary>
        private void ReadAktionenAuftragDaten()
        {
            List<List<string>> aktionenAuftragListe = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "AuftragPosition", aktionenAuftragListe);

            for (var i = 1; i < aktionenAuftragListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = aktionenAuftragListe.ElementAt(i);

                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }

                var aktionAuftrag = new AktionenAuftragPoco();

                aktionAuftrag.Id = Parse(() => aktionAuftrag.Id, int.Parse, row, 0);
                aktionAuftrag.BelegNummer = row[1].IsNullOrEmpty() ? "" : row[1];
                aktionAuftrag.BelegPositionNummer = row[2].IsNullOrEmpty() ? "" : row[2];
                // DateTime.Parse uses the current culture, so the date cells must match the
                // machine's date format.
                aktionAuftrag.BelegDatum = Parse(() => aktionAuftrag.BelegDatum, DateTime.Parse, row, 3);
                aktionAuftrag.PZN = Parse(() => aktionAuftrag.PZN, int.Parse, row, 4);
                aktionAuftrag.Menge = Parse(() => aktionAuftrag.Menge, int.Parse, row, 5);
                aktionAuftrag.Wert = Parse(() => aktionAuftrag.Wert, ParseToDecimal_N2, row, 6);
                // bool.Parse accepts only true or false, in any letter case, and throws on
                // anything else, including an empty cell.
                aktionAuftrag.Ueberweiser = Parse(() => aktionAuftrag.Ueberweiser, bool.Parse, row, 7);

                AktionenAuftragPocos.Add(aktionAuftrag);
            }
        }
        private void ReadAktionenAuftragVerknuepfungDaten()
        {
            List<List<string>> auftragRabattVerknuepfungListe = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _aktionenPath, "AuftragVerknuepfung", auftragRabattVerknuepfungListe);

            for (var i = 1; i < auftragRabattVerknuepfungListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = auftragRabattVerknuepfungListe.ElementAt(i);

                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }

                var auftragRabattVerknuepfung = new AktionenAuftragRabattPoco { Id = i };

                // Columns 0 to 2 become stub objects that carry only an Id, which links the row to
                // an order, a contract and a contract position by key.
                auftragRabattVerknuepfung.ZuAktionenAuftrag =
                    ParseOptional(() => auftragRabattVerknuepfung.ZuAktionenAuftrag, (x => new AktionenAuftragPoco { Id = int.Parse(x) }), row, 0); //FK
                auftragRabattVerknuepfung.ZuKontrakt =
                    ParseOptional(() => auftragRabattVerknuepfung.ZuKontrakt, (x => new KontraktPoco { Id = int.Parse(x) }), row, 1);
                auftragRabattVerknuepfung.ZuKontraktPosition =
                    ParseOptional(() => auftragRabattVerknuepfung.ZuKontraktPosition, (x => new KontraktPositionPoco { Id = int.Parse(x) }), row, 2);
                // RabattBisher is mandatory, while the already-paid amount in column 4 falls back
                // to 0 when missing instead of staying null.
                auftragRabattVerknuepfung.RabattBisher =
                    Parse(() => auftragRabattVerknuepfung.RabattBisher, ParseToDecimal_N2, row, 3);
                auftragRabattVerknuepfung.RabattBereitsAusbezahlt =
                    ParseOptional(() => auftragRabattVerknuepfung.RabattBereitsAusbezahlt, ParseToDecimal_N2, row, 4) ?? 0M;

                AktionenAuftragRabattPocos.Add(auftragRabattVerknuepfung);
            }
        }

        /// <summary>
        /// Favourites are read first. If ReadAlternativen then throws, the favourites remain
        /// loaded.
        /// </summary>
        private void ReadDatendienstDaten()
        {
            ReadFavoriten();
            ReadAlternativen();
        }

        /// <summary>
        /// Columns 1 to 9 repeat a triple of search text, quick filter and sort order for three
        /// areas, and column 10 is a flag.
        /// </summary>
        private void ReadFavoriten()
        {
            List<List<string>> favoritenListe = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _datendienstPath, "Favoriten", favoritenListe);

            for (var i = 1; i < favoritenListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = favoritenListe.ElementAt(i);

                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }

                var fav = new FavoritenPoco
                {
                    Id = i
                };
                // Text columns are taken as they stand, so an empty cell is stored unchanged
                // rather than mapped to "".
                fav.Bezeichnung = row[0];
                fav.SuchbegriffSammelrabatte = row[1];
                fav.SchnellfilterSammelrabatte = Parse(() => fav.SchnellfilterSammelrabatte, (s => s.ParseEnum<AktionenSchnellfilterEnum>(true)), row, 2);
                fav.SortierungSammelrabatte = Parse(() => fav.SortierungSammelrabatte, (s => s.ParseEnum<AktionenSortEnum>(true)), row, 3);
                fav.SuchbegriffAuftragsrabatte = row[4];
                fav.SchnellfilterAuftragsrabatte = Parse(() => fav.SchnellfilterAuftragsrabatte, (s => s.ParseEnum<AktionenSchnellfilterEnum>(true)), row, 5);
                fav.SortierungAuftragsrabatte = Parse(() => fav.SortierungAuftragsrabatte, (s => s.ParseEnum<AktionenSortEnum>(true)), row, 6);
                fav.SuchbegriffAbrufer = row[7];
                fav.SchnellfilterAbrufer = Parse(() => fav.SchnellfilterAbrufer, (s => s.ParseEnum<AktionenSchnellfilterEnum>(true)), row, 8);
                fav.SortierungAbrufer = Parse(() => fav.SortierungAbrufer, (s => s.ParseEnum<AktionenSortEnum>(true)), row, 9);
                fav.IstSanodatFavorit = Parse(() => fav.IstSanodatFavorit, bool.Parse, row, 10);

                FavoritenPocos.Add(fav);
            }
        }

        /// <summary>
        /// Reads from _alternativenPath when it is set, otherwise from the Datendienst workbook.
        /// The read is all or nothing: any bad row empties the list and ends in an exception.
        /// </summary>
        public void ReadAlternativen()
        {
            List<List<string>> alternativenListe = new List<List<string>>();
            // This flag records that some row failed, so every row is still checked and logged
            // before the method gives up.
            var ex = false;
            ExcelHelper.ReadXlsx(_logger, _alternativenPath ?? _datendienstPath, "Alternativen", alternativenListe);

            for (var i = 1; i < alternativenListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = alternativenListe.ElementAt(i);

                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }
                // The try sits inside the loop, so a parse error in one row is logged and the loop
                // carries on with the next row.
                try
                {
                    var alt = new AktionenAlternativePoco
                    {
                        Id = i
                    };
                    alt.Typ = Parse(() => alt.Typ, (s => s.ParseEnum<AktionenAlternativeTyp>(true)), row, 0);
                    alt.Gruppe = Parse(() => alt.Gruppe, int.Parse, row, 1);
                    alt.PZN = Parse(() => alt.PZN, int.Parse, row, 2);
                    // ElementAtOrDefault yields null when column 3 is missing, instead of throwing
                    // as direct indexing would.
                    alt.Bezeichnung = row.ElementAtOrDefault(3);

                    // Valid PZNs run from 17 to 7999999 inclusive. For example, 16 and 8000000 are
                    // logged and dropped, while 17 and 7999999 are kept. i + 1 turns the list
                    // index into the 1-based sheet row, because index 0 is the title row.
                    if (alt.PZN < 17 || alt.PZN > 7999999)
                    {
                        _logger.LogWarning("In Zeile {0}: PZN {1} liegt nicht zwischen 17 und 8000000", i + 1, alt.PZN);
                        ex = true;
                    }

                    if (alt.PZN >= 17 && alt.PZN <= 7999999)
                    {
                        AktionenAlternativePocos.Add(alt);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarning("In Zeile {0} ist eine Exception aufgetreten: {1}", i + 1, e.Message);
                    ex = true;
                }
            }

            if (ex)
            {
                // Clear empties the whole list, including entries from earlier calls. The
                // exception carries no message, so the details exist only in the logged warnings.
                AktionenAlternativePocos.Clear();
                throw new Exception();
            }
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Copies the Datendienst template into the user's Personal folder, writes both sheets into
        /// that single copy, and then opens Explorer with the file selected.
        /// </summary>
        public void WriteFavAlt()
        {
            // Template
            var templatePath = Path.Combine(Fixwerte.GetInstallationFolder(), Fixwerte.HD_DATENDIENST_TEMPLATE);
            var destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Fixwerte.HD_DATENDIENST_EXPORT);
            try
            {
                // Overwrites an earlier export. If the copy fails, the warning is logged and the
                // exception is rethrown, so nothing gets written.
                File.Copy(templatePath, destPath, true);
            }
            catch (IOException e)
            {
                _logger.LogWarning(e.Message);
                throw;
            }

            // Both calls pass true so that neither one copies its own template over the file that
            // was just prepared.
            WriteAlternativen(destPath, true);
            WriteFavoriten(destPath, true);

            Process.Start("explorer.exe", $"/select,\"{destPath}\"");
        }
        /// <summary>
        /// When called on its own, this method first replaces destPath with the alternatives
        /// template. It writes the columns Typ, Gruppe, PZN and Bezeichnung in the same order
        /// ReadAlternativen reads columns 0 to 3.
        /// </summary>
        public void WriteAlternativen(string destPath, bool isDatendienstExport = false)
        {
            // Template
            if (!isDatendienstExport)
            {
                try
                {
                    File.Copy(Path.Combine(Fixwerte.GetInstallationFolder(), Fixwerte.ALTERNATIVEN_TEMPLATE), destPath,
                        overwrite: true);
                }
                catch (IOException e)
                {
                    _logger.LogWarning(e.Message);
                    throw;
                }
            }

            // Änderungen
            List<List<string>> alternativen = new();
            foreach (var alt in AktionenAlternativePocos)
            {
                List<string> row = new();
                // The enum is written by its name through ToString, which is the text form
                // ReadAlternativen parses back.
                row.Add(alt.Typ.ToString());
                row.Add(alt.Gruppe.ToString());
                row.Add(alt.PZN.ToString());
                row.Add(alt.Bezeichnung);
                alternativen.Add(row);
            }

            ExcelHelper.WriteXlsx(destPath, "Alternativen", alternativen);
        }

        /// <summary>
        /// Works like WriteAlternativen. The eleven columns follow the order ReadFavoriten reads.
        /// </summary>
        public void WriteFavoriten(string destPath, bool isDatendienstExport = false)
        {
            // Template
            if (!isDatendienstExport)
            {
                try
                {
                    File.Copy(Path.Combine(Fixwerte.GetInstallationFolder(), Fixwerte.FAVORITEN_TEMPLATE), destPath,
                        overwrite: true);
                }
                catch (IOException e)
                {
                    _logger.LogWarning(e.Message);
                    throw;
                }
            }

            // Änderungen
            List<List<string>> favoriten = new();
            foreach (var fav in FavoritenPocos)
            {
                List<string> row = new();
                row.Add(fav.Bezeichnung);
                row.Add(fav.SuchbegriffSammelrabatte);
                row.Add(fav.SchnellfilterSammelrabatte.ToString());
                row.Add(fav.SortierungSammelrabatte.ToString());
                row.Add(fav.SuchbegriffAuftragsrabatte);
                row.Add(fav.SchnellfilterAuftragsrabatte.ToString());
                row.Add(fav.SortierungAuftragsrabatte.ToString());
                row.Add(fav.SuchbegriffAbrufer);
                row.Add(fav.SchnellfilterAbrufer.ToString());
                row.Add(fav.SortierungAbrufer.ToString());
                // bool.ToString writes True or False, which bool.Parse in ReadFavoriten accepts
                // again.
                row.Add(fav.IstSanodatFavorit.ToString());
                favoriten.Add(row);
            }

            ExcelHelper.WriteXlsx(destPath, "Favoriten", favoriten);
        }
        #endregion

        #region Wawi-Daten

        /// <summary>
        /// The four Wawi sheets are read in this order, and an exception in one of them stops the
        /// remaining reads.
        /// </summary>
        private void ReadWawiDaten()
        {
            ReadWawiConfigDaten();
            ReadAbsatzstatistik();
            ReadAktionenLagerstand();
            ReadAktionenBestellInfo();
        }

        private void ReadAktionenBestellInfo()
        {
            List<List<string>> aktionenBestellInfoListe = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _wawiDatenPath, "BestellInfo", aktionenBestellInfoListe);

            for (var i = 1; i < aktionenBestellInfoListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = aktionenBestellInfoListe.ElementAt(i);
                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }

                // Text columns 0, 5, 6 and 7 are taken raw. Every other column must parse, or the
                // exception ends the whole import.
                var aktionenBestellInfo = new AktionenBestellInfoPoco() { Id = i };

                aktionenBestellInfo.Vorgangsnummer = row[0];
                aktionenBestellInfo.VorgangsPosNr = Parse(() => aktionenBestellInfo.VorgangsPosNr, int.Parse, row, 1);
                aktionenBestellInfo.BestellZeitpunkt = Parse(() => aktionenBestellInfo.BestellZeitpunkt, DateTime.Parse, row, 2);
                aktionenBestellInfo.Typ = Parse(() => aktionenBestellInfo.Typ, (s => s.ParseEnum<AktionenBestellInfoTyp>(true)), row, 3);
                aktionenBestellInfo.Unguenstig = Parse(() => aktionenBestellInfo.Unguenstig, bool.Parse, row, 4);
                aktionenBestellInfo.IDF = row[5];
                aktionenBestellInfo.GHKennung = row[6];
                aktionenBestellInfo.LieferantName = row[7];
                aktionenBestellInfo.PZN = Parse(() => aktionenBestellInfo.PZN, int.Parse, row, 8);
                aktionenBestellInfo.Menge = Parse(() => aktionenBestellInfo.Menge, int.Parse, row, 9);
                aktionenBestellInfo.Wert = Parse(() => aktionenBestellInfo.Wert, ParseToDecimal_N2, row, 10);

                AktionenBestellInfoPocos.Add(aktionenBestellInfo);
            }
        }

        /// <summary>
        /// Fills a dictionary keyed by PZN with the stock level and a flag, instead of a list of
        /// pocos.
        /// </summary>
        private void ReadAktionenLagerstand()
        {
            List<List<string>> aktionenLagerstandListe = new List<List<string>>();
            ExcelHelper.ReadXlsx(_logger, _wawiDatenPath, $"Lagerstand", aktionenLagerstandListe);

            for (var i = 1; i < aktionenLagerstandListe.Count; i++) //i = 1: Die Titelzeile soll nicht kommen
            {
                var row = aktionenLagerstandListe.ElementAt(i);
                if (row.All(n => string.IsNullOrWhiteSpace(n)))
                {
                    continue; //leere Zeilen überspringen
                }

                int pzn = 0;
                int lagerStand = 0;
                bool lagerArtikel = false;

                pzn = Parse("PZN", int.Parse, row, 0);
                lagerStand = Parse("Lagerstand", int.Parse, row, 1);
                // A missing stock-item flag counts as false.
                lagerArtikel = ParseOptionalStruct("LagerArtikel", bool.Parse, row, 2) ?? false;

                // A duplicate PZN aborts the import with an exception. Rows added before it stay
                // in the dictionary, so two rows with the same PZN leave only the first one
                // stored.
                if (AktionenLagerInfo.ContainsKey(pzn))
                {
                    throw new Exception($"PZN {pzn} kommt beim Lagerstandimport mehrfach vor, das ist nicht erlaubt!");
                }

                AktionenLagerInfo.Add(pzn,(lagerStand,lagerArtikel));
            }
        }

        #endregion
    }
}
