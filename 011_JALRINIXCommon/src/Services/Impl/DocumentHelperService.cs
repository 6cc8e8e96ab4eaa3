/*
 * Stores scanned or in-memory documents in a year-based document store and links them to a Beleg
 * record, reloads them into an observable list for an assignment object, keeps their sort order in
 * the database in step with that list, and exports a supplier's Belege as a ZIP. The ZuordnungsTyp
 * given to the constructor decides how HandleBelegForAddDocument finds or creates the Beleg for
 * the passed poco, and also picks the default lookup in LoadDokumente. LoadDokumente must run
 * before CheckAddDocument, because it stores the list in thisDokumente, which CheckAddDocument
 * then hands to AddDocument and SortDokumente. ExportDokumente groups the matching Belege by
 * Bezeichnung, loads their bytes through BelegToDocuments, gives duplicate names a number, and
 * zips the result. TryParseAndSet is a separate reflection helper that uses no state of this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using ElroZo;
using static ElroZo.DocumentStore;
using QUAVABEX.Collections;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Services;
using Obleza.DB;
using Obleza.DB.DAO;
using IDokumentDao = JALRINIX.Common.Model.DAO.IDokumentDao;
using Microsoft.Extensions.Logging;
using ScanDAL;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Scandokument-Helfer (für ScannerService)
    /// </summary>
    public class DocumentHelperService : IDocumentHelperService
    {
        /// <summary>
        /// Implicit members take the values 0 to 8. Lieferschein shares the value of Alphaschein
        /// and EPharmGh shares the value of Beleg, so they pick the same switch cases. The values
        /// from 1000 up have no case in HandleBelegForAddDocument, which returns null for them, and
        /// for those values LoadDokumente just clears the list.
        /// </summary>
        public enum ZuordnungsTyp
        {
            Alphaschein,
            Agenda,
            Gutschrift,
            Rechnung,
            Tageslieferschein,
            Rueckrufe,
            Evidenz,
            FibuExport,
            Beleg,
            Lieferschein = Alphaschein,
            EPharmGh = Beleg,
            DokumentServer = 1000,
            FileShareRecycling = 1001,
            Rechnungskontrolle = 1002,
            Rechnungskontrolle_Tageslieferschein = 1003,
            Tourenliste = 1004,
        };

        private readonly IDokumentDao _dokumentDao;
        private readonly IDokumentDBInfoDao _dokumentDBInfoDao;
        private readonly IBelegDao _belegDao;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAlphascheinDao _alphascheinDao;
        private readonly ITageslieferscheinDao _tageslieferscheinDao;
        private readonly IGutschriftDao _gutschriftDao;
        private readonly IRechnungDao _rechnungDao;
        /// <summary>
        /// Fixed at construction. It selects the Beleg lookup used when adding documents and the
        /// default type used when loading.
        /// </summary>
        private readonly ZuordnungsTyp _zuordnungsTyp;
        private readonly ILogger _logger;
        private readonly ISystemFileService _systemFileService;
        private readonly IEinstellungenService _einstellungenService;

        /// <summary>
        /// Together with _currentZuordnungsTyp, this records what the last LoadDokumente call
        /// loaded, so that an identical later call can skip the reload.
        /// </summary>
        private BasePoco _currentPoco;
        private ZuordnungsTyp? _currentZuordnungsTyp;
        /// <summary>
        /// Set by LoadDokumente, even when null is passed. CheckAddDocument uses this list to work
        /// out the SortOrder of new items and to re-sort after a move.
        /// </summary>
        private ObservableCollection<DocumentAttached> thisDokumente;

        public DocumentHelperService(IDokumentDao dokumentDao, IDokumentDBInfoDao dokumentDBInfoDao, IBelegDao belegDao, ITransactionManagerSingleDS txManager, ZuordnungsTyp typ,
            IAlphascheinDao alphascheinDao, ITageslieferscheinDao tageslieferscheinDao, IGutschriftDao gutschriftDao, IRechnungDao rechnungDao, ILogger logger, ISystemFileService systemFileService, IEinstellungenService einstellungenService)
        {
            _dokumentDao = dokumentDao;
            _dokumentDBInfoDao = dokumentDBInfoDao;
            _belegDao = belegDao;
            _txManager = txManager;
            _zuordnungsTyp = typ;
            _alphascheinDao = alphascheinDao;
            _tageslieferscheinDao = tageslieferscheinDao;
            _gutschriftDao = gutschriftDao;
            _rechnungDao = rechnungDao;
            _logger = logger;
            _systemFileService = systemFileService;
            _einstellungenService = einstellungenService;

            // Every method below goes through DocumentStoreConnector.Instance, so the singleton
            // has to exist before any store call.
            if (DocumentStoreConnector.Instance == null)
            {
                // Startup: Falls der DocumentStoreConnector nicht durch AIT2Client gestarted wurde, hier starten
                DocumentStoreConnector.Instance = new DocumentStoreConnectorEx();
            }
        }

        public void AddDocumentFromMemoryStream(byte[] data, string docTyp, BasePoco forPoco, bool istEigen, string docName = null)
        {
            // The same timestamp decides the year for both CreateOrUpdateDokDB and AddToStore, so
            // both calls target the same yearly store even if the call runs across a year
            // boundary.
            DateTime now = DateTime.Now;
            // Erstellen des aktuellen Dokumentenstores (falls noch nicht vorhanden
            DocumentStoreConnector.Instance.CreateOrUpdateDokDB(DocumentStoreConnector.Instance, now.Year, _dokumentDBInfoDao);

            // Read outside the transaction. It is needed only when HandleBelegForAddDocument has
            // to create a new Beleg and place it under an archive node.
            var archTreeModel = _einstellungenService.GetArchiveTreeModel();

            // Serializable isolation keeps the find-or-create of the Beleg and the insert of the
            // document row in one isolated unit. On any exception the transaction is rolled back
            // and the exception is rethrown.
            _txManager.BeginTransaction(IsolationLevel.Serializable);
            try
            {
                BelegPoco belegPoco = HandleBelegForAddDocument(forPoco, archTreeModel);
                DBDokumentStoreResult dbDokument = DocumentStore.AddToStore(data, now.Year, _dokumentDBInfoDao);
                // The store reports only the name of the database it wrote to. That name is looked
                // up again to get the DokumentDBInfoNr that the row stores. Unlike AddDocument,
                // this path sets neither Zeitpunkt nor SortOrder.
                var dokPoco = new DokumentPoco
                {
                    DokumentDBInfoNr = _dokumentDBInfoDao.FindOneByName(dbDokument.DokumentDB.Name).DokumentDBInfoNr,
                    DokumentdatenId = dbDokument.DokumentId,
                    Beleg = belegPoco,
                    Name = docName,
                    Typ = docTyp,
                    IstEigen = istEigen
                };
                _dokumentDao.Insert(dokPoco);
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
            // The commit is reached only when the try block finished without an exception.
            _txManager.CommitTransaction();
        }

        /// <summary>
        /// Fügt bereits eingefügte Bilder aus der CollectionChanged-Event-Property erneut einer Collection zu, falls nicht schon vorhanden
        /// </summary>
        /// <param name="e">CollectionChanged-Parameter</param>
        /// <param name="forPoco">Zuordnungsobject aus der DB</param>
        public int CheckAddDocument(NotifyCollectionChangedEventArgs e, BasePoco forPoco)
        {
            // An Add event is passed to AddDocument with the list from the last LoadDokumente
            // call. A Remove event returns the negated count, so removing two items returns -2. A
            // Move event only rewrites SortOrder. Replace and Reset change nothing and return 0.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                return AddDocument(e.NewItems.OfType<DocumentAttached>(), thisDokumente, forPoco);
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                return -RemoveDocument(e);
            }
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                SortDokumente(thisDokumente);
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Fügt bereits eingefügte ScanDokumenten einer bereits bestehenden Collection nachträglich erneut in die DB ein falls noch nicht durchgeführt.
        /// </summary>
        /// <param name="newItems">Elemente die in die Datenbank nachgetragen werden sollen. Die Collection wird normalerweise durch den CollectionChange übergeben</param>
        /// <param name="dokumente">Bereits importierte Dokumente</param>
        /// <param name="forPoco">Zuordnungsobjekt in der Datenbank</param>
        public int AddDocument(IEnumerable<DocumentAttached> newItems, IList<DocumentAttached> dokumente, BasePoco forPoco)
        {
            // Without an assignment object, nothing is stored and the list is not re-sorted.
            if (forPoco == null)
                return 0;

            var archTreeModel = _einstellungenService.GetArchiveTreeModel();

            int added = 0;
            DateTime now = DateTime.Now;

            // Erstellen des aktuellen Dokumentenstores (falls noch nicht vorhanden
            ElroZo.DocumentStoreConnector.Instance.CreateOrUpdateDokDB(DocumentStoreConnector.Instance, now.Year, _dokumentDBInfoDao);

            // Only items whose DBDokument is still null are new. Items that are already persisted
            // are skipped, so raising the same items again does not create duplicates.
            foreach (DocumentAttached addedItem in newItems)
            {
                if (addedItem.DBDokument == null)
                {
                    // Temporäre ScanDatei der KillCmd-List am ClientAliveSystem entziehen
                    ElroZo.DocumentManager.ClientAliveSystem_MarkTemporaryScanWithThread(addedItem.TemporaryReference);

                    // Each item gets its own transaction. If a later item throws, the items before
                    // it stay committed.
                    _txManager.BeginTransaction(IsolationLevel.Serializable);

                    // Falls das übergebene Zuordungsobject schon eine Belegnr hat, muss der Beleg nicht neu angelegt werden, 
                    BelegPoco belegPoco;
                    DokumentPoco dokPoco = null;
                    try
                    {
                        belegPoco = HandleBelegForAddDocument(forPoco, archTreeModel);

                        if (belegPoco != null)
                        {
                            // The high-resolution bytes are stored when present; otherwise
                            // ImageBytes is stored.
                            DBDokumentStoreResult dbDokument = ElroZo.DocumentStore.AddToStore(addedItem.BitmapHighRes ?? addedItem.ImageBytes, now.Year, _dokumentDBInfoDao);
                            dokPoco = new DokumentPoco
                            {
                                DokumentDBInfoNr = _dokumentDBInfoDao.FindOneByName(dbDokument.DokumentDB.Name).DokumentDBInfoNr,
                                DokumentdatenId = dbDokument.DokumentId,
                                Beleg = belegPoco,
                                Typ = addedItem.Typ,
                                Zeitpunkt = now,
                                IstEigen = true,
                                SortOrder = dokumente.IndexOf(addedItem)
                            };

                            // neuen Dokumentendatensatz anlegen
                            _dokumentDao.Insert(dokPoco);
                        }
                    }
                    catch
                    {
                        _txManager.RollbackTransaction();
                        throw;
                    }

                    // A null Beleg means the configured type has no case in
                    // HandleBelegForAddDocument. The transaction is rolled back, the item stays
                    // unpersisted and its temporary scan stays marked, so it is not counted.
                    if (belegPoco == null)
                    {
                        _txManager.RollbackTransaction();
                    }
                    else
                    {
                        _txManager.CommitTransaction();

                        // Temporäre ScanDatei der KillCmd-List ClientAliveSystem wieder zuführen. Hierfür reicht es, wenn die ClientDatei gelöscht wird, da der Server die Datei sowieso beim saveToDatei löscht.
                        ElroZo.DocumentManager.ClientAliveSystem_DeleteTemporaryScanWithThread(addedItem.TemporaryReference);

                        // After the commit, the item is tied to the stored rows. A DBDokument that
                        // is no longer null is what makes later AddDocument calls skip this item.
                        addedItem.TemporaryReference = 0;
                        addedItem.DocumentHelperService = this;
                        addedItem.DBDokument = dokPoco;
                        addedItem.DBBeleg = belegPoco;

                        added++;
                    }
                }
            }
            // Runs even when nothing was added, so every SortOrder in the database ends up
            // matching the current list position.
            SortDokumente(dokumente);
            return added;
        }

        /// <summary>
        /// Agenda, Rueckrufe, Evidenz and FibuExport find the first existing Beleg or insert a new
        /// one. Alphaschein, Gutschrift, Tageslieferschein and Rechnung require exactly one
        /// existing Beleg, and Single throws when there are zero or several. Beleg reloads the
        /// passed Beleg by key. Any other type returns null. The casts throw InvalidCastException
        /// when forPoco does not match the configured type.
        /// </summary>
        private BelegPoco HandleBelegForAddDocument(BasePoco forPoco, ArchiveTreeModel treeModel)
        {
            BelegPoco belegPoco;
            switch (_zuordnungsTyp)
            {
                case ZuordnungsTyp.Agenda:
                    var agendaPoco = (AgendaPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyAgenda(agendaPoco).FirstOrDefault();
                    if (belegPoco == null)
                    {
                        // The new Beleg points to its Agenda through a key-only poco. It is filed
                        // under the one archive node with the Agenda system GUID; Single throws if
                        // no node or more than one node has that GUID.
                        belegPoco = new BelegPoco
                        {
                            Bezeichnung = agendaPoco.Aufgabe,
                            Belegdatum = agendaPoco.Datum,
                            Agenda = new AgendaPoco {Id = agendaPoco.Id, IsKeyOnly = true},
                            ArchiveNode = treeModel.AllNodes.Single(a => a.SystemGuid == ArchiveTreeService.AgendaGuid)
                        };
                        _belegDao.Insert(belegPoco);
                    }

                    break;
                case ZuordnungsTyp.Alphaschein:
                    var alphaPoco = (AlphascheinPoco)forPoco;

                    belegPoco = _belegDao.FindByFKeyAlphaschein(alphaPoco).Single();
                    break;
                case ZuordnungsTyp.Gutschrift:
                    var gutPoco = (GutschriftPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyGutschrift(gutPoco).Single();
                    break;
                case ZuordnungsTyp.Tageslieferschein:
                    var tlsPoco = (TageslieferscheinPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyTageslieferschein(tlsPoco).Single();
                    break;
                case ZuordnungsTyp.Rechnung:
                    var rechnungPoco = (RechnungPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyRechnung(rechnungPoco).Single();
                    break;
                case ZuordnungsTyp.Rueckrufe:
                    var rueckruf = (RueckrufPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyRueckruf(rueckruf).FirstOrDefault();
                    if (belegPoco == null)
                    {
                        belegPoco = new BelegPoco
                        {
                            Bezeichnung = rueckruf.Artikel + " " + rueckruf.Grund,
                            Belegdatum = rueckruf.DatumVon ?? DateTime.Today,
                            Rueckruf = new RueckrufPoco{ Id= rueckruf.Id, IsKeyOnly = true },
                            ArchiveNode = treeModel.AllNodes.Single(a => a.SystemGuid == ArchiveTreeService.RueckrufGuid)
                        };
                        _belegDao.Insert(belegPoco);
                    }

                    break;
                case ZuordnungsTyp.Evidenz:
                    var evidenzPoco = (EvidenzPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyEvidenz(evidenzPoco).FirstOrDefault();
                    if (belegPoco == null)
                    {
                        belegPoco = new BelegPoco
                        {
                            Bezeichnung = $"{evidenzPoco.Art} {evidenzPoco.Bemerkung}",
                            Belegdatum = evidenzPoco.Datum,
                            Evidenz = new EvidenzPoco{ Id= evidenzPoco.Id, IsKeyOnly = true },
                            ArchiveNode = treeModel.GetRekoChildForType(evidenzPoco.RekoLieferant, ArchiveNodeTyp.Evidenz)
                        };
                        _belegDao.Insert(belegPoco);
                    }
                    break;
                case ZuordnungsTyp.FibuExport:
                    var fibuExportPoco = (FibuExportPoco)forPoco;
                    belegPoco = _belegDao.FindByFKeyFibuExport(fibuExportPoco).FirstOrDefault();
                    if (belegPoco == null)
                    {
                        belegPoco = new BelegPoco
                        {
                            Bezeichnung = $"{fibuExportPoco.Nummer} {fibuExportPoco.Id}",
                            Belegdatum = DateTime.Today,
                            FibuExport = new FibuExportPoco{ Id= fibuExportPoco.Id, IsKeyOnly = true },
                            ArchiveNode = treeModel.AllNodes.Single(a => a.SystemGuid == ArchiveTreeService.FibuExportGuid)
                        };
                        _belegDao.Insert(belegPoco);
                    }
                    break;
                case ZuordnungsTyp.Beleg:
                    BelegPoco barr = (BelegPoco)forPoco;
                    // The Beleg is re-read from the database by key, so the object linked to the
                    // new document is the stored record, not the passed instance.
                    belegPoco = _belegDao.FindOneByKey(barr);
                    break;
                default:
                    return null;
            }
            return belegPoco;
        }

        private int RemoveDocument(NotifyCollectionChangedEventArgs e)
        {
            int removed = 0;
            // Each removed DocumentAttached goes through DeleteDokumentMetadaten, which can also
            // delete the Beleg. The returned count includes every DocumentAttached in OldItems.
            foreach (DocumentAttached removedItem in e.OldItems.OfType<DocumentAttached>())
            {
                DeleteDokumentMetadaten(removedItem);
                removed++;
            }
            return removed;
        }

        /// <summary>
        /// Builds one DocumentAttached per document row of the Beleg. All of them share
        /// baseFilename as their Filename, which GetFilesWithPath later uses to number duplicates.
        /// </summary>
        private List<DocumentAttached> BelegToDocuments(BelegPoco beleg, string baseFilename = null)
        {
            var result = new List<DocumentAttached>();

            if (beleg.Gutschrift != null)
            {
                // The eager reload replaces the reference on the passed Beleg itself, so every
                // document created below sees the fully loaded Gutschrift or Tageslieferschein.
                beleg.Gutschrift = _gutschriftDao.FindOneByKey(beleg.Gutschrift, true);
            }
            else if (beleg.Tageslieferschein != null)
            {
                beleg.Tageslieferschein = _tageslieferscheinDao.FindOneByKey(beleg.Tageslieferschein, true);
            }

            foreach (DokumentPoco dokumentPoco in _dokumentDao.FindByFKeyBeleg(beleg, true))
            {
                DocumentAttached dokument = new DocumentAttached(this)
                {
                    DBBeleg = beleg,
                    Filename = baseFilename,
                    DBDokument = dokumentPoco
                };

                // Alle abhängigen Dokumentendaten über die dbdokument informationen einlesen
                if (dokument.DBDokument.DokumentDBInfoNr != null && dokument.DBDokument.DokumentdatenId != null)
                {
                    var dbInfo = _dokumentDBInfoDao.FindOneByKey(new DokumentDBInfoPoco
                    {
                        DokumentDBInfoNr = dokument.DBDokument.DokumentDBInfoNr.Value
                    });
                    dokument.BitmapHighRes = ElroZo.DocumentStore.GetFromStore(dbInfo, dokument.DBDokument.DokumentdatenId.Value);
                }

                dokument.Typ = dokument.DBDokument.Typ;
                dokument.Rotation = dokument.DBDokument.Rotation;

                if (dokument.IsBinaryFile())
                {
                    // The thumbnail and low-resolution images are cleared, so callers get only the
                    // full-resolution bytes, in ImageBytes.
                    dokument.ImageBytes = dokument.BitmapHighRes;
                    dokument.BitmapThumb = null;
                    dokument.BitmapLowRes = null;
                }
                else
                {
                    dokument.ImageBytes = dokument.BitmapHighRes;
                    dokument.BitmapThumb = null;
                    dokument.BitmapLowRes = null;
                }

                result.Add(dokument);
            }
            return result;
        }

        /// <summary>
        /// Lädt Dokumente die zu einem Zuordnungsobject in der DB vorhanden sind
        /// </summary>
        /// <param name="dokumente">Lister der geladenen Dokumente.</param>
        /// <param name="forPoco">Zuordnungsobject aus der DB</param>
        /// <param name="overrideType">Zuordnungstyp der für das Laden verwendet werden soll. Falls der Parameter nicht angegeben ist, wird der Standardwert benutzt.</param>
        public void LoadDokumente(ObservableCollection<DocumentAttached> dokumente, BasePoco forPoco, ZuordnungsTyp? overrideType = null)
        {
            // Passes freshload as false, so an unchanged request can be answered from the current
            // list without querying the store.
            LoadDokumente(dokumente, forPoco, false, overrideType);
        }

        /// <summary>
        /// Each case derives a base file name and the matching Belege; for example, an Alphaschein
        /// with Belegnummer 123 gives "Alphaschein_123". Types without a case clear the list and
        /// return without updating _currentPoco or _currentZuordnungsTyp.
        /// </summary>
        public void LoadDokumente(ObservableCollection<DocumentAttached> dokumente, BasePoco forPoco, bool freshload, ZuordnungsTyp? overrideType = null)
        {
            thisDokumente = dokumente;
            if (!overrideType.HasValue)
                overrideType = _zuordnungsTyp;

            _logger.LogDebug($"LoadDokumente: OverrideType: {overrideType}; forPoco: {forPoco}; Freshload: {freshload};");

            if (dokumente != null)
            {
                if (forPoco != null)
                {
                    ICollection<BelegPoco> belegPoco = null;
                    string baseFilename = null;
                    switch (overrideType)
                    {
                        case ZuordnungsTyp.Alphaschein:
                            {
                                var alphaPoco = forPoco as AlphascheinPoco;
                                baseFilename = "Alphaschein_" + alphaPoco?.Belegnummer;
                                belegPoco = _belegDao.FindByFKeyAlphaschein(alphaPoco);
                                break;
                            }
                        case ZuordnungsTyp.Agenda:
                            {
                                var agendaPoco = forPoco as AgendaPoco;
                                baseFilename = $"Agenda_{agendaPoco?.Id}";
                                belegPoco = _belegDao.FindByFKeyAgenda(agendaPoco);
                                break;
                            }
                        case ZuordnungsTyp.Gutschrift:
                            {
                                var gutPoco = forPoco as GutschriftPoco;

                                // For Gutschrift types not listed here, baseFilename stays null,
                                // and GetCleanFilename below is given null.
                                switch (gutPoco.Typ)
                                {
                                    case GutschriftTyp.GutschriftReceived:
                                    case GutschriftTyp.GutschriftInvoicePosition:
                                    case GutschriftTyp.GutschriftManual:
                                        baseFilename = "Gutschrift_" + gutPoco?.Belegnummer;
                                        break;
                                    case GutschriftTyp.LastschriftReceived:
                                    case GutschriftTyp.LastschriftInvoicePosition:
                                    case GutschriftTyp.LastschriftManual:
                                        baseFilename = "Lastschrift_" + gutPoco?.Belegnummer;
                                        break;
                                }

                                belegPoco = _belegDao.FindByFKeyGutschrift(gutPoco);
                                break;
                            }
                        case ZuordnungsTyp.Tageslieferschein:
                            {
                                var tlsPoco = forPoco as TageslieferscheinPoco;
                                switch (tlsPoco?.Typ)
                                {
                                    case TageslieferscheinTyp.Received:
                                    case TageslieferscheinTyp.Manual:
                                        baseFilename = "Tageslieferschein_" + tlsPoco.Belegnummer;
                                        break;
                                    // An invoiced Tageslieferschein is exported and named with the
                                    // "Rechnung_" prefix.
                                    case TageslieferscheinTyp.Invoiced:
                                        baseFilename = "Rechnung_" + tlsPoco.Belegnummer;
                                        break;
                                    case TageslieferscheinTyp.Expected:
                                        baseFilename = "Erwarteter_Tageslieferschein_" + tlsPoco.Belegnummer;
                                        break;
                                    default:
                                        baseFilename = "Tageslieferschein_" + tlsPoco?.Belegnummer;
                                        break;
                                }

                                belegPoco = _belegDao.FindByFKeyTageslieferschein(tlsPoco);
                                break;
                            }
                        case ZuordnungsTyp.Rechnung:
                            {
                                var rechnungPoco = forPoco as RechnungPoco;

                                switch (rechnungPoco?.Typ)
                                {
                                    case RechnungTyp.Expected:
                                        baseFilename = "Erwartete_Rechnung_" + rechnungPoco.Belegnummer;
                                        break;

                                    case RechnungTyp.Invoiced:
                                    case RechnungTyp.Manual:

                                        baseFilename = "Rechnung_" + rechnungPoco.Belegnummer;
                                        break;

                                    default:
                                        baseFilename = "Rechnung_" + rechnungPoco?.Belegnummer;
                                        break;
                                }

                                belegPoco = _belegDao.FindByFKeyRechnung(rechnungPoco);
                            }
                            break;
                        case ZuordnungsTyp.Rueckrufe:
                            {
                                var rueckruf = forPoco as RueckrufPoco;
                                baseFilename = $"Rueckruf_{rueckruf?.Id}";
                                belegPoco = _belegDao.FindByFKeyRueckruf(rueckruf);
                                break;
                            }
                        case ZuordnungsTyp.Evidenz:
                            {
                                var evidenzPoco = forPoco as EvidenzPoco;
                                baseFilename = $"Evidenz_{evidenzPoco?.Id}";
                                belegPoco = _belegDao.FindByFKeyEvidenz(evidenzPoco);
                                break;
                            }
                        case ZuordnungsTyp.FibuExport:
                            {
                                var fibuExportPoco = forPoco as FibuExportPoco;
                                baseFilename = $"FibuExport_{fibuExportPoco?.Id}";
                                belegPoco = _belegDao.FindByFKeyFibuExport(fibuExportPoco);
                                break;
                            }
                        case ZuordnungsTyp.Beleg:
                            {
                                var beleg = forPoco as BelegPoco;
                                baseFilename = $"Beleg_{beleg?.Id}";
                                // The key lookup returns the passed Beleg as a one-element
                                // collection, so the code below can treat it like the other cases.
                                belegPoco = _belegDao.FindByKey(new[] { beleg }, true);
                                break;
                            }
                        default:
                            dokumente.Clear();
                            return;
                    }

                    // Fill Object of Backgroud Image and Documentlist
                    if (!freshload && overrideType == _currentZuordnungsTyp && forPoco.EqualsKey(_currentPoco) && belegPoco?.Count == dokumente.Count)
                    {
                        _logger.LogDebug("LoadDokumente: Neu Laden der Optimierung durchgeführt");
                        return;
                    }

                    dokumente.Clear();

                    if (belegPoco != null)
                    {
                        baseFilename = Helper.GetCleanFilename(baseFilename, "leer", "_");
                        // Documents from all found Belege are flattened into one sequence and
                        // ordered by their stored SortOrder.
                        var found = belegPoco.SelectMany(dokZuo => BelegToDocuments(dokZuo, baseFilename)).Where(dok => dok != null).OrderBy(dok => dok.DBDokument.SortOrder);
                        // The added items already carry DBDokument. If CheckAddDocument receives
                        // them through CollectionChanged, AddDocument skips them.
                        dokumente.AddRange(found);
                    }

                    // Records the request so that the next identical call can take the early
                    // return above.
                    _currentPoco = forPoco;
                    _currentZuordnungsTyp = overrideType;
                }
                else
                {
                    // With no assignment object, the list is emptied and the stored poco is
                    // cleared, while the type is still recorded.
                    dokumente.Clear();
                    _currentPoco = null;
                    _currentZuordnungsTyp = overrideType;
                }
            }
        }

        /// <summary>
        /// Overwrites the stored bytes with the current ImageBytes and leaves the metadata row
        /// unchanged. Nothing happens if the row lacks a store database number or data id.
        /// </summary>
        public void UpdateDokument(DocumentAttached dokument)
        {
            var dokPoco = dokument.DBDokument;
            if (dokPoco.DokumentDBInfoNr != null && dokPoco.DokumentdatenId != null)
            {
                var dbInfo = _dokumentDBInfoDao.FindOneByKey(new DokumentDBInfoPoco
                {
                    DokumentDBInfoNr = dokPoco.DokumentDBInfoNr.Value
                });
                ElroZo.DocumentStore.UpdateInStore(dbInfo, dokPoco.DokumentdatenId.Value, dokument.ImageBytes);
            }
        }

        /// <summary>
        /// Persists only the row's metadata, such as SortOrder or Rotation. Stored bytes are
        /// written only by UpdateDokument.
        /// </summary>
        public void UpdateDokumentMetadaten(DocumentAttached dokument)
        {
            var dokPoco = dokument.DBDokument;
            _dokumentDao.Update(dokPoco);
        }

        /// <summary>
        /// Only database rows are deleted here; this method does not touch the bytes in the
        /// document store.
        /// </summary>
        public void DeleteDokumentMetadaten(DocumentAttached dokument)
        {
            DocumentAttached removeDocument = dokument;
            _dokumentDao.Delete(removeDocument.DBDokument);
            // The Beleg is deleted together with its last remaining document, including Belege
            // that were found rather than created.
            if (!_dokumentDao.FindByFKeyBeleg(removeDocument.DBBeleg, true).Any())
                _belegDao.Delete(removeDocument.DBBeleg);
        }

        /// <summary>
        /// Sets each document's SortOrder to its list position and updates only the rows that
        /// differ. For example, [A with 2, B with 0] becomes A 0 and B 1, which takes two updates.
        /// All updates commit or roll back together.
        /// </summary>
        private void SortDokumente(IList<DocumentAttached> dokumentList)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                foreach (var (doc, i) in dokumentList.WithIndex())
                {
                    if (doc.DBDokument.SortOrder != i)
                    {
                        doc.DBDokument.SortOrder = i;
                        _dokumentDao.Update(doc.DBDokument);
                    }
                }

                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();

                throw;
            }
        }

        #region #### Rekonow Lieferant ####

        /// <summary>
        /// Exportiert die Dokumente des Rekonow-Lieferanten, die im angebenen Zeitrahmen erstellt wurden, und fügt sie mit
        /// Unterordnern strukturiert in eine Zip-Datei.
        /// </summary>
        /// <param name="treeModel"></param>
        /// <param name="rekoLieferant">Rekonow-Lieferant, in dem die Belege gesucht werden.</param>
        /// <param name="typ">Typ der gesuchten Belege</param>
        /// <param name="von">Beginn des Suchzeitraum</param>
        /// <param name="bis">Ende des Suchzeitraums</param>
        /// <param name="exportPfad">Speicherpfad für die Zip-Datei</param>
        /// <param name="cancellationToken">Cancellation-Token, falls ausgeführter Task abgebrochen werden soll.</param>
        /// <param name="updateProgress"></param>
        public bool ExportDokumente(ArchiveTreeModel treeModel, ArchiveNodePoco rekoLieferant, RechnungskontrolleTab typ, DateTime von, DateTime bis, string exportPfad, CancellationToken cancellationToken, Action<string> updateProgress)
        {
            // The old export file is deleted first, so when the method returns false later, no
            // file is left at exportPfad.
            if (File.Exists(exportPfad))
            {
                File.Delete(exportPfad);
            }

            // Returns false when the supplier has no entry in the tree model. The entry maps each
            // ArchiveNodeTyp to that supplier's node.
            if (!treeModel.RekoLiefNodes.TryGetValue(rekoLieferant, out var lieferant))
            {
                return false;
            }

            updateProgress("Suche Belege in der Datenbank...");

            // The key-equality comparer makes archive nodes from different loads match by key
            // rather than by reference.
            var filterArchiveNode = new HashSet<ArchiveNodePoco>(ArchiveNodePoco.KeyEqComparer);
            switch (typ)
            {
                case RechnungskontrolleTab.Alphascheine:
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Lieferschein]);
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Suchtgift]);
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Gift]);
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Alkohol]);
                    break;

                case RechnungskontrolleTab.Tageslieferscheine:
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.SammelLieferschein]);
                    break;

                case RechnungskontrolleTab.Gutschriften:
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Gutschrift]);
                    break;

                case RechnungskontrolleTab.Lastschriften:
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Lastschrift]);
                    break;

                case RechnungskontrolleTab.Rechnungen:
                    filterArchiveNode.Add(lieferant[ArchiveNodeTyp.Rechnung]);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(typ), typ, null);
            }

            // All Belege are loaded eagerly and then filtered in memory. Both ends of the date
            // range are inclusive and deleted Belege are excluded. The Bezeichnung becomes the
            // group key and the base file name of its documents.
            var archivBelege = _belegDao
                .ReadAllEager() // ReadAll weil die join-Deserialisierung nicht funktioniert
                .Where(b => filterArchiveNode.Contains(b.ArchiveNode) && b.Belegdatum >= von && b.Belegdatum <= bis && !b.IsDeleted)
                .GroupBy(b => b.Bezeichnung)
                .ToDictionary(b => b.Key, b => b.ToList());

            if (!archivBelege.Any())
            {
                return false;
            }

            updateProgress("Lese Belege aus der Datenbank...");

            var files = new Dictionary<string, List<DocumentAttached>>();

            foreach (var zuo in archivBelege)
            {
                // Cancellation is checked once per Bezeichnung group. On cancel, the method
                // returns false without writing a file.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var added = zuo.Value
                               .SelectMany(dokZuo => BelegToDocuments(dokZuo, zuo.Key))
                               .Where(dok => dok != null)
                               .OrderBy(dok => dok.DBDokument.SortOrder);

                // Documents with empty byte content are left out of the archive.
                files.Add(zuo.Key, added.Where(x => x.ImageBytes.Length > 0).ToList());
            }

            updateProgress("Erstelle ZIP-Archiv...");

            var archive = GetBelegZipArchive(files);
            // A null archive means that no documents remained, so no file is created.
            if (archive.zip == null)
            {
                return false;
            }

            // CreateFile receives the name and folder separately, and its result is returned as
            // the export result.
            var pathName = Path.GetFileName(exportPfad);
            var folder = Path.GetDirectoryName(exportPfad);
            return _systemFileService.CreateFile(pathName, folder, archive.zip);
        }

        private static string GetFileName(DocumentAttached file, int? sameFilenameIdx)
        {
            // For example, Filename "R_1", index 2 and extension "pdf" give "R_1(2).pdf"; a null
            // index gives "R_1.pdf".
            string index = sameFilenameIdx is null ? "" : $"({sameFilenameIdx.Value})";
            return file.Filename + index + "." + file.GetFileExtension();
        }

        /// <summary>
        /// Hilfsfunktion für GetBelegZipArchive, erstellt für Dateien mit den selben Namens einen eindeutigen Dateinamen
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private static Dictionary<string, List<(DocumentAttached da, string zipPath)>> GetFilesWithPath(Dictionary<string, List<DocumentAttached>> files)
        {
            // The file names are unique across all groups because the grouping spans every folder.
            // Entries are keyed by DocumentAttached instance, so the same instance appearing twice
            // would make Add throw.
            var result = new Dictionary<string, List<(DocumentAttached, string)>>();

            // Erstelle die Dateinamen
            var fileNames = new Dictionary<DocumentAttached, string>();
            foreach (var g in files.Values.SelectMany(x => x).GroupBy(f => f.Filename))
            {
                // When several documents share a name, they are numbered from 1 in sequence order.
                // For example, three documents named "R_1" become R_1(1), R_1(2) and R_1(3), each
                // with its own extension.
                if (g.Skip(1).Any())
                {
                    foreach (var (f, i) in g.WithIndex())
                    {
                        fileNames.Add(f, GetFileName(f, i + 1));
                    }
                }
                else
                {
                    fileNames.Add(g.Single(), GetFileName(g.Single(), null));
                }
            }

            foreach (var pair in files)
            {
                result[pair.Key] = pair.Value.Select(da => (da, fileNames[da])).ToList();
            }

            return result;
        }

        /// <summary>
        /// Fügt die übergebenen Dateien in eine Dateien einen Dateibaum und stellt diesen als ZIP-Datei per byte-Array zur Verfügung
        /// </summary>
        /// <param name="files">Dateien als List, sortiert nach Ordnernamen</param>
        /// <returns>Datei im memory als byte-Array und die ausgelesenen ScanDokumente</returns>
        private static (byte[] zip, Dictionary<string, List<(DocumentAttached dok, string pfad)>>) GetBelegZipArchive(Dictionary<string, List<DocumentAttached>> files)
        {
            // Names are generated before the empty check, so the name mapping is returned even
            // when no archive is built.
            var filesWithPath = GetFilesWithPath(files);

            if (!files.Any() || files.Values.Sum(x => x.Count) == 0)
            {
                return (null, filesWithPath);
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // leaveOpen keeps memoryStream usable after the ZipArchive is disposed. Disposing
                // it writes the central directory, which is why ToArray runs only after this
                // block.
                using (ZipArchive zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // Entries are written in order of their generated names. Each name is a file
                    // name only, so every entry sits at the root of the archive.
                    foreach (var file in filesWithPath.Values.SelectMany(x => x).OrderBy(x => x.zipPath))
                    {
                        Stream zipEntryStream = zip.CreateEntry(file.zipPath, CompressionLevel.Optimal).Open();
                        zipEntryStream.Write(file.da.ImageBytes, 0, file.da.ImageBytes.Length);
                        zipEntryStream.Close();
                    }
                }

                return (memoryStream.ToArray(), filesWithPath);
            }
        }

        #endregion


        /// <summary>
        /// Konvertiert den übergebenen Wert mit Hilfe der Convert.ChangeType-Methode und setzt den Property-Wert. Dieser musss ein string sein.
        /// </summary>
        /// <param name="propertyPath">Propertypfad für (zu ersetzende Datei). Pfad zum finden des rootProperty.</param>
        /// <param name="text">Wert, die gesetzt werden soll.</param>
        /// <param name="rootObj">Objekt, dessen Property via Rootproperty-Pfad gesetzt werden soll. Bspw : "Model.GetribeneVerkaufteKiloProStueck[12].Wert"</param>
        /// <param name="logger">Falls Objektinstanze gesetzt wird, wird der Wert auch geloggt</param>
        /// <returns>Gibt an ob der Wert gesetzt werden konnte (bis auf die Conversion).</returns>
        public bool? TryParseAndSet(string propertyPath, string text, object rootObj, ILogger logger)
        {
            try
            {
                // Blank input returns null, which means nothing was attempted, as opposed to false
                // for a failure.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                text = text.Trim();
                var pathObj = rootObj;
                PropertyInfo property = null;
                // Each dot-separated segment is looked up on the runtime type of the current
                // object. All segments except the last are read to reach the next object, and the
                // last one names the property that is set on pathObj. A null intermediate value
                // throws in GetType, which is caught and returns false.
                foreach (var (propName, isLastProp) in propertyPath.Split('.').WithIsLast())
                {
                    property = pathObj.GetType().GetProperty(propName);
                    if (property == null)
                    {
                        throw new NotSupportedException($"Property {propName} of property Path {propertyPath} on {rootObj.GetType()} was not found.");
                    }

                    if (!isLastProp)
                    {
                        pathObj = property.GetValue(pathObj);
                    }
                }

                // Unwrapping Nullable lets a decimal? property convert the text as a plain
                // decimal.
                Type tProp = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (tProp == typeof(decimal) || tProp == typeof(decimal?) || tProp == typeof(float) || tProp == typeof(float?) || tProp == typeof(double) || tProp == typeof(double?))
                {
                    text = text.Replace(" ", ""); //Leerzeichen raus
                    var idxLastPoint = text.LastIndexOf(".", StringComparison.Ordinal);
                    if (idxLastPoint != -1)
                    {
                        // A last dot followed by one or two digits is taken as a decimal point.
                        // All commas become dots, then that last dot becomes a comma: "1,234.56"
                        // becomes "1.234.56" and then "1.234,56", and "12.5" becomes "12,5".
                        // "1.234" has three digits after the dot and is left unchanged.
                        if (idxLastPoint == text.Length - 3 || idxLastPoint == text.Length - 2)
                        {
                            // bei englisch formatierten werten 0.00 oder 0.0 wird der Punkt durch Komma ersetzt.
                            text = text.Replace(",", ".");
                            text = text.Substring(0, idxLastPoint) + "," + text.Substring(idxLastPoint + 1);
                        }
                    }
                }

                if (tProp == typeof(sbyte) || tProp == typeof(sbyte?) || tProp == typeof(byte) || tProp == typeof(byte?) ||
                    tProp == typeof(short) || tProp == typeof(short?) || tProp == typeof(ushort) || tProp == typeof(ushort?) ||
                    tProp == typeof(int) || tProp == typeof(int?) || tProp == typeof(uint) || tProp == typeof(uint?) ||
                    tProp == typeof(long) || tProp == typeof(long?) || tProp == typeof(ulong) || tProp == typeof(ulong?))
                {
                    // Removes digit-group spaces before parsing integers, so "1 000" becomes
                    // "1000".
                    text = text.Replace(" ", ""); //Leerzeichen raus
                }

                // Convert.ChangeType parses with the current culture. Bad text throws
                // FormatException, an out-of-range value throws OverflowException, and a target
                // type that cannot be converted throws another exception.
                object converted = Convert.ChangeType(text, tProp);
                property.SetValue(pathObj, converted);
                return true; // Erfolgreich einsetzen
            }
            catch (Exception e)
            {
                // Parse and range errors are logged as warnings and all other errors as errors.
                // The logged text is the value after trimming and reformatting.
                var logLevel = e is FormatException || e is OverflowException ? LogLevel.Warning : LogLevel.Error;
                logger?.Log(logLevel, e, "Fehler bei ExecuteGetSelection für Parameter " + propertyPath + " mit Wert '" + text + "'.");
                return false;
            }
        }

    }
}
