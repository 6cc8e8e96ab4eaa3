/*
 * Loads business documents from Excel workbooks into in-memory lists and writes part of them back.
 * Load reads each workbook only when its configured path is non-null, in a fixed order, and reads
 * match data last, followed by key resolution and dangling-match creation. Header sheets are read
 * before their position sheets, because each position finds its header by document number among
 * the headers already in memory. Cell text goes through the Parse helpers, which take a field name
 * from a lambda for warnings and rethrow parse errors. New records get Id = list count + 1, so the
 * lists must be filled only by appending.
 */
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace JALRINIX.Common.Model.DAO.Memory.Sources {
	public partial class ExcelSource : IMemorySource {

		/// <summary>
		/// JALRINIX Implementation of IMemorySource. Data is read from Excel sheets.
		/// </summary>

		private const string BELEG_PATH_VORLAGE = @"Model\DAO\Memory\Sources\Beleg_Template.xlsx";
		private readonly ILogger _logger;
		private readonly Config _config;
		private readonly JALRINIX.Common.Services.ILoginService _loginService;
		/// <summary>
		/// Factory, not an instance: ParseVertriebsweg calls it for every header row to get the
		/// current settings service.
		/// </summary>
		private readonly Func<JALRINIX.Common.Services.IEinstellungenService> _getEinstellungenService;

		/// <summary>
		/// Each path is read from the config on every access; a null path makes Load and Persist
		/// skip that source entirely.
		/// </summary>
		private string _belegPath => _config.belegPath;
		private string _wareneingangPath => _config.wareneingangPath;
		private string _matchPath => _config.matchPath;
		private string _rueckrufePath => _config.rueckrufPath;
		private string _aktionenPath => _config.aktionenPath;
		private string _datendienstPath => _config.datendienstPath;
		private string _wawiDatenPath => _config.wawiDatenPath;
		private string _testcaseAktionenPath => _config.testCaseAktionenPath;
		private string _alternativenPath => _config.alternativenPath;

		private readonly System.Globalization.CultureInfo _ciEnUs = new System.Globalization.CultureInfo("en-US");

		public List<AlphascheinMatchPoco> AlphascheinMatchPocos { get; private set; } = new List<AlphascheinMatchPoco>();
		public List<AlphascheinPoco> AlphascheinPocos { get; private set; } = new List<AlphascheinPoco>();
		public List<AlphascheinPositionPoco> AlphascheinPositionPocos { get; private set; } = new List<AlphascheinPositionPoco>();
		public List<AlphascheinPositionZuschlagPoco> AlphascheinPositionZuschlagPocos { get; private set; } = new List<AlphascheinPositionZuschlagPoco>();
		public List<WareneingangPoco> WareneingangPocos { get; private set; } = new List<WareneingangPoco>();
		public List<WareneingangPositionPoco> WareneingangPositionPocos { get; private set; } = new List<WareneingangPositionPoco>();
		public List<RetourePoco> RetourenPocos { get; private set; } = new List<RetourePoco>();
		public List<EvidenzPoco> EvidenzPocos { get; } = new List<EvidenzPoco>();
		public List<EinstellungenPoco> EinstellungenPocos { get; } = new List<EinstellungenPoco>();
		public List<GutschriftPoco> GutschriftPocos { get; } = new List<GutschriftPoco>();
		public List<EvidenzMatchPoco> EvidenzMatchPocos { get; } = new List<EvidenzMatchPoco>();
		public List<TageslieferscheinPoco> TageslieferscheinPocos { get; } = new List<TageslieferscheinPoco>();
		public List<TageslieferscheinMatchPoco> TageslieferscheinMatchPocos { get; } = new List<TageslieferscheinMatchPoco>();
		public List<RechnungPoco> RechnungPocos { get; } = new List<RechnungPoco>();
		public List<RechnungMatchPoco> RechnungMatchPocos { get; } = new List<RechnungMatchPoco>();
		public List<AgendaPoco> AgendaPocos { get; } = new List<AgendaPoco>();
		public List<RueckstandSAPPoco> RueckstandSAPPocos { get; } = new List<RueckstandSAPPoco>();
		public List<RueckstandSAPInfoPoco> RueckstandSAPInfoPocos { get; } = new List<RueckstandSAPInfoPoco>();
		public List<RueckstandWaWiPoco> RueckstandWaWiPocos { get; } = new List<RueckstandWaWiPoco>();
		public List<RueckrufPoco> RueckrufPocos { get; } = new List<RueckrufPoco>();
		public List<RueckrufChargePoco> RueckrufChargePocos { get; } = new List<RueckrufChargePoco>();
		public List<RueckstandSessionPoco> RueckstandSessionPocos { get; } = new List<RueckstandSessionPoco>();
		public List<RueckstandKopfPoco> RueckstandKopfPocos { get; } = new List<RueckstandKopfPoco>();
		public List<ArtikelNachfragePoco> ArtikelNachfragePocos { get; } = new List<ArtikelNachfragePoco>();
		public List<FibuExportBelegPoco> FibuExportBelegPocos { get; } = new List<FibuExportBelegPoco>();
		public List<BelegSummenPoco> BelegSummenPocos { get; } = new List<BelegSummenPoco>();
		public List<AktionenSessionPoco> AktionenSessionPocos { get; } = new List<AktionenSessionPoco>();
		public List<KonditionPoco> KonditionPocos { get; } = new List<KonditionPoco>();
		public List<KonditionStaffelPoco> KonditionStaffelPocos { get; } = new List<KonditionStaffelPoco>();
		public List<KontraktPoco> KontraktPocos { get; } = new List<KontraktPoco>();
		public List<KontraktPositionPoco> KontraktPositionPocos { get; } = new List<KontraktPositionPoco>();
		public List<MischgruppePoco> MischgruppePocos { get; } = new List<MischgruppePoco>();
		public List<FavoritenPoco> FavoritenPocos { get; } = new List<FavoritenPoco>();
		public List<AbsatzstatistikPoco> AbsatzstatistikPocos { get; } = new List<AbsatzstatistikPoco>();
		public List<AktionenBestellInfoPoco> AktionenBestellInfoPocos { get; } = new List<AktionenBestellInfoPoco>();
		public List<AktionenProduktVerknuepfungPoco> AktionenProduktVerknuepfungPocos { get; } = new List<AktionenProduktVerknuepfungPoco>();
		public Dictionary<int, (int, bool)> AktionenLagerInfo { get; } = new Dictionary<int, (int, bool)>();

		public List<AktionenTestCaseResult> AktionenTestCaseResults { get; } = new List<AktionenTestCaseResult>();

		public List<AktionenAlternativePoco> AktionenAlternativePocos { get; } = new List<AktionenAlternativePoco>();
		public List<AktionenAlternativeInSessionPoco> AktionenAlternativeInSessionPocos { get; } = new List<AktionenAlternativeInSessionPoco>();

		public List<AktionenAuftragPoco> AktionenAuftragPocos { get; } = new List<AktionenAuftragPoco>();
		public List<AktionenAuftragRabattPoco> AktionenAuftragRabattPocos { get; } = new List<AktionenAuftragRabattPoco>();

		public List<ArchiveNodePoco> ArchiveNodePocos { get; } = new List<ArchiveNodePoco>();

		public List<RekoLieferantConfigPoco> RekoLieferantConfigPocos { get; } = new List<RekoLieferantConfigPoco>();

		public List<RekoLieferantConfigNamePoco> RekoLieferantConfigNamePocos { get; } = new List<RekoLieferantConfigNamePoco>();

		public List<BelegPoco> BelegPocos { get; } = new List<BelegPoco>();

		public List<SyncStatePoco> SyncStatePocos { get; } = new List<SyncStatePoco>();

		/// <summary>
		/// Only the logger is checked for null; the other dependencies are stored as given.
		/// </summary>
		public ExcelSource(ILogger logger, Config config, JALRINIX.Common.Services.ILoginService loginService, Func<JALRINIX.Common.Services.IEinstellungenService> getEinstellungenService) {
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_config = config;
			_loginService = loginService;
			_getEinstellungenService = getEinstellungenService;
		}

		public DateTime? AktionenHeuteConfig { get; set; }
		public DateTime? WawiHeuteConfig { get; set; }

		public void Load() {
			// The bundled template is copied only when the configured workbook is missing, so an
			// existing workbook is never overwritten; the template's relative path is resolved
			// against the current working directory.
			if(_belegPath != null && !File.Exists(_belegPath) && File.Exists(BELEG_PATH_VORLAGE)) {
				File.Copy(BELEG_PATH_VORLAGE, _belegPath);
			}

			if(_belegPath != null) {
				ReadBelegDaten();
			}
			if(_wareneingangPath != null) {
				ReadERPDaten();
			}
			if(_rueckrufePath != null) {
				ReadRueckrufeDaten();
			}
			if(_aktionenPath != null) {
				ReadAktionenDaten();
			}
			if(_datendienstPath != null) {
				ReadDatendienstDaten();
			}
			if(_wawiDatenPath != null) {
				ReadWawiDaten();
			}
			if(_testcaseAktionenPath != null) {
				ReadTestCaseAktionenDaten();
			}
			// Match data is read after all other sources, and its keys are resolved only when it
			// was read; CreateDanglingMatches runs in every case.
			if(_matchPath != null) {
				ReadMatchDaten();
				ResolveMatchDatenFKs();
			}
			CreateDanglingMatches();
			_logger.LogInformation("Daten aus Excel in den Speicher eingelesen.");
		}

		/// <summary>
		/// Reads only the data-service workbook, without the other sources or match resolution.
		/// </summary>
		public void LoadDatendienst() {
			if(_datendienstPath != null) {
				ReadDatendienstDaten();
			}
			_logger.LogInformation("Daten aus Excel in den Speicher eingelesen.");
		}

		/// <summary>
		/// Only document, goods-receipt and match data are written back; the other loaded lists are
		/// not persisted here.
		/// </summary>
		public void Persist() {
			if(_belegPath != null) {
				WriteBelegDaten();
			}
			if(_wareneingangPath != null) {
				WriteWareneingangDaten();
			}
			if(_matchPath != null) {
				WriteMatchDaten();
			}
		}

		/// <summary>
		/// Gets the field name from the lambda's text: for () =&gt; poco.Belegdatum the body prints
		/// as something ending in ".poco.Belegdatum", and the text after the last dot,
		/// "Belegdatum", becomes the name used in warnings.
		/// </summary>
		private T Parse<T>(System.Linq.Expressions.Expression<Func<T>> property, Func<string, T> parser, List<string> columns, int columnIdx) {
			return Parse<T>(property.Body.ToString().Substring(property.Body.ToString().LastIndexOf(".") + 1), parser, columns, columnIdx);
		}

		/// <summary>
		/// Overload for nullable properties that still requires a value; a bad cell throws instead
		/// of yielding null.
		/// </summary>
		private T Parse<T>(System.Linq.Expressions.Expression<Func<T?>> property, Func<string, T> parser, List<string> columns, int columnIdx) where T : struct {
			return Parse<T>(property.Body.ToString().Substring(property.Body.ToString().LastIndexOf(".") + 1), parser, columns, columnIdx);
		}

		private T? ParseOptional<T>(System.Linq.Expressions.Expression<Func<T?>> property, Func<string, T> parser, List<string> columns, int columnIdx)
				where T : struct {
			return ParseOptionalStruct<T>(property.Body.ToString().Substring(property.Body.ToString().LastIndexOf(".") + 1), parser, columns, columnIdx);
		}

		/// <summary>
		/// Returns null when the row has fewer cells than columnIdx + 1 or the cell is blank.
		/// Otherwise it parses the cell, so malformed text still throws.
		/// </summary>
		private T? ParseOptionalStruct<T>(string name, Func<string, T> parser, List<string> columns, int columnIdx) where T : struct {
			if(columnIdx >= columns.Count || string.IsNullOrWhiteSpace(columns[columnIdx])) {
				return null;
			} else {
				return Parse<T>(name, parser, columns, columnIdx);
			}
		}

		private T ParseOptional<T>(System.Linq.Expressions.Expression<Func<T>> property, Func<string, T> parser, List<string> columns, int columnIdx)
				where T : class {
			return ParseOptionalClass<T>(property.Body.ToString().Substring(property.Body.ToString().LastIndexOf(".") + 1), parser, columns, columnIdx);
		}

		private T ParseOptionalClass<T>(string name, Func<string, T> parser, List<string> columns, int columnIdx) where T : class {
			if(columnIdx >= columns.Count || string.IsNullOrWhiteSpace(columns[columnIdx])) {
				return null;
			} else {
				return Parse<T>(name, parser, columns, columnIdx);
			}
		}

		/// <summary>
		/// On a parser failure it logs the raw value, the field name and the column letter ('A' +
		/// index, e.g. index 4 gives 'E'). It notes if control characters are present, then
		/// rethrows. None of the readers shown catch the exception, so one bad cell stops the read.
		/// </summary>
		private T Parse<T>(string name, Func<string, T> parser, List<string> columns, int columnIdx) {
			try {
				return parser(columns[columnIdx]);
			} catch(Exception ex) {
				var value = columns[columnIdx];
				var hasControlChars = value.Any(c => char.IsControl(c));
				_logger.LogWarning(ex, "Konnte Wert '{0}' für {1} nicht aus Spalte {2} (Index {3}) auslesen{4}.", value, name, (char)('A' + columnIdx), columnIdx, hasControlChars ? ", da Steuerzeichen enthalten sind." : "");
				throw;
			}
		}

		/// <summary>
		/// Returns (sales-channel number, supplier node Id). Numeric text that is in
		/// VertriebswegMappingDict returns that number and its mapped Id, e.g. "123" mapped to 7
		/// gives (123, 7). A number with no mapping returns (-1, Id of the "other supplier" node).
		/// Non-numeric text is passed as both arguments to LieferantenFinder, with the
		/// other-supplier node as fallback, and yields (-1, that node's Id).
		/// </summary>
		private (int Vertriebsweg, int rekoLieferant) ParseVertriebsweg(string value) {
			var service = _getEinstellungenService();
			var archiveTreeModel = service.GetArchiveTreeModel(false);
			var sonstigerReko = archiveTreeModel.GetRekoWithGuid(Services.Impl.ArchiveTreeService.SonstLiefGuid);

			if(int.TryParse(value, out var macsNr)) {
				if(archiveTreeModel.VertriebswegMappingDict.TryGetValue(macsNr, out var rekoId)) {
					return (macsNr, rekoId);
				} else {
					// den sonstigen reko als RekoID
					return (-1, sonstigerReko.Id);
				}
			} else {
				var rekosFinder = new Services.Impl.AlphascheinServiceDetail.LieferantenFinder(_logger, service);
				var matchedReko = rekosFinder.FindLieferantFor(value, value, sonstigerReko);
				return (-1, matchedReko.Id);
			}
		}

		/// <summary>
		/// decimal.Parse uses the current culture, and decimal.Round uses banker's rounding, so
		/// 2.345 becomes 2.34 and 2.355 becomes 2.36.
		/// </summary>
		private decimal ParseToDecimal_N2(string x) {
			return decimal.Round(decimal.Parse(x), 2);
		}
		private decimal ParseToDecimal_N3(string x) {
			return decimal.Round(decimal.Parse(x), 3);
		}
		private decimal ParseToDecimal_N5(string x) {
			return decimal.Round(decimal.Parse(x), 5);
		}
		/// <summary>
		/// Blank text becomes null instead of throwing.
		/// </summary>
		private decimal? ParseToNullableDecimal_N2(string x) {
			return string.IsNullOrWhiteSpace(x) ? (decimal?)null : decimal.Round(decimal.Parse(x), 2);
		}

		/// <summary>
		/// Header sheets must be read before their position sheets, because position rows look up
		/// their header among the headers already loaded.
		/// </summary>
		private void ReadBelegDaten() {
			_logger.LogInformation("Lese Belegdaten ein.");
			ReadAlphascheinKoepfe();
			ReadAlphascheinPositionen();
			ReadAlphascheinPositionZuschlaege();
			ReadGutschriftKoepfe();
			ReadGutschriftPositionen();
			ReadTagesliefscheinKoepfe();
			ReadTagesliefscheinPositionen();
			ReadTagesliefscheinPositionZuschlaege();
			ReadRechnungKoepfe();
			ReadRechnungPositionen();
			ReadRueckstaende();
			ReadRuecktaendeInfo();
			ReadBelegSummen();
			_logger.LogInformation("Belegdaten eingelesen.");
		}

		/// <summary>
		/// Row 0 is the header row and blank rows are skipped. The columns read are 0 number, 1
		/// date, 2 sales channel, 3 order-type text, 4 order-type enum, 5 Pos, 6 value and 8
		/// optional quantity; column 7 is not read.
		/// </summary>
		private void ReadAlphascheinKoepfe() {
			var lines = new List<List<string>>();
			ExcelHelper.ReadXlsx(_logger, _belegPath, "Alpha_Köpfe", lines);
			for(int i = 1; i < lines.Count; i++) {
				var lstLine = lines[i];
				if(lstLine.All(n => string.IsNullOrWhiteSpace(n))) {
					continue;
				}
				var poco = new AlphascheinPoco();
				// Blank rows are skipped before this line, so they use up no Ids.
				poco.Id = AlphascheinPocos.Count + 1;
				poco.Belegnummer = lstLine[0];
				poco.Belegdatum = Parse(() => poco.Belegdatum, DateTime.Parse, lstLine, 1);
				var tuple = ParseVertriebsweg(lstLine[2]);
				// Stub objects that carry only Ids; a sales-channel Id of -1 means no mapping
				// matched.
				poco.Vertriebsweg = new VertriebswegPoco { Id = tuple.Item1};
				poco.RekoLieferant = new ArchiveNodePoco { Id = tuple.Item2 };
				var auftragsartStr = lstLine[3];
				poco.Auftragsart = Parse(() => poco.Auftragsart, x => (AlphascheinAuftragsartEnum)Enum.Parse(typeof(AlphascheinAuftragsartEnum), x), lstLine, 4);
				poco.Pos = Parse(() => poco.Pos, int.Parse, lstLine, 5);
				poco.Wert = Parse(() => poco.Wert, ParseToDecimal_N2, lstLine, 6);
				// The invoice value starts out equal to the document value.
				poco.WertRechnung = poco.Wert;
				poco.Menge = ParseOptional(() => poco.Menge, x => decimal.Round(decimal.Parse(x), 4), lstLine, 8);

				// Column 3 sets the type: "manuell" in any letter case gives Manual. Otherwise the
				// header is Received, where a header quantity is unexpected and only triggers a
				// warning.
				if(auftragsartStr.ToLower() == "manuell") {
					poco.Typ = AlphascheinTyp.Manual;
				} else {
					if(poco.Menge.HasValue) {
						_logger.LogWarning($"Lieferschein {poco.Belegnummer} mit Typ {poco.Typ} darf keine Menge im Kopf definiert haben, aber Menge ist {poco.Menge}");
					}

					poco.Typ = AlphascheinTyp.Received;
					// A "Best. #" prefix marks an expected order: "Best. #4711" is stored as
					// "4711" with type Expected.
					if(poco.Belegnummer.StartsWith("Best. #")) {
						poco.Belegnummer = poco.Belegnummer.Substring("Best. #".Length);
						poco.Typ = AlphascheinTyp.Expected;
					}
				}

				AlphascheinPocos.Add(poco);
			}
		}

		/// <summary>
		/// Each row is attached to the Received header with the same number. Single throws when no
		/// such header exists or there are several, so Expected and Manual headers cannot own rows
		/// from this sheet.
		/// </summary>
		private void ReadAlphascheinPositionen() {
			var lastPosNumberDict = new Dictionary<AlphascheinPoco, int>();
			var lines = new List<List<string>>();
			ExcelHelper.ReadXlsx(_logger, _belegPath, "Alpha_Positionen", lines);
			for(int i = 1; i < lines.Count; i++) {
				var lstLine = lines[i];
				if(lstLine.All(n => string.IsNullOrWhiteSpace(n))) {
					continue;
				}
				var poco = new AlphascheinPositionPoco();
				poco.Id = AlphascheinPositionPocos.Count + 1;
				var belegnummer = lstLine[0];
				var correspondingReceipt = AlphascheinPocos.Single(n => n.Belegnummer == belegnummer && n.Typ == AlphascheinTyp.Received);
				// The position holds a key-only stub with the header's Id, not the loaded header
				// object.
				poco.Kopf = new AlphascheinPoco {
					Id = correspondingReceipt.Id,
					IsKeyOnly = true
				};
				// PosNr counts rows per header in sheet order: the first row of a header gets 1,
				// the next 2, and so on, separately from the SAP number in column 1.
				if(lastPosNumberDict.ContainsKey(correspondingReceipt)) {
					poco.PosNr = lastPosNumberDict[correspondingReceipt];
				} else {
					poco.PosNr = 1;
				}
				lastPosNumberDict[correspondingReceipt] = poco.PosNr + 1;
				poco.PosNrSAP = Parse(() => poco.PosNrSAP, int.Parse, lstLine, 1);
				poco.BestellNummer = lstLine[2];
				poco.BestellDatum = Parse(() => poco.BestellDatum, DateTime.Parse, lstLine, 3);
				// The PZN is set only when column 8 parses as an integer; otherwise it keeps its
				// default.
				if(int.TryParse(lstLine[8], out int pznResult)) {
					poco.PZN = pznResult;
				}
				poco.Bezeichnung = lstLine[9];
				poco.Menge = Parse(() => poco.Menge, x => decimal.Round(decimal.Parse(x), 4), lstLine, 12);
				// Both API quantities start equal to the parsed quantity, rounded to 4 decimals.
				poco.MengeApi = poco.Menge;
				poco.MengeEffektivApi = poco.Menge;
				// An empty price cell counts as 0, but whitespace-only text still reaches
				// decimal.Parse.
				poco.NettoPreis = Parse(() => poco.NettoPreis, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 13);
				poco.NettoWert = Parse(() => poco.NettoWert, x => decimal.Round(string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x), 2), lstLine, 14);
				poco.Code = lstLine[16];
				// The price from column 15 goes to the foreign field when the code in column 16
				// contains an upper-case "I", and otherwise to AVP; a null code also selects AVP.
				var avpValue = Parse(() => poco.AVP, ParseToNullableDecimal_N2, lstLine, 15);
				if(poco.Code?.Contains("I") ?? false) {
					poco.AVPAusland = avpValue;
				} else {
					poco.AVP = avpValue;
				}
				// The VAT code becomes a percentage (1 gives 10, 2 gives 20, 5 gives 13, anything
				// else gives 0 with a warning). The name is passed as a literal because no
				// property lambda is used, and non-integer text throws.
				var mwstValue = Parse("MWSt", int.Parse, lstLine, 17) switch {
					1 => 10,
					2 => 20,
					5 => 13,
					_ => 0
				};
				if(mwstValue == 0) {
					_logger.LogWarning("Ungültiger MwST-Code, setze auf 0.");
				}
				poco.MWSt = (MWStEnum)mwstValue;
				poco.Typ = lstLine[6];
				// Positions of type NL, SO or BP are excluded from matching.
				if(poco.Typ == "NL" || poco.Typ == "SO" || poco.Typ == "BP") {
					poco.ExcludeFromMatching = true;
				}
				// The crate value is optional and is read only when the row has at least 19 cells.
				if(lstLine.Count >= 19) {
					poco.Kiste = lstLine[18];
				}
				poco.Charge = lstLine[10];

				AlphascheinPositionPocos.Add(poco);
			}
		}
	}
}
