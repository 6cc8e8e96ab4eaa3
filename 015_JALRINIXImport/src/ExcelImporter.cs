/*
 * Moves data between Excel workbooks and the database. Each entry point fills an ExcelSource from
 * a path configuration and hands it to the import service, or, for exports, has the import service
 * return a filled ExcelSource that then writes the workbook. Apart from Export, each runs its
 * database work in one Serializable transaction on the shared transaction manager. On an exception
 * inside that block it logs, rolls back if a transaction is open and rethrows as ImportException.
 */
using JALRINIX.Common;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.DAO.Memory.Sources;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QUAVABEX.DataModel;
using Obleza.DB;
using Obleza.DB.DAO;
using ScanDAL;
using ElroZo;

namespace JALRINIX.Import
{
    public class ExcelImporter : IDataImporter, IDatendienstImporter, IAlternativenImporter, IFavAltExporter, IArchiveTreeImporter
    {
        /// <summary>
        /// Passed unchanged to ExcelSource by ImportAlternativen and ImportAddDirektlieferanten,
        /// whereas Import, ImportDatendienst and Export create a logger typed to ExcelSource from
        /// _loggerFactory.
        /// </summary>
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;

        /// <summary>
        /// Shared by all entry points; every catch checks GetCurrentTransaction first, so a
        /// rollback is only attempted when a transaction is actually open.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IDatabaseService _databaseService;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly IAlphascheinMatchDao _alphascheinMatchDao;
        private readonly IAlphascheinPositionDao _alphascheinPositionDao;
        private readonly IAlphascheinPositionZuschlagDao _alphascheinPositionZuschlagDao;
        private readonly IDokumentDao _dokDao;
        private readonly IDokumentDBInfoDao _dokDBInfoDao;
        private readonly IBelegDao _belegDao;
        private readonly IOblezaDokumentDao _oblezaDokDao;
        private readonly IOblezaSyncStateDao _herbasyncdao;
        private readonly IUserDao _userDao;
        private readonly IWareneingangDao _wareneingangDao;
        private readonly IWareneingangPositionDao _wareneingangPositionDao;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly IAlphascheinService _alphascheinService;
        private readonly ITageslieferscheinService _tageslieferscheinService;
        private readonly IGutschriftService _gutschriftService;
        private readonly IRechnungService _rechnungService;
        private readonly IEvidenzService _evidenzService;
        private readonly IAgendaDao _agendaDao;
        private readonly IWareneingangService _wareneingangService;
        private readonly ISAPRechnungskontrolleImportService _sapRechnungskontrolleImportService;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IRechnungDao _rechnungDao;
        private readonly IEvidenzDao _evidenzDao;
        private readonly IRetoureDao _retoureDao;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILoginService _loginService;
        private readonly IImportService _importService;
        private readonly IRueckstandService _rueckstandService;

        public ExcelImporter(ILogger logger, ILoggerFactory loggerFactory, ITransactionManagerSingleDS txManager, IDatabaseService databaseService,
            IAlphascheinDao alphascheinDao, IAlphascheinMatchDao alphascheinMatchDao, IAlphascheinPositionDao alphascheinPositionDao, IAlphascheinPositionZuschlagDao alphascheinPositionZuschlagDao,
            IDokumentDao dokDao, IDokumentDBInfoDao dokDBInfoDao, IBelegDao belegDao, IOblezaDokumentDao oblezaDokDao, IOblezaSyncStateDao herbasyncdao, IUserDao userDao,
            IWareneingangDao wareneingangDao, IWareneingangPositionDao wareneingangpositionDao, IAlphascheinService alphascheinService,
            ITageslieferscheinService tageslieferscheinService, IGutschriftService gutschriftService, IRechnungService rechnungService, IAgendaDao agendaDao, IGutschriftDao gutschriftDao, IWareneingangService wareneingangService, ISAPRechnungskontrolleImportService sapRechnungskontrolleImportService, IEvidenzService evidenzService, ITageslieferscheinDao tageslieferscheinDao, IRechnungDao rechnungDao, IEvidenzDao evidezDao, IRetoureDao retoureDao, IEinstellungenService einstellungenService, ILoginService loginService, IImportService importService, IRueckstandService rueckstandService)
        {
            _logger = logger;
            _loggerFactory = loggerFactory;
            _txManager = txManager;
            _databaseService = databaseService;
            _alphascheinDao = alphascheinDao;
            _alphascheinMatchDao = alphascheinMatchDao;
            _alphascheinPositionDao = alphascheinPositionDao;
            _alphascheinPositionZuschlagDao = alphascheinPositionZuschlagDao;
            _dokDao = dokDao;
            _dokDBInfoDao = dokDBInfoDao;
            _belegDao = belegDao;
            _oblezaDokDao = oblezaDokDao;
            _herbasyncdao = herbasyncdao;
            _userDao = userDao;
            _wareneingangDao = wareneingangDao;
            _wareneingangPositionDao = wareneingangpositionDao;
            _gutschriftDao = gutschriftDao;
            _tageslieferscheinDao = tageslieferscheinDao;
            _rechnungDao = rechnungDao;
            _evidenzDao = evidezDao;
            _retoureDao = retoureDao;
            _alphascheinService = alphascheinService;
            _tageslieferscheinService = tageslieferscheinService;
            _gutschriftService = gutschriftService;
            _rechnungService = rechnungService;
            _agendaDao = agendaDao;
            _wareneingangService = wareneingangService;
            _sapRechnungskontrolleImportService = sapRechnungskontrolleImportService;
            _evidenzService = evidenzService;
            _einstellungenService = einstellungenService;
            _loginService = loginService;
            _importService = importService;
            _rueckstandService = rueckstandService;
        }

        /// <summary>
        /// Runs the full import: channel check, document-store preparation, then one transaction
        /// that optionally clears the database, loads the workbooks, runs six import steps, inserts
        /// matches and optionally runs matching. The args are positional paths for Beleg,
        /// Wareneingang, Match, Rückruf, Aktionen, Datendienst, WaWi data and test-case Aktionen,
        /// in that order.
        /// </summary>
        public void Import(bool deleteData, bool performMatching, bool splittWeNaturalrabattPos, bool checkChannel, string[] args)
        {
            // Indices past the end yield null, so a short array is allowed; with two arguments,
            // paths 2 through 7 are null.
            Func<int, string> getArg = idx => idx < args.Length ? args[idx] : null;

            // A literal underscore marks a skipped slot so later slots can still be filled; with
            // args { "_", "we.xlsx" }, belegPath is null and wareneingangPath is we.xlsx.
            string belegPath = getArg(0) == "_" ? null : getArg(0);
            string wareneingangPath = getArg(1) == "_" ? null : getArg(1);
            string matchPath = getArg(2) == "_" ? null : getArg(2);
            string rueckrufPath = getArg(3) == "_" ? null : getArg(3);
            string aktionenPath = getArg(4) == "_" ? null : getArg(4);
            string datendienstPath = getArg(5) == "_" ? null : getArg(5);
            string wawidatenPath = getArg(6) == "_" ? null : getArg(6);
            string testCaseAktionenPath = getArg(7) == "_" ? null : getArg(7);

            try
            {
                // prüfen ob import überhaupt im aktuellen Kanal erwünscht ist
                if (checkChannel)
                {
                    // The channel is read only for the warning text; the decision comes from
                    // CanImportDemodata, and a refusal returns before any setup or transaction
                    // without throwing.
                    string channel = _einstellungenService.GetEinstellungen().Channel;
                    if (!_einstellungenService.CanImportDemodata())
                    {
                        _logger.LogWarning("Im Kanal " + channel + " können keine Daten eingelesen werden, nur Dev/Test/Präsentation dürfen Test-Daten importieren.");
                        return;
                    }
                }

                // Taken once, so ImportSAP and ImportRueckruf get the same timestamp and year even
                // if the run crosses midnight.
                DateTime dtNow = DateTime.Now;
                int iLieferposJahr = dtNow.Year;

                // Sets a static connection string, which applies process-wide to every later user
                // of DocumentManagerConnector.
                DocumentManagerConnector.ConnStr = Fixwerte.GetConnString(Fixwerte.NORM);

                // An existing connector is kept; a new DocumentStoreConnectorEx is only created
                // when none is set.
                if (DocumentStoreConnector.Instance == null)
                {
                    DocumentStoreConnector.Instance = new DocumentStoreConnectorEx();
                }

                // Runs before BeginTransaction, so these updates and the possible creation below
                // stay in effect even when the import later fails and rolls back.
                _dokDBInfoDao.ReadAll(true).ToList().ForEach(n =>
                {
                    DocumentStore.UpdateDokDB(n, _dokDBInfoDao);
                });

                // Reads the records again after the updates; when none has Jahr equal to the
                // current year, CreateOrUpdateDokDB is called for that year.
                if (!_dokDBInfoDao.ReadAll(true).Any(n => n.Jahr == dtNow.Year))
                {
                    DocumentStoreConnector.Instance.CreateOrUpdateDokDB(DocumentStoreConnector.Instance, dtNow.Year, _dokDBInfoDao);
                }

                // Everything from here to CommitTransaction, including DeleteAll, is in this one
                // Serializable transaction, which the catch rolls back on an exception.
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                if (deleteData)
                {
                    // Runs after BeginTransaction and before any workbook is read, so it belongs
                    // to the same transaction as the imports.
                    _databaseService.DeleteAll();
                }

                ExcelSource.Config cfg = new ExcelSource.Config
                {
                    belegPath = belegPath,
                    wareneingangPath = wareneingangPath,
                    matchPath = matchPath,
                    rueckrufPath = rueckrufPath,
                    aktionenPath = aktionenPath,
                    datendienstPath = datendienstPath,
                    wawiDatenPath = wawidatenPath,
                    testCaseAktionenPath = testCaseAktionenPath,
                };
                ExcelSource memorySource = new ExcelSource(_loggerFactory.CreateLogger<ExcelSource>(), cfg, _loginService, () => _einstellungenService);
                // Load fills the in-memory lists; the six import calls then all read this same
                // source, in the order SAP, Warenwirtschaft, Rückruf, Aktionen, Datendienst, WaWi
                // data. ImportDatendienst gets false as its last argument here, whereas the
                // standalone ImportDatendienst method passes true.
                memorySource.Load();

                // nach dem Anlegen aller POCOs werden noch die referenzierten Datensätze angelegt, wenn sie noch nicht existieren
                _importService.ImportSAP(memorySource, true, true, belegPath, dtNow, iLieferposJahr);
                _importService.ImportWarenwirtschaft(memorySource, true, splittWeNaturalrabattPos);
                _importService.ImportRueckruf(memorySource, true, true, rueckrufPath, dtNow, iLieferposJahr);
                _importService.ImportAktionen(memorySource, true, true, aktionenPath);
                _importService.ImportDatendienst(memorySource, true, true, datendienstPath, false);
                _importService.ImportWawiDaten(memorySource, true, true, wawidatenPath);

                // Runs after the six import calls, so its database lookups for references outside
                // the workbook lists happen after those calls, within the same transaction.
                ImportMatching(memorySource);

                // Matching runs in a fixed order: Alphaschein-to-Wareneingang, then
                // Tageslieferschein, Gutschrift and Rechnung, and Evidenz Beleg matching last.
                if (performMatching)
                {
                    _alphascheinService.PerformWareneingangMatching();
                    _tageslieferscheinService.PerformMatching();
                    _gutschriftService.PerformMatching();
                    _rechnungService.PerformMatching();

                    _evidenzService.PerformBelegMatching();
                }

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Einlesen der Daten aus Excel.");

                // Needed because exceptions can arise before BeginTransaction, for example during
                // the document-store preparation; the original exception becomes the inner
                // exception.
                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Einlesen der Daten aus Excel", ex);
            }
        }

        /// <summary>
        /// Imports only a data-service workbook: no channel check, no document-store preparation,
        /// no deletion and no matching, just LoadDatendienst and ImportDatendienst in one
        /// Serializable transaction.
        /// </summary>
        public void ImportDatendienst(string datendienstPfad)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                ExcelSource.Config cfg = new ExcelSource.Config
                {
                    datendienstPath = datendienstPfad
                };
                ExcelSource memorySource = new ExcelSource(_loggerFactory.CreateLogger<ExcelSource>(), cfg, _loginService, () => _einstellungenService);
                memorySource.LoadDatendienst();

                // nach dem Anlegen aller POCOs werden noch die referenzierten Datensätze angelegt, wenn sie noch nicht existieren
                _importService.ImportDatendienst(memorySource, true, true, datendienstPfad, true);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Stops in the debugger, when one is attached, before the error is logged and the
                // transaction rolled back.
                if (Debugger.IsAttached)
                    Debugger.Break();
                _logger.LogError(ex, "Fehler beim Einlesen der Daten aus Excel.");

                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Einlesen der Daten aus Excel", ex);
            }
        }

        /// <summary>
        /// Inserts each match read from the workbook. Each of its three references is kept when
        /// null or when it is in the matching in-memory list; otherwise it is replaced by the
        /// database record with the same key. If no such record exists, an exception ends the loop,
        /// and Import rolls back.
        /// </summary>
        private void ImportMatching(ExcelSource memorySource)
        {
            foreach (var matchPoco in memorySource.AlphascheinMatchPocos)
            {
                // References are replaced on newMatch, the result of Copy, and that object is the
                // one inserted below.
                AlphascheinMatchPoco newMatch = matchPoco.Copy();

                // Alphaschein
                if (newMatch.Alphaschein != null && !memorySource.AlphascheinPocos.Contains(newMatch.Alphaschein))
                {
                    // Looks up a received Alphaschein by Belegnummer and the RekoLieferant of the
                    // workbook's Alphaschein; SingleOrDefault gives null on no hit and throws
                    // InvalidOperationException on more than one.
                    AlphascheinPoco tmp = _alphascheinDao.FindByBelegnummer(newMatch.Alphaschein.Belegnummer,
                        new AlphascheinTyp[] { AlphascheinTyp.Received },
                        new ArchiveNodePoco[] { newMatch.Alphaschein.RekoLieferant }).SingleOrDefault();
                    if (tmp == null)
                    {
                        string fehler = "Für den Match {0} existierte kein Alphaschein im Speicher und auch nicht in der Datenbank.";
                        _logger.LogError(fehler, matchPoco.DataToString());
                        throw new Exception(string.Format(fehler, matchPoco.DataToString()));
                    }
                    else
                    {
                        newMatch.Alphaschein = tmp;
                    }
                }

                // AlphascheinPosition
                if (newMatch.AlphascheinPosition != null && !memorySource.AlphascheinPositionPocos.Contains(newMatch.AlphascheinPosition))
                {
                    // At this point newMatch.Alphaschein is already resolved or null; when null, the
                    // header is looked up by the position's Kopf. A position is chosen by its SAP
                    // position number within that header.
                    AlphascheinPositionPoco tmpPosition = newMatch.AlphascheinPosition.Kopf == null ? null : _alphascheinPositionDao.FindByFKeyKopf(newMatch.Alphaschein ?? _alphascheinDao.FindByBelegnummer(newMatch.AlphascheinPosition.Kopf.Belegnummer,
                         new AlphascheinTyp[] { AlphascheinTyp.Received },
                         new ArchiveNodePoco[] { newMatch.AlphascheinPosition.Kopf.RekoLieferant }).SingleOrDefault(), true)
                        .SingleOrDefault(pos => pos.PosNrSAP == newMatch.AlphascheinPosition.PosNrSAP);
                    // Null covers both a position without Kopf and a header that has no position
                    // with this PosNrSAP; either ends the import with the error below.
                    if (tmpPosition == null)
                    {
                        string fehler = "Für den Match {0} existierte keine AlphascheinPosition im Speicher und auch nicht in der Datenbank.";
                        _logger.LogError(fehler, matchPoco.DataToString());
                        throw new Exception(string.Format(fehler, matchPoco.DataToString()));
                    }
                    else
                    {
                        newMatch.AlphascheinPosition = tmpPosition;
                    }
                }

                // Wareneingang
                if (newMatch.WareneingangPosition != null && !memorySource.WareneingangPositionPocos.Contains(newMatch.WareneingangPosition))
                {
                    // The header is found by the Vorgangsnummer of the position's Kopf and the
                    // position by PosNr within it; two positions with the same PosNr make
                    // SingleOrDefault throw.
                    WareneingangPositionPoco tmpWareneingang = _wareneingangPositionDao.FindByFKeyKopf(_wareneingangDao.FindOneByVorgangsnummer(newMatch.WareneingangPosition.Kopf.Vorgangsnummer), true)
                        .SingleOrDefault(pos => pos.PosNr == newMatch.WareneingangPosition.PosNr);
                    if (tmpWareneingang == null)
                    {
                        string fehler = "Für den Match {0} existierte keine WareneingangPosition im Speicher und auch nicht in der Datenbank.";
                        _logger.LogError(fehler, matchPoco.DataToString());
                        throw new Exception(string.Format(fehler, matchPoco.DataToString()));
                    }
                    else
                    {
                        newMatch.WareneingangPosition = tmpWareneingang;
                    }
                }

                // Reached only after all three references are resolved, giving one Insert per
                // workbook match.
                _alphascheinMatchDao.Insert(newMatch);
            }
        }

        /// <summary>
        /// Writes all Alphaschein headers and positions to workbooks named with the pattern
        /// yyyy-MM-dd_HH_mm_ss. The names are relative, so they resolve against the working
        /// directory. No transaction is opened here, and args is not read.
        /// </summary>
        public void Export(string[] args)
        {
            var belegPath = $"Beleg_Daten_{DateTime.Now:yyyy-MM-dd_HH_mm_ss}.xlsx";
            var wareneingangPath = $"WE_Daten_{DateTime.Now:yyyy-MM-dd_HH_mm_ss}.xlsx";
            var rueckrufPath = $"Rückrufe_{DateTime.Now:yyyy-MM-dd_HH_mm_ss}.xlsx";

            ExcelSource.Config cfg = new ExcelSource.Config
            {
                belegPath = belegPath,
                wareneingangPath = wareneingangPath,
                rueckrufPath = rueckrufPath
            };
            ExcelSource memorySource = new ExcelSource(_loggerFactory.CreateLogger<ExcelSource>(), cfg, _loginService, () => _einstellungenService);

            memorySource.AlphascheinPocos.AddRange(_alphascheinDao.ReadAll(false).ToList());
            memorySource.AlphascheinPositionPocos.AddRange(_alphascheinPositionDao.ReadAll(false).ToList());

            memorySource.Persist();
        }

        /// <summary>
        /// Expects exactly two arguments, type then path; both are checked before the transaction
        /// starts, so a bad argument changes nothing.
        /// </summary>
        public void ImportAlternativen(string[] args)
        {
            // Argumente ---------------------------------------
            if (args.Length != 2)
                throw new ImportException("2 Parameter erforderlich <Typ (Automatisch|Manuell)> <AlternativenPfad>");

            // Enum.Parse is case-sensitive and throws ArgumentException for unknown names outside
            // the try, so that error is not wrapped; a numeric string outside the defined values
            // parses without error, which is why IsDefined follows.
            AktionenAlternativeTyp typ = (AktionenAlternativeTyp)Enum.Parse(typeof(AktionenAlternativeTyp), args[0]);
            if (!Enum.IsDefined(typeof(AktionenAlternativeTyp), typ))
                throw new ImportException($"Typ {args[0]} ist kein gültiger Wert!");

            string alternativenPfad = args[1];
            if (!File.Exists(alternativenPfad))
                throw new ImportException($"<AlternativenPfad> ist nicht vorhanden!");

            try
            {
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                ExcelSource.Config cfg = new ExcelSource.Config
                {
                    alternativenPath = alternativenPfad
                };
                ExcelSource memorySource = new ExcelSource(_logger, cfg, _loginService, () => _einstellungenService);
                // ReadAlternativen fills the source from the file; the import service then stores
                // the entries under the parsed type.
                memorySource.ReadAlternativen();

                // nach dem Anlegen aller POCOs werden noch die referenzierten Datensätze angelegt, wenn sie noch nicht existieren
                _importService.ImportAlternativen(memorySource, typ);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                _logger.LogError(ex, "Fehler beim Einlesen der Daten aus Excel.");

                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Einlesen der Daten aus Excel", ex);
            }
        }

        /// <summary>
        /// Expects three arguments but only reads args[1] as type and args[2] as output path;
        /// args[0] is not read here.
        /// </summary>
        public void ExportAlternativen(string[] args)
        {
            // Argumente ---------------------------------------
            if (args.Length != 3)
                throw new ImportException("Bei <alt> sind 2 Parameter erforderlich <Typ (Automatisch|Manuell)> <AlternativenPfad>");

            AktionenAlternativeTyp typ = (AktionenAlternativeTyp)Enum.Parse(typeof(AktionenAlternativeTyp), args[1]);
            if (!Enum.IsDefined(typeof(AktionenAlternativeTyp), typ))
                throw new ImportException($"Typ {args[1]} ist kein gültiger Wert!");

            string alternativenPfad = args[2];

            try
            {
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                // The cast throws InvalidCastException if the service returns another type, which
                // the catch wraps; the file is written before CommitTransaction, so a write
                // failure rolls back.
                ExcelSource memorySource = (ExcelSource)_importService.ExportAlternativen(null, typ);
                memorySource.WriteAlternativen(alternativenPfad);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                _logger.LogError(ex, "Fehler beim Export der Daten ins Excel.");

                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Export der Daten ins Excel", ex);
            }
        }

        public void ExportFavoriten(string[] args)
        {
            // Reads only args[1] without a length check, so fewer than two arguments throw
            // IndexOutOfRangeException outside the try, unlogged and unwrapped.
            string favoritenPfad = args[1];
            try
            {
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                ExcelSource memorySource = (ExcelSource)_importService.ExportFavoriten(null);
                memorySource.WriteFavoriten(favoritenPfad);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                _logger.LogError(ex, "Fehler beim Export der Daten ins Excel.");

                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Export der Daten ins Excel", ex);
            }
        }

        /// <summary>
        /// Takes no arguments; WriteFavAlt is called without a path.
        /// </summary>
        public void ExportFavAlt()
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                ExcelSource memorySource = (ExcelSource)_importService.ExportFavAlt(null);
                memorySource.WriteFavAlt();

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                _logger.LogError(ex, "Fehler beim Export der Daten ins Excel.");

                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Export der Daten ins Excel", ex);
            }
        }

        /// <summary>
        /// Expects exactly one argument, the path of an existing archive-tree workbook, and checks
        /// both before the transaction; ReadArchiveTree fills the source that
        /// ImportAddDirektlieferanten then processes.
        /// </summary>
        public void ImportAddDirektlieferanten(string[] args)
        {
            // Argumente ---------------------------------------
            if (args.Length != 1)
                throw new ImportException("1 Parameter erforderlich: <Pfad>");

            string archiveTreePath = args[0];
            if (!File.Exists(archiveTreePath))
                throw new ImportException($"Pfad ist nicht vorhanden!");

            try
            {
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                ExcelSource.Config cfg = new ExcelSource.Config
                {
                    ArchiveTreePath = archiveTreePath
                };
                ExcelSource memorySource = new ExcelSource(_logger, cfg, _loginService, () => _einstellungenService);
                memorySource.ReadArchiveTree();

                // nach dem Anlegen aller POCOs werden noch die referenzierten Datensätze angelegt, wenn sie noch nicht existieren
                _importService.ImportAddDirektlieferanten(memorySource);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                _logger.LogError(ex, "Fehler beim Einlesen der Daten aus Excel.");

                if (_txManager.GetCurrentTransaction() != null)
                {
                    _txManager.RollbackTransaction();
                }

                throw new ImportException("Fehler beim Einlesen der Daten aus Excel", ex);
            }
        }
    }
}
