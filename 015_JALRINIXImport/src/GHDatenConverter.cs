/*
 * Converts a fixed-width action file and a tab-separated article merge file into an Excel workbook
 * built from a template. Convert loads the merge file into a dictionary keyed by PZN. It then
 * reads the action file line by line and dispatches on each line's first character: an A line
 * opens a new contract, M lines add mix groups with tiers, P lines add positions, conditions and
 * tiers, and an E line or the next A line adds the current action to the result. Parsing links
 * objects by reference, and WriteExcel flattens them into one sheet each for contracts, mix
 * groups, positions, conditions and tiers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO.Memory.Sources;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using static JALRINIX.Common.Model.DAO.Memory.Sources.ExcelHelper;

namespace JALRINIX.Import
{
	/// <summary>
	/// All parsed data moves through parameters and return values rather than fields, so nothing
	/// carries over between calls to Convert.
	/// </summary>
	public class GHDatenConverter : IDataConverter
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Controlled-substance codes from field 4 of the merge file; any of these marks an article
		/// as SG, and every other value leaves the enum at its default.
		/// </summary>
		private readonly string[] _suchtgiftKZ = {"P1", "P5", "PV", "S1", "S5", "SG"};

		/// <summary>
		/// Fixed en-US culture for decimals written to Excel, so they use a dot as decimal
		/// separator whatever the machine culture is.
		/// </summary>
		private readonly CultureInfo _ciEnUs = new CultureInfo("en-US");

		public GHDatenConverter(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Expects exactly three paths: the action file, the merge file and the output workbook.
		/// Both inputs must exist, and the output is overwritten. The merge data is loaded first
		/// because position lines look up article details by PZN.
		/// </summary>
		public void Convert(string[] args)
		{
			if (args.Length != 3)
			{
				throw new ImportException("3 Parameter erforderlich <EingabeAktionsdatei> <EingabeMergedatei> <AusgabeExcel>");
			}

			string eingabeAktionsDatei = args[0];
			string eingabeMergeDatei = args[1];
			string ausgabeDatei = args[2];
			if (!File.Exists(eingabeAktionsDatei))
			{
				throw new ImportException("<EingabeAktionsdatei> ist nicht vorhanden!");
			}

			if (!File.Exists(eingabeMergeDatei))
			{
				throw new ImportException("<EingabeMergedatei> ist nicht vorhanden!");
			}

			Dictionary<int, MergeInfoSatz> mergeInfo = ReadMergeInfos(eingabeMergeDatei);
			AktionsPocos aktionsObjects = ReadGHAktionen(eingabeAktionsDatei, mergeInfo);
			WriteExcel(aktionsObjects, ausgabeDatei);
			Console.WriteLine(aktionsObjects.KontraktPocos.Count);
		}

		/// <summary>
		/// Rebuilds the output from the template on each run, then writes one sheet per object
		/// type. The order of values in each row must match the template's columns, and empty
		/// strings keep placeholder columns such as Skonto aligned. Dates use dd.MM.yyyy, and null
		/// values become empty cells.
		/// </summary>
		private void WriteExcel(AktionsPocos ghAktionen, string ausgabeDatei)
		{
			if (File.Exists(ausgabeDatei))
			{
				File.Delete(ausgabeDatei);
			}

			// Relative path, resolved against the current working directory.
			File.Copy("Templates\\Aktionen_Template.xlsx", ausgabeDatei);

			List<List<string>> kontrakte = new List<List<string>>();
			foreach (KontraktPoco kontrakt in ghAktionen.KontraktPocos)
			{
				List<string> line = new List<string>();
				line.Add(kontrakt.SAPId);
				line.Add(kontrakt.Id.ToString());
				line.Add(kontrakt.Bezeichnung);
				line.Add(kontrakt.GueltigVon.ToString("dd.MM.yyyy"));
				line.Add(kontrakt.GueltigBis?.ToString("dd.MM.yyyy")??"");
				line.Add(""); //Skonto
				line.Add(kontrakt.Periode.GetDescription());
				line.Add(kontrakt.AbruferMaximaldauer.ToString());
				line.Add(kontrakt.AbruferEinschreibungBis?.ToString("dd.MM.yyyy")??"");
				line.Add(kontrakt.AbruferWiederholungen.ToString());
				line.Add(kontrakt.AbruferZielmengenBerechnung?.GetDescription()??"");
				line.Add(kontrakt.Mindestwert.ToString(_ciEnUs));
				line.Add(kontrakt.EinkaufWert.ToString(_ciEnUs));
				line.Add(kontrakt.EinkaufRabatt.ToString(_ciEnUs));
				line.Add(kontrakt.Ueberweiser.GetDescription());
				line.Add(kontrakt.Auszahlung.GetDescription());
				line.Add(kontrakt.Ueberschneidung.GetDescription());
				line.Add(kontrakt.Text);
				line.Add(kontrakt.NaechsteEndabrechnung.ToString("dd.MM.yyyy"));

				kontrakte.Add(line);
			}

			WriteXlsx(ausgabeDatei, "Kontrakt", kontrakte);

			List<List<string>> mischgruppen = new List<List<string>>();
			foreach (MischgruppePoco m in ghAktionen.MischgruppePocos)
			{
				List<string> line = new List<string>();
				// Child rows refer to their parents by Id, which is the action file line number
				// that created the parent.
				line.Add(m.ZuKontrakt.Id.ToString());
				line.Add(m.Id.ToString());
				line.Add(m.Bezeichnung);
				line.Add(m.GueltigVon.ToString("dd.MM.yyyy"));
				line.Add(m.GueltigBis?.ToString("dd.MM.yyyy") ?? "");
				mischgruppen.Add(line);
			}

			WriteXlsx(ausgabeDatei, "Mischgruppe", mischgruppen);

			List<List<string>> kontraktpositionen = new List<List<string>>();
			foreach (KontraktPositionPoco kp in ghAktionen.KontraktPositionPocos)
			{
				List<string> line = new List<string>();
				line.Add(kp.ZuKontrakt.Id.ToString());
				line.Add(kp.Id.ToString());
				line.Add(kp.PZN.ToString());
				line.Add(kp.Bezeichnung);
				line.Add(kp.TeilVonMg?.Id.ToString() ?? "");
				line.Add(kp.GueltigVon.ToString("dd.MM.yyyy"));
				line.Add(kp.GueltigBis?.ToString("dd.MM.yyyy") ?? "");
				line.Add(kp.Mindestmenge.ToString());
				line.Add(kp.Maximalmenge?.ToString() ?? "");
				line.Add(kp.EinkaufMenge.ToString());
				line.Add(kp.EinkaufWert.ToString(_ciEnUs));
				line.Add(kp.EinkaufRabatt.ToString(_ciEnUs));
				line.Add(kp.Text);
				line.Add(kp.Hersteller);
				line.Add(kp.AblaufKennzeichen.ToString());
				line.Add(kp.SuchtgiftKennzeichen.GetDescription());
				line.Add(kp.Lagerhinweis?.GetDescription() ?? "");
				line.Add(kp.Kodex?.GetDescription() ?? "");
				// Left empty so that AEP lands in the following template column.
				line.Add("");
				line.Add(kp.AEP.ToString(_ciEnUs));
				line.Add(""); //ATC
				line.Add(""); //Nicht sortentreu
				kontraktpositionen.Add(line);
			}

			WriteXlsx(ausgabeDatei, "KontraktPosition", kontraktpositionen);

			List<List<string>> kondis = new List<List<string>>();
			foreach (KonditionPoco k in ghAktionen.KonditionPocos)
			{
				List<string> line = new List<string>();
				// A condition belongs either to a position or to a mix group, so only one of these
				// two columns is filled.
				line.Add(k.ZuKontraktPosition?.Id.ToString() ?? "");
				line.Add(k.ZuMischgruppe?.Id.ToString() ?? "");
				line.Add(k.Id.ToString());
				line.Add(k.GueltigVon.ToString("dd.MM.yyyy"));
				line.Add(k.GueltigBis?.ToString("dd.MM.yyyy") ?? "");
				line.Add(k.Rabattform.GetDescription());
				line.Add(k.EinkaufMenge.ToString());
				line.Add(k.EinkaufWert.ToString(_ciEnUs));
				line.Add(k.EinkaufRabatt.ToString(_ciEnUs));
				line.Add(k.EinschreiberSAPId);
				line.Add(k.EinschreiberVon?.ToString("dd.MM.yyyy") ?? "");
				line.Add(k.EinschreiberBis?.ToString("dd.MM.yyyy") ?? "");
				line.Add(k.EinschreiberWiederholungenTage?.ToString() ?? "");
				line.Add(k.EinschreiberWiederholungenAnz?.ToString() ?? "");
				line.Add(k.EinschreiberEndeBeiZielmenge?.ToString() ?? "");
				line.Add(k.EinschreiberArtRelevanz?.GetDescription() ?? "");
				line.Add(k.EinschreiberAufstocken?.GetDescription() ?? "");
				line.Add(k.EinschreiberAufstockfaktor?.ToString(_ciEnUs) ?? "");
				line.Add(k.EinschreiberZielmenge?.ToString() ?? "");
				kondis.Add(line);
			}
			WriteXlsx(ausgabeDatei, "Kondition", kondis);

			List<List<string>> staffeln = new List<List<string>>();
			foreach (KonditionStaffelPoco staffel in ghAktionen.StaffelPocos)
			{
				// A tier belongs either to a position condition or to a mix group condition; the
				// null-coalescing picks whichever is set.
				KonditionPoco zuKondi = staffel.ZuKPKondition ?? staffel.ZuMGKondition;
				List<string> line = new List<string>();
				line.Add(staffel.ZuKPKondition?.ZuKontraktPosition.Id.ToString() ?? "");
				line.Add(staffel.ZuKPKondition?.Id.ToString() ?? "");
				line.Add(staffel.ZuMGKondition?.ZuMischgruppe.Id.ToString() ?? "");
				line.Add(staffel.ZuMGKondition?.Id.ToString() ?? "");
				line.Add(staffel.Staffelmenge?.ToString() ?? "");
				line.Add(staffel.Staffelwert?.ToString(_ciEnUs) ?? "");

				// Only the value column that matches the condition's Rabattform is filled. For
				// example, a Sonderpreis tier with price 12.50 writes 12.50 in the second column
				// and leaves the other three columns empty.
				line.Add(zuKondi.Rabattform == RabattformEnum.Barrabatt ? staffel.FaktorRabatt?.ToString(_ciEnUs) ?? "" : "");
				line.Add(zuKondi.Rabattform == RabattformEnum.Sonderpreis ? staffel.FixPreis?.ToString(_ciEnUs) ?? "" : "");
				line.Add(zuKondi.Rabattform == RabattformEnum.Zuschuss ? staffel.PreisZuschuss?.ToString(_ciEnUs) ?? "" : "");
				line.Add(zuKondi.Rabattform == RabattformEnum.Naturalrabatt ? staffel.NaturalrabattMenge.ToString() : "");

				staffeln.Add(line);
			}
			WriteXlsx(ausgabeDatei, "KonditionStaffel", staffeln);
		}

		/// <summary>
		/// Reads the action file with Encoding.Default. Lines starting with H, and lines of unknown
		/// type, are skipped. M and P lines write into the current action, so an A line must come
		/// before them. lineNo counts from 1 and becomes the Id of every object a line creates.
		/// </summary>
		private AktionsPocos ReadGHAktionen(string eingabeAktionsDatei, Dictionary<int, MergeInfoSatz> mergeInfo)
		{
			AktionsPocos aktionsObjekte = new AktionsPocos();
			using (StreamReader sr = new StreamReader(eingabeAktionsDatei, Encoding.Default))
			{
				int lineNo = 1;
				AktionsPocos aktuelleAktionen = null;
				while (sr.Peek() >= 0)
				{
					string line = sr.ReadLine();
					switch (line[0])
					{
						case 'H': break;
						// Closing the previous action here means actions need no E line between
						// them. The last action is added only by an E line.
						case 'A':
							if (aktuelleAktionen != null)
							{
								aktionsObjekte.AppendPocos(aktuelleAktionen);
							}
							aktuelleAktionen = new AktionsPocos();
							ParseAktionsHeader(line, lineNo, aktuelleAktionen);
							break;
						case 'M': ParseMischgruppe(line, lineNo, aktuelleAktionen);
							break;
						case 'P': ParseKontraktPosition(line, lineNo, aktuelleAktionen, mergeInfo);
							break;
						case 'E':
							if (aktuelleAktionen != null)
							{
								aktionsObjekte.AppendPocos(aktuelleAktionen);
							}
							break;
					}
					lineNo++;
				}
			}
			return aktionsObjekte;
		}

		/// <summary>
		/// Handles one P line of the current action. Its 0-based columns are: 3-9 PZN, 10-12 mix
		/// group, 13-20 valid from, 21-28 valid to, 30 period, 36-39 tier quantity, 40-42 discount
		/// code, 43-49 value and 50 cap flag. Several P lines with the same PZN share one position
		/// and one condition, and each of them can add a tier.
		/// </summary>
		private void ParseKontraktPosition(string line, int lineNo, AktionsPocos aktuelleAktionPocos, Dictionary<int, MergeInfoSatz> mergeInfo )
		{
			// Each action holds exactly one contract, which its A line created.
			KontraktPoco aktuellerKontrakt = aktuelleAktionPocos.KontraktPocos.FirstOrDefault();
			// The period of the last M or P line read applies to the whole contract.
			aktuellerKontrakt.Periode =
				line.Substring(30, 1) == "A" ? KontraktPeriodeEnum.Auftrag : KontraktPeriodeEnum.Gueltigkeitszeitraum;
			int pzn = int.Parse(line.Substring(3, 7));
			DateTime von = DateTime.ParseExact(line.Substring(13, 8), "yyyyMMdd", CultureInfo.CurrentCulture);
			DateTime bis = DateTime.ParseExact(line.Substring(21, 8), "yyyyMMdd", CultureInfo.CurrentCulture);

			KontraktPositionPoco kp = aktuelleAktionPocos.KontraktPositionPocos.SingleOrDefault(p => p.PZN == pzn);
			if (kp == null)
			{
				// Articles missing from the merge file still get a position, with a placeholder
				// name and manufacturer and an AEP of 1.
				if (!mergeInfo.TryGetValue(pzn, out var mergeInfoSatz))
				{
					mergeInfoSatz = new MergeInfoSatz()
					{
						Artikelbezeichnung = pzn + " (Unbekannt)",
						Hersteller = "Unbekannt",
						AEP = 1
					};
				}
				
				kp = new KontraktPositionPoco()
				{
					Id = lineNo,
					PZN = pzn,
					ZuKontrakt = aktuellerKontrakt,
					Bezeichnung = mergeInfoSatz.Artikelbezeichnung,
					GueltigVon = von,
					GueltigBis = bis,
					Hersteller = mergeInfoSatz.Hersteller,
					AblaufKennzeichen = mergeInfoSatz.Ablaufkennzeichen,
					SuchtgiftKennzeichen = mergeInfoSatz.IstSuchtgift,
					Lagerhinweis = mergeInfoSatz.Lagerhinweis,
					Kodex = mergeInfoSatz.Erstattungskodex,
					AEP = mergeInfoSatz.AEP
				};
				aktuelleAktionPocos.KontraktPositionPocos.Add(kp);

				// The group name is made contract-specific the same way ParseMischgruppe does it.
				// An earlier M line in this action must have declared the group, because First
				// throws otherwise.
				string mgBezeichnung = line.Substring(10, 3).Trim();
				if (mgBezeichnung != "")
				{
					mgBezeichnung = CreateMgBezeichnung(mgBezeichnung, aktuellerKontrakt);
					MischgruppePoco mg = aktuelleAktionPocos.MischgruppePocos.First(m => m.Bezeichnung == mgBezeichnung);
					kp.TeilVonMg = mg;
				}

				// The header starts the contract at MaxValue to MinValue, so the first child sets
				// both ends. For example, positions valid 01.03.-31.03. and 15.02.-30.04. give the
				// contract 15.02.-30.04. The next billing date follows the latest end.
				if (kp.GueltigVon < aktuellerKontrakt.GueltigVon)
				{
					aktuellerKontrakt.GueltigVon = kp.GueltigVon;
				}
				if (kp.GueltigBis > aktuellerKontrakt.GueltigBis)
				{
					aktuellerKontrakt.GueltigBis = kp.GueltigBis;
					aktuellerKontrakt.NaechsteEndabrechnung = kp.GueltigBis ?? DateTime.MinValue;
				}
			}

			// One condition per position: later lines with the same PZN reuse it and only add
			// tiers.
			KonditionPoco kondition =
				aktuelleAktionPocos.KonditionPocos.FirstOrDefault(k => k.ZuKontraktPosition == kp);
			if (kondition == null)
			{
				kondition = new KonditionPoco()
				{
					Id = lineNo,
					ZuKontraktPosition = kp,
					GueltigVon = kp.GueltigVon,
					GueltigBis = kp.GueltigBis
				};
				aktuelleAktionPocos.KonditionPocos.Add(kondition);
			}

			// A non-blank tier quantity means the line carries its own tier. Otherwise the
			// position takes its discount type, and any cap, from its mix group.
			if (line.Substring(36, 4).Trim() != "")
			{
				KonditionStaffelPoco staffel = new KonditionStaffelPoco()
				{
					Id = lineNo,
					ZuKPKondition = kondition,
					Staffelmenge = int.Parse(line.Substring(36, 4))
				};
				aktuelleAktionPocos.StaffelPocos.Add(staffel);
				string preiswert = line.Substring(43, 7).Trim();
				// This sets the condition's discount type, so the last tier line of a position
				// decides it. Values carry implied decimals: SP 0001250 gives a price of 12.50, GR
				// 0001500 gives a factor of 0.15, and NRS 0000200 gives a quantity of 2.
				switch(line.Substring(40, 3).TrimEnd()) {
					case "SP":
						kondition.Rabattform = RabattformEnum.Sonderpreis;
						staffel.FixPreis = decimal.Parse(preiswert) / 100;
						break;
					case "GR":
						kondition.Rabattform = RabattformEnum.Barrabatt;
						staffel.FaktorRabatt = decimal.Parse(preiswert) / 10000;
						break;
					case "NRS":
						kondition.Rabattform = RabattformEnum.Naturalrabatt;
						staffel.NaturalrabattMenge = int.Parse(preiswert) / 100;
						break;
					default:
						throw new ImportException($"Zeile {lineNo} Rabattform unbekannt: {line}");
				}

				// A 1 in column 50 caps the position at this tier's quantity.
				if (line.Substring(50, 1) == "1")
				{
					kp.Maximalmenge = staffel.Staffelmenge;
				}
			}
			else if(kp.TeilVonMg != null)
			{
				// ParseMischgruppe records group caps under the group's contract-specific name.
				if (aktuelleAktionPocos.MgWithDeckelung.ContainsKey(kp.TeilVonMg.Bezeichnung))
				{
					kp.Maximalmenge = aktuelleAktionPocos.MgWithDeckelung[kp.TeilVonMg.Bezeichnung];
				}

				// ParseMischgruppe creates a condition for every group it adds, so this lookup
				// finds one once the group exists.
				KonditionPoco mgKondition = aktuelleAktionPocos.KonditionPocos.First(k => k.ZuMischgruppe == kp.TeilVonMg);
				kondition.Rabattform = mgKondition.Rabattform;
			}
		}

		/// <summary>
		/// Handles one M line. Its 0-based columns are: 3-5 group code, 6-13 valid from, 14-21
		/// valid to, 23 period, 25-28 tier quantity, 32-38 discount value and 39 cap flag. Repeated
		/// lines for the same group reuse the group and its condition, and each line adds a tier.
		/// </summary>
		private void ParseMischgruppe(string line, int lineNo, AktionsPocos aktuelleAktionPocos)
		{
			KontraktPoco aktuellerKontrakt = aktuelleAktionPocos.KontraktPocos.FirstOrDefault();
			aktuellerKontrakt.Periode = line.Substring(23, 1) == "A" ? KontraktPeriodeEnum.Auftrag : KontraktPeriodeEnum.Gueltigkeitszeitraum;
			string mgBezeichung = CreateMgBezeichnung(line.Substring(3, 3).Trim(), aktuellerKontrakt);
			DateTime von = DateTime.ParseExact(line.Substring(6, 8), "yyyyMMdd", CultureInfo.CurrentCulture);
			DateTime bis = DateTime.ParseExact(line.Substring(14, 8), "yyyyMMdd", CultureInfo.CurrentCulture);

			MischgruppePoco mg = aktuelleAktionPocos.MischgruppePocos.SingleOrDefault(m => m.Bezeichnung == mgBezeichung);
			if (mg == null)
			{
				mg = new MischgruppePoco()
				{
					Id = lineNo,
					Bezeichnung = mgBezeichung,
					ZuKontrakt = aktuellerKontrakt,
					GueltigVon = von,
					GueltigBis = bis
				};
				aktuelleAktionPocos.MischgruppePocos.Add(mg);

				if (mg.GueltigVon < aktuellerKontrakt.GueltigVon)
				{
					aktuellerKontrakt.GueltigVon = mg.GueltigVon;
				}

				if (mg.GueltigBis > aktuellerKontrakt.GueltigBis)
				{
					aktuellerKontrakt.GueltigBis = mg.GueltigBis;
					aktuellerKontrakt.NaechsteEndabrechnung = mg.GueltigBis ?? DateTime.MinValue;
				}
			}

			KonditionPoco kondition = aktuelleAktionPocos.KonditionPocos.FirstOrDefault(k => k.ZuMischgruppe == mg);
			if (kondition == null)
			{
				// Mix group conditions start as Barrabatt, which matches the FaktorRabatt set on
				// every group tier below.
				kondition = new KonditionPoco()
				{
					Id = lineNo,
					ZuMischgruppe = mg,
					GueltigVon = mg.GueltigVon,
					GueltigBis = mg.GueltigBis,
					Rabattform = RabattformEnum.Barrabatt
				};
				aktuelleAktionPocos.KonditionPocos.Add(kondition);
			}

			KonditionStaffelPoco staffel = new KonditionStaffelPoco()
			{
				Id = lineNo,
				ZuMGKondition = kondition,
				Staffelmenge = int.Parse(line.Substring(25, 4).Trim()),
				FaktorRabatt = decimal.Parse(line.Substring(32, 7).Trim()) / 10000,
			};
			aktuelleAktionPocos.StaffelPocos.Add(staffel);
			// The cap flag stores this tier's quantity under the group name; if several lines set
			// it, the last one wins. P lines that come later read this value.
			if (line.Substring(39, 1) == "1")
			{
				aktuelleAktionPocos.MgWithDeckelung[mg.Bezeichnung] = staffel?.Staffelmenge ?? default;
			}
		}

		private static string CreateMgBezeichnung(string innerPart, KontraktPoco aktuellerKontrakt)
		{
			return "MG_" + aktuellerKontrakt.SAPId + "_" + innerPart;
		}

		/// <summary>
		/// Creates the single contract of a new action. The name is columns 3-52, and the text is
		/// the 256 untrimmed characters from column 54, so header lines must be at least 310
		/// characters long. Validity starts inverted, MaxValue to MinValue, so that child lines can
		/// widen it. It stays that way if no M or P line follows.
		/// </summary>
		private void ParseAktionsHeader(string line, int lineNo, AktionsPocos aktuelleAktionPocos)
		{
			KontraktPoco kontrakt =new KontraktPoco()
			{
				Id = lineNo,
				SAPId = "GH_" + lineNo,
				Bezeichnung = line.Substring(3,50).TrimEnd(),
				Text = line.Substring(54, 256),
				GueltigVon = DateTime.MaxValue,
				GueltigBis = DateTime.MinValue,
				Ueberweiser = KontraktUeberweiserEnum.NichtBeruecksichtigten,
				Auszahlung = KontraktAuszahlungEnum.Auftrag,
				Ueberschneidung = KontraktUeberschneidungEnum.BestOf,
			};
			aktuelleAktionPocos.KontraktPocos.Add(kontrakt);
		}

		/// <summary>
		/// Skips the header row and keys each row by PZN; Dictionary.Add throws on a duplicate PZN.
		/// lineNo starts at 2 so that error messages name the physical line.
		/// </summary>
		private Dictionary<int, MergeInfoSatz> ReadMergeInfos(string eingabeMergeDatei)
		{
			Dictionary<int, MergeInfoSatz> result = new Dictionary<int, MergeInfoSatz>();
			using (StreamReader sr = new StreamReader(eingabeMergeDatei))
			{
				// ignore header
				sr.ReadLine();

				int lineNo = 2;
				while (sr.Peek() >= 0)
				{
					string line = sr.ReadLine();
					MergeInfoSatz mergeInfo = ParseMergeInfoLine(line, lineNo);
					result.Add(mergeInfo.PZN, mergeInfo);
					lineNo++;
				}
			}
			return result;
		}
		
		/// <summary>
		/// One row of the merge file; new positions copy their article details from it.
		/// </summary>
		public struct MergeInfoSatz
		{
			public int PZN;
			public string Artikelbezeichnung;
			public string Hersteller;
			public decimal AEP;
			public SuchtgiftKennzeichenEnum IstSuchtgift;
			public ArtikelLagerhinweisEnum? Lagerhinweis;
			public ArtikelKodexEnum? Erstattungskodex;
			public bool Ablaufkennzeichen;
		}

		/// <summary>
		/// Splits a tab-separated row. At least eight fields are required, and extra fields are
		/// ignored. Empty or unknown codes leave the nullable fields null and the other fields at
		/// their defaults.
		/// </summary>
		private MergeInfoSatz ParseMergeInfoLine(string line, int lineNo)
		{
			// Takes the manufacturer from between the last "... " and the last " (" of the field.
			// For example, "Tabl... Maker X (AT)" gives "Maker X". If the field has no such shape,
			// the raw field is kept behind the prefix "Unbekannt: ".
			string ParseHersteller(string input)
			{
				Match match = Regex.Match(input, ".*\\.\\.\\.\\s(.*)\\s\\(.*");
				if (match.Success)
				{
					return match.Groups[1].Value;
				}
				return "Unbekannt: " + input;
			}

			MergeInfoSatz m = default(MergeInfoSatz);
			string[] splitted = line.Split('\t');
			if (splitted.Length < 8)
			{
				throw new ImportException($"Zu wenig Datenfelder in Zeile {lineNo}: {line}");
			}

			m.PZN = int.Parse(splitted[0]);
			m.Artikelbezeichnung = splitted[1];
			m.Hersteller = ParseHersteller(splitted[2]);
			// TryParse uses the current culture and leaves AEP at 0 when the field does not parse.
			decimal.TryParse(splitted[3], out m.AEP);
			if (_suchtgiftKZ.Contains(splitted[4]))
			{
				m.IstSuchtgift = SuchtgiftKennzeichenEnum.SG;
			}
			if (splitted[5] != "")
			{
				switch (splitted[5][0])
				{
					case 'E': m.Lagerhinweis = ArtikelLagerhinweisEnum.Kalt; break;
					case 'K': m.Lagerhinweis = ArtikelLagerhinweisEnum.Kuehl; break;
					case 'T': m.Lagerhinweis = ArtikelLagerhinweisEnum.Tiefgekuehlt; break;
					default: m.Lagerhinweis = null; break;
				}
			}

			if (splitted[6] != "")
			{
				switch (splitted[6][0])
				{
					case '1': m.Erstattungskodex = ArtikelKodexEnum.GreenBox; break;
					case '2': m.Erstattungskodex = ArtikelKodexEnum.YellowBox; break;
					case '3': m.Erstattungskodex = ArtikelKodexEnum.RedBox; break;
					case '4': m.Erstattungskodex = ArtikelKodexEnum.NoBox; break;
					default: m.Erstattungskodex = null; break;
				}
			}

			if (splitted[7] != "")
			{
				// Only a leading A sets the flag; any other value leaves it false.
				m.Ablaufkennzeichen = splitted[7][0] == 'A' ? true : false;
			}

			return m;
		}

		/// <summary>
		/// Holds the objects of one action while it is parsed, and the combined result of all
		/// actions after ReadGHAktionen. The lists keep creation order, which is the order in which
		/// rows are written.
		/// </summary>
		public class AktionsPocos
		{
			public List<KontraktPoco> KontraktPocos;
			public List<MischgruppePoco> MischgruppePocos;
			public List<KontraktPositionPoco> KontraktPositionPocos;
			public List<KonditionPoco> KonditionPocos;
			public List<KonditionStaffelPoco> StaffelPocos;
			/// <summary>
			/// Cap per mix group name. It is read only while parsing positions of the same action,
			/// and AppendPocos does not carry it over.
			/// </summary>
			public Dictionary<string, int> MgWithDeckelung;
			
			public AktionsPocos()
			{
				KontraktPocos = new List<KontraktPoco>();
				MischgruppePocos = new List<MischgruppePoco>();
				KontraktPositionPocos = new List<KontraktPositionPoco>();
				KonditionPocos = new List<KonditionPoco>();
				StaffelPocos = new List<KonditionStaffelPoco>();
				MgWithDeckelung = new Dictionary<string, int>();
			}

			/// <summary>
			/// Adds the other action's objects to these lists as the same instances, so the
			/// references between them stay intact.
			/// </summary>
			public void AppendPocos(AktionsPocos ap)
			{
				KontraktPocos.AddRange(ap.KontraktPocos);
				MischgruppePocos.AddRange(ap.MischgruppePocos);
				KontraktPositionPocos.AddRange(ap.KontraktPositionPocos);
				KonditionPocos.AddRange(ap.KonditionPocos);
				StaffelPocos.AddRange(ap.StaffelPocos);
			}
		}
	}
}
