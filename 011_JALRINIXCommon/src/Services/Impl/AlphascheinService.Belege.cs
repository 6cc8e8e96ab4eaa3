/*
 * Collects, creates, updates and deletes delivery-note records (Alphaschein) and the follow-up
 * documents linked to them through Tageslieferschein matches. All writes run inside a
 * RepeatableRead transaction on _txManager, which is committed at the end or rolled back and
 * rethrown on any exception. FindNachfolger sorts the linked follow-up headers into two sets, and
 * both FindZusammenhaengendeBelegeFreigabeAufheben and FillBelegkette build on it to gather whole
 * document chains for collective release or its reversal. The split validators check stored state
 * and throw UserFriendlyErrorException before a split part may be changed or deleted.
 */
using ElroZo;
using QUAVABEX.DataModel;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Contracts.ERP;
using JALRINIX.Contracts.SyncService;
using JALRINIX.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ScanDAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {
        public (ISet<AlphascheinPoco> alphaScheine, ISet<TageslieferscheinPoco> tageslieferscheine, ISet<RechnungPoco> rechnungen, ISet<TageslieferscheinPoco> tagesLiFoundInWA)
            FindZusammenhaengendeBelegeFreigabeAufheben(ICollection<AlphascheinPoco> alphascheine, bool includePositionen = false)
        {
            // The input is first widened to every key that shares a collective release with it, so
            // the whole group is undone together rather than single notes.
            var fk = _alphascheinDao.FindKeysSammelfreigabe(alphascheine);
            // With includePositionen the notes are loaded eagerly with their positions, otherwise
            // only the headers are loaded.
            var toFreigabeAufheben = includePositionen ? _alphascheinDao.FindEager(fk, erwartetePosInsertAt) : _alphascheinDao.FindByKey(fk, true);
            // Item1 holds the follow-up headers found as expected or received; only those already
            // released (FreigegebenAm set) need to be undone.
            var tageslieferscheine = FindNachfolger(toFreigabeAufheben).Item1
                .Select(r => includePositionen ? _tageslieferscheinDao.FindEager(r) : _tageslieferscheinDao.FindOneByKey(r, true))
                .Where(r => r.FreigegebenAm.HasValue)
                .ToList();
            // Item2 holds the follow-ups classed as invoices; they are loaded as Tageslieferschein
            // records and then handled through the IRechnungPoco interface.
            var indiRechnungen = FindNachfolger(toFreigabeAufheben).Item2
                .Select(r => includePositionen ? _tageslieferscheinDao.FindEager(r) : _tageslieferscheinDao.FindOneByKey(r, true))
                .Where(r => r.FreigegebenAm.HasValue)
                .Cast<IRechnungPoco>()
                .ToList();
            // The chain continues through the delivery-note and invoice services, which return
            // further daily notes, invoices and released follow-ups of their own.
            var (tlSet, rSet, stgSet) = _tageslieferscheinService.Value.FindZusammenhaengendeBelegeFreigabeAufheben(tageslieferscheine, includePositionen);
            var (rSet2, stgSet2) = _rechnungService.Value.FindZusammenhaengendeBelegeFreigabeAufheben(indiRechnungen, includePositionen);
            // Invoices from both branches are merged, and the HashSet with KeyEqComparer below
            // drops any invoice that both branches reached.
            var rSetComplete = rSet2.Concat(rSet);
            // Follow-ups from both services and the directly found individual invoices end up in
            // the fourth returned set, deduplicated by key.
            var tlStgRSetComplete = stgSet.Concat(stgSet2).Concat<IRechnungPoco>(indiRechnungen);
            return (
                       new HashSet<AlphascheinPoco>(toFreigabeAufheben, AlphascheinPoco.KeyEqComparer),
                       tlSet,
                       new HashSet<RechnungPoco>(rSetComplete, RechnungPoco.KeyEqComparer),
                       new HashSet<TageslieferscheinPoco>(tlStgRSetComplete.Cast<TageslieferscheinPoco>(), TageslieferscheinPoco.KeyEqComparer));
        }

        /// <summary>
        /// Runs only for notes of type Expected; for them, any attached documents are uploaded
        /// again and their metadata is then removed.
        /// </summary>
        private void ReQueueDocumentsForExpectedAlphaschein(AlphascheinPoco alphaschein)
        {
            if (alphaschein.Typ != AlphascheinTyp.Expected)
                return;
            var documents = new System.Collections.ObjectModel.ObservableCollection<DocumentAttached>();
            _documentHelperService.LoadDokumente(documents, alphaschein, DocumentHelperService.ZuordnungsTyp.Alphaschein);
            // With no documents, no connection is opened.
            if (!documents.Any())
                return;
            // A single connection is opened once and shared by every upload in the loop.
            using (var conn = new SqlConnection(DocumentManagerConnector.ConnStr))
            {
                conn.Open();
                foreach (var doc in documents)
                {
                    // The upload runs before the metadata delete, so if UploadImage throws, the
                    // loop stops and that document's metadata is still in place.
                    ScanDataAccess.UploadImage(doc, conn, 1, -1L, -50000);
                    _documentHelperService.DeleteDokumentMetadaten(doc);
                }
            }
        }

        public AlphascheinPoco CreateLieferscheinForBeleg(BelegPoco beleg)
        {
            try
            {
                // Insert and HandleReceivedAlphaschein run in the same transaction, so a failure
                // in either one rolls back both.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                // Nullable document values fall back to their defaults, 0 or false, and the
                // supplier reko node is the parent of the document's archive node.
                var alphaschein = new AlphascheinPoco
                {
                    Typ = AlphascheinTyp.Manual,
                    Belegdatum = beleg.Belegdatum,
                    Pos = beleg.AnzahlPositionen.GetValueOrDefault(),
                    Menge = beleg.BelegMenge.GetValueOrDefault(),
                    Wert = beleg.BelegWert.GetValueOrDefault(),
                    WertRechnung = beleg.BelegWertRechnung.GetValueOrDefault(),
                    Belegnummer = beleg.Bezeichnung,
                    FreigabeBemerkung = beleg.Bemerkung,
                    RekoLieferant = beleg.ArchiveNode.Parent,
                    LieferscheinIstRechnung = beleg.BelegFakturiert.GetValueOrDefault()
                };
                _alphascheinDao.Insert(alphaschein);
                _tageslieferscheinService.Value.HandleReceivedAlphaschein(alphaschein);

                _txManager.CommitTransaction();
                return alphaschein;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Anlegen eines Lieferscheines für Beleg {0}.", beleg.Bezeichnung);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void UpdateLieferscheinForBeleg(BelegPoco beleg)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                // Set only when the match is removed and rebuilt; it then stops the match value
                // from being overwritten further down.
                var needsFullSynchronization = false;

                // The stored record replaces the caller's instance, and the copy keeps the values
                // from before the edit for the comparisons below.
                beleg.Alphaschein = _alphascheinDao.FindOneByKey(beleg.Alphaschein, true);
                var origAlphaschein = beleg.Alphaschein.Copy();

                beleg.Alphaschein.Belegnummer = beleg.Bezeichnung;
                beleg.Alphaschein.Belegdatum = beleg.Belegdatum;
                beleg.Alphaschein.Pos = beleg.AnzahlPositionen.GetValueOrDefault();
                // Unlike the other amounts, Menge is assigned as given without GetValueOrDefault.
                beleg.Alphaschein.Menge = beleg.BelegMenge;
                beleg.Alphaschein.Wert = beleg.BelegWert.GetValueOrDefault();
                beleg.Alphaschein.WertRechnung = beleg.BelegWertRechnung.GetValueOrDefault();
                beleg.Alphaschein.FreigabeBemerkung = beleg.Bemerkung;
                beleg.Alphaschein.LieferscheinIstRechnung = beleg.BelegFakturiert.GetValueOrDefault();
                beleg.Alphaschein.RekoLieferant = beleg.ArchiveNode.Parent;

                _alphascheinDao.Update(beleg.Alphaschein);

                // The follow-up is only touched when number, date, invoice value or supplier
                // changed. Single throws unless exactly one match exists for this note.
                if (origAlphaschein.Belegnummer != beleg.Alphaschein.Belegnummer || origAlphaschein.Belegdatum != beleg.Alphaschein.Belegdatum ||
                    origAlphaschein.WertRechnung != beleg.Alphaschein.WertRechnung || !origAlphaschein.RekoLieferant.EqualsKey(beleg.Alphaschein.RekoLieferant))
                {
                    var tlMatch = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(beleg.Alphaschein).Single();
                    var tlKopf = _tageslieferscheinDao.FindOneByKey(tlMatch.Tageslieferschein, true);
                    // For an Expected follow-up, number, date and supplier are copied onto its
                    // position and header. For any other type, the match is deleted and
                    // HandleReceivedAlphaschein assigns the note again.
                    if (tlKopf.Typ == TageslieferscheinTyp.Expected)
                    {
                        if (origAlphaschein.Belegnummer != beleg.Alphaschein.Belegnummer || origAlphaschein.Belegdatum != beleg.Alphaschein.Belegdatum ||
                            !origAlphaschein.RekoLieferant.EqualsKey(beleg.Alphaschein.RekoLieferant))
                        {
                            var tlPosition = _alphascheinDao.FindOneByKey(tlMatch.TageslieferscheinPosition, true);
                            tlPosition.Belegnummer = beleg.Alphaschein.Belegnummer;
                            tlPosition.Belegdatum = beleg.Alphaschein.Belegdatum;
                            tlPosition.RekoLieferant = beleg.Alphaschein.RekoLieferant;
                            _alphascheinDao.Update(tlPosition);

                            tlKopf.Belegnummer = beleg.Alphaschein.Belegnummer;
                            tlKopf.Belegdatum = beleg.Alphaschein.Belegdatum;
                            tlKopf.RekoLieferant = beleg.Alphaschein.RekoLieferant;
                            _tageslieferscheinDao.Update(tlKopf);
                        }
                    }
                    else if (origAlphaschein.Belegnummer != beleg.Alphaschein.Belegnummer || origAlphaschein.Belegdatum != beleg.Alphaschein.Belegdatum ||
                             !origAlphaschein.RekoLieferant.EqualsKey(beleg.Alphaschein.RekoLieferant))
                    {
                        _tageslieferscheinMatchDao.Delete(tlMatch);
                        _tageslieferscheinService.Value.HandleReceivedAlphaschein(beleg.Alphaschein);
                        needsFullSynchronization = true;
                    }

                    // Example: only WertRechnung changes from 100 to 120. Neither header branch
                    // runs, needsFullSynchronization stays false, and the match Wert becomes 120.
                    if (!needsFullSynchronization && origAlphaschein.WertRechnung != beleg.Alphaschein.WertRechnung)
                    {
                        tlMatch.Wert = beleg.Alphaschein.WertRechnung;
                        _tageslieferscheinMatchDao.Update(tlMatch);
                    }
                }
                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Ändern eines Lieferscheines für Beleg {0}.", beleg.Bezeichnung);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void DeleteLieferscheinForBeleg(BelegPoco beleg, bool forBelegRelocation)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                beleg.Alphaschein = _alphascheinDao.FindOneByKey(beleg.Alphaschein, true);

                // Only manually created notes may be deleted; any other type throws before
                // anything is written.
                if (beleg.Alphaschein.Typ != AlphascheinTyp.Manual)
                    throw new InvalidOperationException($"Lieferschein mit Id {beleg.Alphaschein.Id} kann nicht gelöscht werden, da Typ ({beleg.Alphaschein.Typ}) nicht {AlphascheinTyp.Manual} ist!");
                // In a normal delete the note is kept but moved to the recycle-bin reko node and
                // marked as released now.
                if (!forBelegRelocation)
                {
                    var rekoPapierkorb = _einstellungenService.GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.PapierkorbGuid);
                    beleg.Alphaschein.RekoLieferant = rekoPapierkorb;
                    beleg.Alphaschein.FreigegebenAm = DateTime.Now;
                    _alphascheinDao.Update(beleg.Alphaschein);
                }

                // Every match must point to a position of type InvoicePosition, otherwise the
                // whole delete is rolled back. An Expected follow-up header is deleted together
                // with its position, while other headers keep theirs.
                var tlMatches = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(beleg.Alphaschein);
                foreach (var tlMatch in tlMatches)
                {
                    var tlPosition = _alphascheinDao.FindOneByKey(tlMatch.TageslieferscheinPosition, true);
                    var tlKopf = _tageslieferscheinDao.FindOneByKey(tlMatch.Tageslieferschein, true);

                    if (tlPosition.Typ != AlphascheinTyp.InvoicePosition)
                        throw new InvalidOperationException($"Positionstyp für Folgebeleg von Lieferschein mit Id {beleg.Alphaschein.Id} sind nicht korrekt. tlPosition.Id={tlPosition.Id} tlPosition.Typ={tlPosition.Typ} | tlKopf.Id={tlKopf.Id}");

                    _tageslieferscheinMatchDao.Delete(tlMatch);
                    if (tlKopf.Typ == TageslieferscheinTyp.Expected)
                    {
                        _alphascheinDao.Delete(tlPosition);
                        _tageslieferscheinDao.Delete(tlKopf);
                    }
                }

                // During relocation the note itself is removed, and only after every match that
                // points to it has been deleted.
                if (forBelegRelocation)
                    _alphascheinDao.Delete(beleg.Alphaschein);

                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Löschen eines Lieferscheines für Beleg {0} (ID: {1}).", beleg.Bezeichnung, beleg.Id);
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public void FillBelegkette(BelegketteCache belegkette, AlphascheinPoco[] startBelege)
        {
            //Um Belege sammelfreizufgeben bzw. aufzuheben, brauchen wir
            //eine Menge Belege die mindestens im freigegebenen Zustand zusammenhaengend sind
            //abhaengig von Einzel- oder Sammelfreigabe sind solche Mengen verschieden
            belegkette.AlphascheinIds.UnionWith(_alphascheinDao.FindKeysSammelfreigabe(startBelege));
            // tlIds are the expected or received follow-ups, and indiRechnungSammelFreigabe are
            // the follow-ups classed as invoices.
            var (tlIds, indiRechnungSammelFreigabe) = FindNachfolger(belegkette.AlphascheinIds);
            belegkette.TageslieferscheinIds.UnionWith(tlIds);
            // Each daily delivery note set is widened to every note released together with it.
            belegkette.TageslieferscheinIds.UnionWith(_tageslieferscheinDao.FindKeysSammelfreigabe(belegkette.TageslieferscheinIds, true).Item1);

            var rechnungsIds = _tageslieferscheinService.Value.FindNachfolger(belegkette.TageslieferscheinIds);
            belegkette.SammelRechnungIds.UnionWith(rechnungsIds);
            // Besides the wider key set, the call also returns the release numbers; these are used
            // at the end to find individual invoices released under the same numbers.
            var (sammelRechnungKeys, sammelRechnungNummern) = _rechnungDao.FindKeysSammelfreigabe(belegkette.SammelRechnungIds, true);

            belegkette.SammelRechnungIds.UnionWith(sammelRechnungKeys);
            belegkette.EinzelRechnungIds.UnionWith(indiRechnungSammelFreigabe);
            // Individual invoices are widened the same way, and their release numbers lead to
            // collective invoices released under those numbers.
            var (eigInvoices, eigFNumber) = _tageslieferscheinDao.FindKeysSammelfreigabe(belegkette.EinzelRechnungIds, true);
            belegkette.EinzelRechnungIds.UnionWith(eigInvoices);
            var sammelInvoices = _rechnungDao.FindKeysFreigegebenNummern(eigFNumber);
            belegkette.SammelRechnungIds.UnionWith(sammelInvoices);

            var rechnungsKeys2 = _tageslieferscheinDao.FindKeysFreigegebenNummern(sammelRechnungNummern);

            belegkette.EinzelRechnungIds.UnionWith(rechnungsKeys2);
        }

        /// <summary>
        /// Each linked header is loaded and placed in the first set (WA) or the second set (RE)
        /// according to its type. An Expected header that is not yet released goes into both sets.
        /// InvoicePosition headers are skipped, and an unknown type throws.
        /// </summary>
        public (ICollection<TageslieferscheinPoco> tagesLiFoundInWA, ICollection<TageslieferscheinPoco> tagesLiFoundInRE) FindNachfolger(ICollection<AlphascheinPoco> primaryKeys)
        {
            var expectedNachfolger = new HashSet<TageslieferscheinPoco>();
            var receivedNachfolger = new HashSet<TageslieferscheinPoco>();

            foreach (var primaryKey in primaryKeys)
            {
                var allAlphaschein = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(primaryKey);

                foreach (var alpha in allAlphaschein)
                {
                    var foreignKey = alpha.Tageslieferschein;
                    var tlKopf = _tageslieferscheinDao.FindOneByKey(foreignKey);
                    switch (tlKopf.Typ)
                    {
                        case TageslieferscheinTyp.Expected:
                            // The match's header reference is added rather than the loaded tlKopf.
                            expectedNachfolger.Add(foreignKey);

                            if (!tlKopf.FreigegebenAm.HasValue)
                            {
                                receivedNachfolger.Add(foreignKey);
                            }
                            break;
                        case TageslieferscheinTyp.Received:
                            expectedNachfolger.Add(foreignKey);
                            break;
                        case TageslieferscheinTyp.Invoiced:
                            receivedNachfolger.Add(foreignKey);
                            break;
                        case TageslieferscheinTyp.Manual:
                            expectedNachfolger.Add(foreignKey);
                            break;
                        case TageslieferscheinTyp.ExpectedInvoice:
                            receivedNachfolger.Add(foreignKey);
                            break;
                        case TageslieferscheinTyp.InvoicePosition:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            return (expectedNachfolger, receivedNachfolger);
        }

        private void ValidateLieferscheinSplit(AlphascheinPoco quelle, ICollection<AlphascheinPoco> teile,
            ICollection<AlphascheinPoco> geloeschteTeile, ArchiveTreeModel treeModel)
        {
            // Deleted parts are always checked; among the remaining parts, those with Id 0 are new
            // and have no stored state to check.
            foreach (var geloeschteTeil in geloeschteTeile)
            {
                ValidateLieferscheinSplitAendern(geloeschteTeil, treeModel);
            }

            foreach (var teil in teile.Where(t => t.Id != 0))
            {
                ValidateLieferscheinSplitAendern(teil, treeModel);
            }
        }

        /// <summary>
        /// Compares the stored version of a saved part against five rules, checked in order, and
        /// throws on the first one that fails; unsaved parts (Id 0) pass.
        /// </summary>
        public void ValidateLieferscheinSplitAendern(AlphascheinPoco teil, ArchiveTreeModel treeModel)
        {
            if (teil.Id == 0)
                return;

            var gespeicherterTeil = _alphascheinDao.FindOneByKey(teil, true);
            var positions = _alphascheinPositionDao.FindByFKeyKopf(gespeicherterTeil);
            // The supplier name is used only in the error messages.
            treeModel.RekoLiefNodes.TryGetValue(gespeicherterTeil.RekoLieferant, out var rekoLieferant);
            const LogLevel level = LogLevel.Error;
            // A part that is itself the source of a further split (Quelle flag set) is locked.
            if ((gespeicherterTeil.HerausloesenArt & LieferscheinHerausloesenArt.Quelle) != LieferscheinHerausloesenArt.None)
            {
                // Each message shows the value of the incoming part, not the stored one.
                throw new UserFriendlyErrorException($"Lieferscheinanteil für {rekoLieferant.Name} mit Wert {teil.Wert:N} kann nicht geändert bzw. gelöscht werden, da er selbst wieder aufgeteilt wurde.",
                    false, level, level);
            }

            if (positions.Any())
            {
                throw new UserFriendlyErrorException($"Lieferscheinanteil für {rekoLieferant.Name} mit Wert {teil.Wert:N} kann nicht geändert bzw. gelöscht werden, da er Evidenzen beinhaltet oder streicht.",
                    false, level, level);
            }

            // A part counts as collectively released only when both the release date and the
            // release number are set.
            if (gespeicherterTeil.FreigegebenAm.HasValue && gespeicherterTeil.FreigegebenNummer.HasValue)
            {
                throw new UserFriendlyErrorException($"Lieferscheinanteil für {rekoLieferant.Name} mit Wert {teil.Wert:N} kann nicht geändert bzw. gelöscht werden, da er schon mit einer Sammelfreigabe freigegeben wurde.",
                    false, level, level);
            }

            // Single requires exactly one match for the part.
            var tlMatch = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(gespeicherterTeil).Single();

            var tlAlphascheinTeil = _alphascheinDao.FindOneByKey(tlMatch.TageslieferscheinPosition, true);
            if (tlAlphascheinTeil.FreigegebenAm.HasValue)
            {
                throw new UserFriendlyErrorException($"Lieferscheinanteil für {rekoLieferant.Name} mit Wert {teil.Wert:N} kann nicht geändert bzw. gelöscht werden, da dessen Folgebeleg schon freigegeben wurde.",
                    false, level, level);
            }

            var tlKopfTeil = _tageslieferscheinDao.FindOneByKey(tlMatch.Tageslieferschein, true);
            // Unlike the other checks, this exception is raised with true as its second argument.
            if (tlKopfTeil.Typ != TageslieferscheinTyp.Expected)
            {
                throw new UserFriendlyErrorException($"Lieferscheinanteil für {rekoLieferant.Name} mit Wert {teil.Wert:N} kann nicht geändert bzw. gelöscht werden, da dessen Folgebeleg einem Sammellieferschein oder einer Rechnung zugeordnet wurde.",
                    true, level, level);
            }
        }

        /// <summary>
        /// Unsaved parts have no document yet; for saved ones, the document found for the note is
        /// deleted together with its reko document.
        /// </summary>
        private void PerformLieferscheinSplitLoeschen(AlphascheinPoco geloescht)
        {
            if (geloescht.Id == 0)
                return;
            var belegGeloescht = _belegService.Value.GetBelegForLieferschein(geloescht);
            _belegService.Value.DeleteBelegAndRekoBeleg(belegGeloescht);
        }
    }
}
