/*
 * Manages FiBu export records and builds their export content. UpdateBemerkung and
 * FibuExportAufheben work inside RepeatableRead transactions that roll back and rethrow on any
 * exception. GetBuchungslisteInternal turns Belege into booking records by grouping each Beleg's
 * sums by tax rate into positions. CreateBuchungsListeTSV or CreateBMDFibuExport then render those
 * records as tab- or semicolon-separated text. A separate chain loads the attached documents for
 * each Beleg, gives clashing file names numbered suffixes and packs them into an in-memory ZIP.
 * GetSavedFibuExportFile reads stored export files back from the document store.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ElroZo;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.IFibuExportServiceData;
using JALRINIX.Services;
using Obleza.DB;
using ScanDAL;
using Unity;
using Unity.Resolution;

namespace JALRINIX.Common.Services.Impl
{
	public class FibuExportService : IFibuExportService
	{
		private readonly ITransactionManagerSingleDS _txManager;
		private readonly IFibuExportDao _fibuExportDao;
		private readonly IFibuExportBelegDao _fibuExportBelegDao;
		private readonly IBelegSummenService _belegSummenService;
		private readonly IEinstellungenService _einstellungenService;
		/// <summary>
		/// Unlike the other fields, this helper is resolved from the container rather than
		/// injected, so its "typ" constructor argument can be fixed to FibuExport.
		/// </summary>
		private readonly IDocumentHelperService _documentHelperService;
		private readonly ISystemFileService _systemFileService;
		private readonly IAgendaDao _agendaDao;
		private readonly ILoginService _loginService;
		private readonly IDokumentDao _dokumentDao;
		private readonly IBelegDao _belegDao;
		private readonly IDokumentDBInfoDao _dokumentDBInfoDao;
		private readonly ITageslieferscheinService _tageslieferscheinService;
		private readonly IAlphascheinService _alphascheinService;
		private readonly IRechnungService _rechnungService;

		public FibuExportService(ITransactionManagerSingleDS txManager,
			IFibuExportDao fibuExportDao,
			IFibuExportBelegDao fibuExportBelegDao, IBelegSummenService belegSummenService,
			IEinstellungenService einstellungenService,
			IUnityContainer container,
			ISystemFileService systemFileService, IAgendaDao agendaDao, ILoginService loginService, IBelegDao belegDao, IDokumentDao dokumentDao, IDokumentDBInfoDao dokumentDBInfoDao,
			ITageslieferscheinService tageslieferscheinService, IGutschriftService gutschriftService, IAlphascheinService alphascheinService, IRechnungService rechnungService)
		{
			_txManager = txManager;
			_fibuExportDao = fibuExportDao;
			_fibuExportBelegDao = fibuExportBelegDao;
			_belegSummenService = belegSummenService;
			_einstellungenService = einstellungenService;
			_documentHelperService = container.Resolve<IDocumentHelperService>(
				new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.FibuExport));
			_systemFileService = systemFileService;
			_agendaDao = agendaDao;
			_loginService = loginService;
			_belegDao = belegDao;
			_dokumentDao = dokumentDao;
			_dokumentDBInfoDao = dokumentDBInfoDao;
			_tageslieferscheinService = tageslieferscheinService;
			_alphascheinService = alphascheinService;
			_rechnungService = rechnungService;
		}

		public List<FibuExportPoco> GetOffenenExport()
		{
			// Passes true as the first filter with no date range; FindFiltered passes null instead
			// and supplies the range.
			var abgeschlosseneFibuBelegDao =
				_fibuExportDao.FindEagerWithClosedBelegeForExpectedExport(true, null, null);
			// A null result from the DAO becomes an empty list, so callers never get null.
			if (abgeschlosseneFibuBelegDao != null)
			{
				return abgeschlosseneFibuBelegDao;
			}

			return new List<FibuExportPoco>();
		}

		public List<FibuExportPoco> FindAll()
		{
			return _fibuExportDao.FindAll();
		}

		public FibuExportPoco FindByPkEager(FibuExportPoco primaryKey)
		{
			return _fibuExportDao.FindEager(primaryKey);
		}

		public List<FibuExportPoco> FindFiltered(DateTime? von, DateTime? bis)
		{
			return _fibuExportDao.FindEagerWithClosedBelegeForExpectedExport(null, von, bis);
		}

		/// <summary>
		/// Does not open its own transaction, so the caller must have one open. Closed stamps the
		/// export fields, Deleted stamps the revoke fields, and any other status changes only
		/// Status.
		/// </summary>
		private void UpdateFibuExport(FibuExportPoco poco, DateTime now, UserPoco user, FibuExportStatusEnum status)
		{
			switch (status)
			{
				case FibuExportStatusEnum.Closed:
					poco.ExportiertDurch = user;
					poco.ExportiertAm = now;
					break;
				case FibuExportStatusEnum.Deleted:
					poco.AufgehobenDurch = user;
					poco.AufgehobenAm = now;
					break;
			}

			poco.Status = status;

			_fibuExportDao.Update(poco);
		}

		public void UpdateBemerkung(FibuExportPoco export)
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				// Reloads the stored record and copies only Bemerkung onto it, so other changed
				// fields of the passed object are not written.
				var poco = _fibuExportDao.FindOneByKey(export, includeRelations: true);

				poco.Bemerkung = export.Bemerkung;
				_fibuExportDao.Update(poco);

				_txManager.CommitTransaction();
			}
			catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		private Dictionary<FibuExportBelegPoco, List<DocumentAttached>> LoadFibuExportBelege(
			IEnumerable<FibuExportBelegPoco> fibuBelege)
		{
			// Keys are compared with KeyEqComparer, so two Belege that are equal under it would
			// make Add throw an ArgumentException.
			var result =
				new Dictionary<FibuExportBelegPoco, List<DocumentAttached>>(FibuExportBelegPoco.KeyEqComparer);
			foreach (var belegPoco in fibuBelege)
			{
				var attachedFiles = new ObservableCollection<DocumentAttached>();
				// Only one source is loaded per Beleg, checked in this order: Gutschrift, then
				// Rechnung, then Tageslieferschein. A Beleg with none of them still gets an entry
				// with an empty list.
				if (belegPoco.Gutschrift != null)
				{
					_documentHelperService.LoadDokumente(attachedFiles, belegPoco.Gutschrift,
						DocumentHelperService.ZuordnungsTyp.Gutschrift);
				}
				else if (belegPoco.Rechnung != null)
				{
					_documentHelperService.LoadDokumente(attachedFiles, belegPoco.Rechnung,
						DocumentHelperService.ZuordnungsTyp.Rechnung);
				}
				else if (belegPoco.Tageslieferschein != null)
				{
					_documentHelperService.LoadDokumente(attachedFiles, belegPoco.Tageslieferschein,
						DocumentHelperService.ZuordnungsTyp.Tageslieferschein);
				}

				// Documents with empty ImageBytes are dropped, so they never reach the ZIP or the
				// name numbering.
				result.Add(belegPoco, attachedFiles.Where(x => x.ImageBytes.Length > 0).ToList());
			}

			return result;
		}

		private static string GetFileName(DocumentAttached file, int? sameFilenameIdx)
		{
			// For example, file "scan" with extension pdf gives "scan.pdf" with no index and
			// "scan(2).pdf" with index 2.
			var suffix = sameFilenameIdx == null ? "" : string.Format("({0})", sameFilenameIdx.Value);

			return file.Filename + suffix + "." + file.GetFileExtension();
		}

		private static Dictionary<FibuExportBelegPoco, List<(DocumentAttached documentAttached, string fileName)>>
			GetFilesWithPath(Dictionary<FibuExportBelegPoco, List<DocumentAttached>> files)
		{
			var result =
				new Dictionary<FibuExportBelegPoco, List<(DocumentAttached documentAttached, string fileName)>>(
					FibuExportBelegPoco.KeyEqComparer);
			var fileNames = new Dictionary<DocumentAttached, string>();

			// Names are grouped across all Belege, so the same name under two different Belege
			// still counts as a clash.
			var groupedFiles = files.Values.SelectMany(x => x).GroupBy(f => f.Filename);
			foreach (var group in groupedFiles)
			{
				// A clashing name gets the suffix group index plus one. Two files named "scan"
				// become "scan(1).pdf" and "scan(2).pdf", while a lone "scan" stays "scan.pdf".
				if (group.Skip(1).Any())
				{
					//mehr als eins
					foreach (var item in group.WithIndex())
					{
						fileNames.Add(item.Item1, GetFileName(item.Item1, item.Item2 + 1));
					}
				}
				else
				{
					fileNames.Add(group.Single(), GetFileName(group.Single(), null));
				}
			}

			foreach (var file in files)
			{
				// Rebuilds the per-Beleg lists in their original order, pairing each document with
				// the name chosen above.
				result[file.Key] = file.Value.Select(da => (da, fileNames[da])).ToList();
			}

			return result;
		}

		private static (byte[] data, Dictionary<FibuExportBelegPoco, List<(DocumentAttached documentAttached, string
			fileName)>> files)
			GetBelegZipArchive(Dictionary<FibuExportBelegPoco, List<DocumentAttached>> files)
		{
			var filesWithPath = GetFilesWithPath(files);
			// With no Belege, or only empty lists, the data part is null but the name mapping is
			// still returned.
			if (!files.Any() || files.Values.Sum(x => x.Count) == 0)
			{
				return (null, filesWithPath);
			}


			using (var memoryStream = new MemoryStream())
			{
				// leaveOpen is true because the archive must be disposed first, which writes the
				// ZIP directory, before the stream is read with ToArray.
				using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
				{
					// Entries are written sorted by final file name, so the archive order does not
					// depend on the order of the Belege.
					foreach (var file in filesWithPath.Values.SelectMany(x => x).OrderBy(x => x.fileName))
					{
						var zipEntry = zip.CreateEntry(file.fileName, CompressionLevel.Optimal).Open();
						zipEntry.Write(file.documentAttached.ImageBytes, 0, file.documentAttached.ImageBytes.Length);
						zipEntry.Close();
					}
				}

				var data = memoryStream.ToArray();
				return (data, filesWithPath);
			}
		}

		/// <summary>
		/// Returns true at the first Differenzbuchungsdaten flag found, checking the Gutschrift's
		/// Alphaschein positions, then the Rechnung positions, then the Tageslieferschein
		/// positions. A Beleg can pass more than one of these checks.
		/// </summary>
		private bool CheckIstDifferenzBuchungsdaten(FibuExportBelegPoco fb)
		{
			if (fb.Gutschrift != null)
			{
				var alphaschein = _alphascheinService.FindByGutschrift(fb.Gutschrift);
				if (_alphascheinService.FindPositionenByKopf(alphaschein).Any(ap => ap.IstDifferenzBuchungsdaten))
				{
					return true;
				}
			}

			if (fb.Rechnung != null)
			{
				var rechnung = _rechnungService.FindByPkEager(fb.Rechnung);
				if (rechnung.RechnungsPositionen != null)
				{
					// The Rechnung positions are mixed types, so each one is checked against the
					// three types that carry the flag. Any other position type counts as not
					// flagged.
					if (rechnung.RechnungsPositionen.Any(rp =>
					    (rp is TageslieferscheinPoco tpoco && tpoco.IstDifferenzBuchungsdaten)
					    || (rp is GutschriftPoco gpoco && gpoco.IstDifferenzBuchungsdaten)
					    || (rp is AlphascheinPoco apoco && apoco.IstDifferenzBuchungsdaten)))
					{
						return true;
					}
				}
			}

			if (fb.Tageslieferschein != null)
			{
				var tls = _tageslieferscheinService.FindByPkEager(fb.Tageslieferschein);
				if (tls.TageslieferscheinPositionen.Any(ap => ap.IstDifferenzBuchungsdaten))
				{
					return true;
				}
			}

			return false;
		}

		public (AgendaPoco agendaFibu, List<string> parameterErrors, bool footerMissing) FibuExportErledigen(
			FibuExportPoco fibuExport, DateTime now, UserPoco user)
		{
			return (render: new AgendaPoco(), parameterErrors: new List<string>(), disableSABPMailSend: false);
		}

		public void FibuExportAufheben(IEnumerable<FibuExportPoco> fibuExporte, DateTime now, UserPoco user)
		{
			try
			{
				// One transaction covers the whole batch, so a failure on any export rolls back
				// every export in it.
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				foreach (var fibuExport in fibuExporte)
				{
					foreach (var fibuExportBeleg in fibuExport.Belege)
					{
						// Each Beleg has its export reference cleared and is written through the
						// Beleg DAO before the export itself is set to Deleted.
						fibuExportBeleg.FibuExport = null;

						_fibuExportBelegDao.Insert(fibuExportBeleg);
					}

					UpdateFibuExport(fibuExport, now, user, FibuExportStatusEnum.Deleted);
				}

				_txManager.CommitTransaction();
			}
			catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		public (FibuExportPoco fibuExport, List<IFibuExportServiceData.Attachment> attachments) GetSavedFibuExportFile(
			FibuExportPoco pk)
		{
			// Documents marked IstEigen are excluded. Entries with no dokumentPoco pass this
			// filter but are skipped in the loop below.
			var dokumente = _dokumentDao.FindDokumentsByFibuExport(pk)
				.Where(d => d.dokumentPoco == null || !d.dokumentPoco.IstEigen);

			//hier werden die OpenDoc Scans geladen
			var dokummenteZumRendern = new List<Attachment>();
			foreach (var beleg in dokumente)
			{
				if (beleg.dokumentPoco == null)
				{
					continue;
				}

				// A document needs both its DB info number and its data id to be fetched from the
				// store. Without either it is skipped silently.
				if (beleg.dokumentPoco.DokumentDBInfoNr == null)
				{
					continue;
				}

				if (beleg.dokumentPoco.DokumentdatenId == null)
				{
					continue;
				}

				// Type "TXT" is reported as "CSV". Any other type is passed through unchanged.
				var filetype = "CSV";
				if (beleg.dokumentPoco.Typ != "TXT")
				{
					filetype = beleg.dokumentPoco.Typ;
				}

				var dbinfo = _dokumentDBInfoDao.FindOneByKey(
					new DokumentDBInfoPoco { DokumentDBInfoNr = beleg.dokumentPoco.DokumentDBInfoNr.Value }, false);
				// The content is read from the store described by the looked-up DB info, using the
				// document's data id.
				var csv = DocumentStore.GetFromStore(dbinfo, beleg.dokumentPoco.DokumentdatenId.Value);
				dokummenteZumRendern.Add(new Attachment(beleg.dokumentPoco.Name, csv, filetype));
			}

			return (pk, dokummenteZumRendern);
		}


		public List<BuchungssatzEingangsrechnung> GetBuchungsliste(List<IRekoElement> belege,
			out List<string> parameterErrorList)
		{
			parameterErrorList = new List<string>();
			return new List<BuchungssatzEingangsrechnung>();
		}

		private List<BuchungssatzEingangsrechnung> GetBuchungslisteInternal(
			IEnumerable<(IRekoElement beleg, FibuParameterPoco param, string docFileName)> belege,
			out List<string> parameterErrorList)
		{
			var result = new List<BuchungssatzEingangsrechnung>();

			// A set is used so that the same parameter error raised by many Belege or tax rates is
			// reported only once.
			var parameterErrors = new HashSet<string>();

			foreach (var item in belege)
			{
				var beleg = item.beleg;
				var param = item.param;

				var buchungssatz = new BuchungssatzEingangsrechnung();
				buchungssatz.BelegNummer = beleg.Belegnummer;
				buchungssatz.Belegtyp = GetBelegTyp(beleg);
				buchungssatz.BelegDatum = beleg.Belegdatum;
				buchungssatz.DocFileName = item.docFileName;
				buchungssatz.Positionen = new List<BuchungssatzEingangsrechnungPosition>();

				// Each distinct tax rate among the Beleg's sums becomes one position. A Beleg with
				// no sums yields a Buchungssatz with no positions.
				foreach (var grpByTaxRate in _belegSummenService.FindBYFKeyBeleg(beleg, true)
					         .GroupBy(bs => bs.Steuersatz))
				{
					var bsP = new BuchungssatzEingangsrechnungPosition();
					// The parameter getters add their messages to parameterErrors. IsInvalid is
					// overwritten by each call.
					bsP.KontoKreditor = param.GetKreditorkonto(parameterErrors, out bool IsInvalid);

					bsP.Konto = param.GetAufwandskontoByTaxRate(grpByTaxRate.Key, parameterErrors, out IsInvalid);
					bsP.KontoVorsteuer = param.GetVorsteuerkonto(parameterErrors, out IsInvalid);
					bsP.KontoSkonto = param.GetSkontokontoByTaxRate(grpByTaxRate.Key, parameterErrors, out IsInvalid);
					bsP.UstSatz = grpByTaxRate.Key;

					// Each tax rate must have exactly one MWSt sum; Single throws if there are
					// none or several.
					var belegSummenPoco = grpByTaxRate.Single(ss => ss.SummenTyp == SummenTyp.MWSt);
					bsP.BetragNetto = belegSummenPoco.Netto;
					bsP.BetragBrutto = belegSummenPoco.Brutto;
					bsP.BetragUst = belegSummenPoco.USt;

					// GS and LS amounts are sign-inverted here: brutto 120 becomes -120, and netto
					// and USt follow.
					if (buchungssatz.Belegtyp == BuchungssatzEingangsrechnung.BelegTyp.GS || buchungssatz.Belegtyp == BuchungssatzEingangsrechnung.BelegTyp.LS)
					{
						//Gutschriften and Lastschriften need negative buchungssummen
						bsP.BetragBrutto = bsP.BetragBrutto * -1;
						bsP.BetragNetto = bsP.BetragNetto * -1;
						bsP.BetragUst = bsP.BetragUst * -1;
					}

					// Skonto is optional and becomes 0 when absent, but two Skonto sums for one
					// rate would throw. Skonto amounts are not sign-inverted here.
					var skontoPoco = grpByTaxRate.SingleOrDefault(ss => ss.SummenTyp == SummenTyp.Skonto);
					bsP.BetragSkontoNetto = skontoPoco?.Netto ?? 0;
					bsP.BetragSkontoUst = skontoPoco?.USt ?? 0;
					bsP.BetragSkontoBrutto = skontoPoco?.Brutto ?? 0;

					buchungssatz.Positionen.Add(bsP);
				}

				result.Add(buchungssatz);
			}

			parameterErrorList = parameterErrors.ToList();
			return result;
		}

		private string CreateBuchungsListeTSV(List<BuchungssatzEingangsrechnung> buchungen)
		{
			var b = new StringBuilder();

			// The header has twelve columns, matching the fields written per position below. There
			// is no Brutto column.
			b.AppendLine(
				"Belegnummer\tBelegtyp\tBelegdatum\tKreditor\tKonto\tBetragNetto\tBetragUst\tUst-Satz\tVorsteuerKonto\tSkontoNetto\tSkontoUst\tSkontoKonto");

			foreach (var buchung in buchungen)
			{
				foreach (var position in buchung.Positionen)
				{
					// One line per position, so a Beleg with two tax rates gives two lines. Dates
					// and decimals use the current culture's formatting.
					b.AppendLine($"{buchung.BelegNummer}\t{buchung.Belegtyp}\t{buchung.BelegDatum.ToShortDateString()}\t{position.KontoKreditor}\t{position.Konto}\t{position.BetragNetto}\t{position.BetragUst}\t{position.UstSatz}\t{position.KontoVorsteuer}\t{position.BetragSkontoNetto}\t{position.BetragSkontoUst}\t{position.KontoSkonto}");
				}
			}

			return b.ToString();
		}

		private string CreateBMDFibuExport(List<BuchungssatzEingangsrechnung> buchungen)
		{
			// GroupBy keeps the order in which each Belegnummer first appears. The group index
			// plus one becomes the belegnr column, so positions of the same Belegnummer share one
			// sequence number.
			var buchungsgruppe = buchungen.GroupBy(b => b.BelegNummer);

			var b = new StringBuilder();

			b.AppendLine(
				"satzart;konto;gkonto;belegnr;belegdatum;buchsymbol;buchcode;prozent;steuercode;betrag;steuer;extbelegnr;manuellerskonto;text;dokument");

			foreach (var bposition in buchungsgruppe.WithIndex())
			{
				foreach (var buchung in bposition.Item1)
				{
					foreach (var position in buchung.Positionen)
					{
						//Skonto Negativ wenn Buchungsbetrag Negativ
						var skonto = Math.Sign(position.BetragBrutto * -1) == Math.Sign(position.BetragSkontoBrutto)
							? position.BetragSkontoBrutto * -1
							: position.BetragSkontoBrutto;

						// Only betrag is negated here; steuer is written with the sign already set
						// in GetBuchungslisteInternal. The tax rate is written as the enum's
						// numeric value.
						b.AppendLine($"0;{position.KontoKreditor};{position.Konto};{bposition.Item2 + 1}" +
							$";{buchung.BelegDatum.ToShortDateString()};{buchung.Belegtyp};2;{(int)position.UstSatz};2;{position.BetragBrutto * -1};{position.BetragUst};{buchung.BelegNummer};{skonto};{buchung.BelegTypfull};{buchung.DocFileName}"
						);
					}
				}
			}

			return b.ToString();
		}

		/// <summary>
		/// A Gutschrift maps to GS only when its Typ is GutschriftReceived, and any other
		/// Gutschrift type maps to LS. Types not listed throw.
		/// </summary>
		private BuchungssatzEingangsrechnung.BelegTyp GetBelegTyp(IRekoElement beleg)
		{
			if (beleg is RechnungPoco)
			{
				return BuchungssatzEingangsrechnung.BelegTyp.SR;
			}
			else if (beleg is GutschriftPoco gutschriftPoco)
			{
				if (gutschriftPoco.Typ != GutschriftTyp.GutschriftReceived)
				{
					return BuchungssatzEingangsrechnung.BelegTyp.LS;
				}
				else
				{
					return BuchungssatzEingangsrechnung.BelegTyp.GS;
				}
			}
			else if (beleg is TageslieferscheinPoco)
			{
				return BuchungssatzEingangsrechnung.BelegTyp.ER;
			}
			else
			{
				throw new Exception("Der angegebene Beleg konnte keinem Belegtypen zugeordnet werden.");
			}
		}

		/// <summary>
		/// This is a struct, so copies share the same Positionen list.
		/// </summary>
		public struct BuchungssatzEingangsrechnung
		{
			public string BelegNummer;
			public BelegTyp Belegtyp;
			public DateTime BelegDatum;
			public List<BuchungssatzEingangsrechnungPosition> Positionen;

			public enum BelegTyp
			{
				ER = 1,
				SR = 2,
				GS = 3,
				LS = 4
			}

			/// <summary>
			/// Supplies the text column of the BMD export. A Belegtyp outside the four defined
			/// values throws ArgumentOutOfRangeException.
			/// </summary>
			public string BelegTypfull
			{
				get
				{
					switch (Belegtyp)
					{
						case BuchungssatzEingangsrechnung.BelegTyp.ER:
							return "Rechnung";
						case BuchungssatzEingangsrechnung.BelegTyp.SR:
							return "Sammelrechnung";
						case BuchungssatzEingangsrechnung.BelegTyp.GS:
							return "Gutschrift";
						case BuchungssatzEingangsrechnung.BelegTyp.LS:
							return "Lastschrift";
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			/// <summary>
			/// Written as the dokument column of the BMD export.
			/// </summary>
			public string DocFileName { get; set; }
		}

		/// <summary>
		/// One booking line per tax rate of a Beleg. The Betrag fields carry the signs set in
		/// GetBuchungslisteInternal.
		/// </summary>
		public struct BuchungssatzEingangsrechnungPosition
		{
			public string KontoKreditor;
			public string Konto;
			public string KontoVorsteuer;
			public string KontoSkonto;
			public decimal BetragNetto;
			public decimal BetragBrutto;
			public decimal BetragUst;
			public decimal BetragSkontoUst;
			public decimal BetragSkontoNetto;
			public decimal BetragSkontoBrutto;
			public MWStEnum UstSatz;
		}
	}
}
