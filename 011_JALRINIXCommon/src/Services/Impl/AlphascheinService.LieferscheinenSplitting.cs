/*
 * Splits a delivery note (the source) into part delivery notes, or adjusts an existing split,
 * within one serializable transaction, and builds the system remark that names the suppliers
 * involved in a split. ProcessLieferscheinSplit first validates the input and records the summed
 * invoice value of the deducting parts. It then deletes removed parts, creates new parts with
 * their own documents, and updates or moves changed parts. Afterwards it changes the source's
 * invoice value by the difference between the old and new sums, and finally hands the source to
 * the daily delivery note service. GetSplitSystembemerkung and GetSplittedText only read data and
 * turn the split flags into a sentence of supplier names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.Text;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService
    {
        /// <summary>
        /// Verarbeitet die Lieferschein-Teile für gesplittete Lieferscheine.
        ///
        /// - Neue Teile werden angelegt
        /// - Bestehende Teile werden aktualisiert (Mengenänderung / Verschiebung von Lieferant)
        /// - Gelöschte Teile werden gelöscht (Belege bzw. Wareneingänge im Papierkorb ablegen)
        /// </summary>
        /// <param name="freigegebenVon">Wird notwendig, wenn ein eigentlich wareneingebuchter Teillieferschein als "abgerechnet" gekennzeichnet wird.</param>
        public void ProcessLieferscheinSplit(AlphascheinPoco quelle, ICollection<AlphascheinPoco> teile,
            ICollection<AlphascheinPoco> geloeschteTeile, UserPoco freigegebenVon, ArchiveTreeModel treeModel)
        {

            // Any exception from validation or any later step rolls back every change made in the
            // transaction and is then rethrown.
            try
            {
                // Serializable isolation keeps the set of parts stable from the first sum to the
                // final write, so the compensation computed below matches what is stored.
                _txManager.BeginTransaction(IsolationLevel.Serializable);

                // Teile validieren
                ValidateLieferscheinSplit(quelle, teile, geloeschteTeile, treeModel);

                // The filter removes any entry whose key equals the source, so that only real
                // parts count towards the sums.
                List<AlphascheinPoco> splitLieferscheineExklQuelle = GetSplitLieferscheineFor(quelle).Where(s => !s.EqualsKey(quelle)).ToList();

                // bisherige Summe aller herausgelösten Wert Rechnung ermitteln
                decimal sumWertRechnung = splitLieferscheineExklQuelle
                    .Where(t => t.HerausgeloestReduziertAusgangswert).Sum(t => t.WertRechnung);

                // Teile abgleichen
                AlphascheinPoco quellePoco = _alphascheinDao.FindOneByKey(quelle, true);

                // Collects every change to the source so that it is written with a single Update
                // near the end.
                bool aenderungAnQuelle = false;
                // Deletions run before creations and updates, so the sum computed after them no
                // longer contains the removed parts.
                foreach (AlphascheinPoco geloeschterTeil in geloeschteTeile)
                {
                    PerformLieferscheinSplitLoeschen(geloeschterTeil);
                }

                // As long as any part is submitted, the source must carry the Quelle flag.
                if (teile.Any())
                {
                    // The flag is set only when it is missing, so that an unchanged source is not
                    // written again.
                    if ((quellePoco.HerausloesenArt & LieferscheinHerausloesenArt.Quelle) == 0)
                    {
                        quellePoco.HerausloesenArt |= LieferscheinHerausloesenArt.Quelle;
                        aenderungAnQuelle = true;
                    }

                    foreach (AlphascheinPoco teil in teile)
                    {
                        // Id 0 marks a part that has not been stored yet.
                        if (teil.Id == 0)
                        {
                            // Neuer Teillieferschein --> Belegt und Lieferschein anlegen

                            BelegPoco teilBeleg = new BelegPoco
                            {
                                ArchiveNode = teil.RekoLieferant[ArchiveNodeTyp.Lieferschein],
                                Bezeichnung = quelle.Belegnummer,
                                Belegdatum = quelle.Belegdatum,
                                BelegWert = teil.Wert,
                                BelegWertRechnung = teil.WertRechnung,
                            };

                            // Creates both the document and its delivery note; the split fields
                            // are set on the returned note afterwards.
                            AlphascheinPoco teilLief = _belegService.Value.CreateBelegAndLieferschein(teilBeleg, null);

                            // The OR keeps the flags set during creation and adds the ones chosen
                            // in the UI.
                            teilLief.HerausloesenArt |= teil.HerausloesenArt;
                            teilLief.HerausgeloestVon = quelle; // HerausgeloestReduziertAusgangswert wird von der UI schon korrekt gesetzt.
                            teilLief.HerausgeloestReduziertAusgangswert = teil.HerausgeloestReduziertAusgangswert;
                            // A part marked AbgerechnetVon is released immediately, which is why
                            // the caller must pass the releasing user.
                            if ((teilLief.HerausloesenArt & LieferscheinHerausloesenArt.AbgerechnetVon) != 0)
                            {
                                teilLief.FreigegebenAm = DateTime.Now;
                                teilLief.FreigegebenDurch = freigegebenVon;
                            }

                            // Stores the split fields that were set after creation.
                            _alphascheinDao.Update(teilLief);

                            // Vorhandene Dokumente der Quelle in den neuen Teilbeleg kopieren.
                            BelegPoco quelleBeleg = _belegService.Value.GetBelegForLieferschein(quelle);
                            
                            // The new part starts with copies of the documents that the source
                            // document holds at this point.
                            _belegService.Value.CopyDokumenteForBeleg(quelleBeleg, teilBeleg);

                        }
                        else
                        {
                            // Bestehender Teillieferschein --> Belegt aktualisieren

                            AlphascheinPoco vorhpoco = splitLieferscheineExklQuelle.Single(t => t.EqualsKey(teil));

                            // Single throws when the part is not among this source's stored parts,
                            // which aborts and rolls back the whole split. A change of the
                            // deduction flag alone is written here without touching the document.
                            if (teil.HerausgeloestReduziertAusgangswert != vorhpoco.HerausgeloestReduziertAusgangswert)
                            {
                                vorhpoco.HerausgeloestReduziertAusgangswert = teil.HerausgeloestReduziertAusgangswert;
                                _alphascheinDao.Update(vorhpoco);
                            }

                            // The document is touched only when the supplier, the delivery value
                            // or the invoice value changed; a change of the deduction flag alone
                            // was already saved above.
                            if (!vorhpoco.RekoLieferant.EqualsKey(teil.RekoLieferant) || teil.WertRechnung != vorhpoco.WertRechnung || teil.Wert != vorhpoco.Wert)
                            {
                                // Änderungen am Beleg selbst

                                BelegPoco teilBeleg = _belegService.Value.GetBelegForLieferschein(vorhpoco);
                                // The node is swapped for the tree model's instance; if the tree
                                // does not contain it, the out value is null and ArchiveNode
                                // becomes null.
                                treeModel.AllNodes.TryGetValue(teilBeleg.ArchiveNode, out ArchiveNodePoco archiveNode);
                                teilBeleg.ArchiveNode = archiveNode;
                                teilBeleg.Alphaschein = vorhpoco;
                                // The sync runs before the new values are assigned, so the values
                                // from the UI part override whatever the sync brought in.
                                _belegService.Value.SyncBelegFromRekoBeleg(teilBeleg);
                                teilBeleg.BelegWert = teil.Wert;
                                teilBeleg.BelegWertRechnung = teil.WertRechnung;
                                teilBeleg.Alphaschein.HerausgeloestReduziertAusgangswert = teil.HerausgeloestReduziertAusgangswert;
                                _belegService.Value.UpdateBelegAndRekoBeleg(teilBeleg);

                                // Verschiebung auf einn anderen Lieferanten
                                if (!vorhpoco.RekoLieferant.EqualsKey(teil.RekoLieferant))
                                {
                                    // The move runs after the update, so the document is moved
                                    // with its new values.
                                    _belegService.Value.MoveBelegAndRekoBeleg(new[] { teilBeleg }, teil.RekoLieferant, ArchiveNodeTyp.Lieferschein);
                                }
                            }
                        }
                    }
                }
                else if (!GetSplitLieferscheineFor(quelle).Any(t => (t.HerausloesenArt & ~LieferscheinHerausloesenArt.Quelle) != 0))
                {
                    // Keine Teile mehr vorhanden

                    quellePoco.HerausloesenArt &= ~LieferscheinHerausloesenArt.Quelle;
                    // Reached only when no parts are submitted and no remaining part carries a
                    // flag other than Quelle; the source then stops being a split source.
                    aenderungAnQuelle = true;
                }

                // Wenn der Wert nicht exakt übereinstimmt, Differenz an Quelle anpassen.
                splitLieferscheineExklQuelle = GetSplitLieferscheineFor(quelle).Where(s => !s.EqualsKey(quelle)).ToList();
                // Recomputed from the database after all changes. Example: the deducting parts
                // were 60 and 40 (sum 100), and 60 is changed to 80 (sum 120).
                decimal sumNewWertRechnung = splitLieferscheineExklQuelle
                    .Where(t => t.HerausgeloestReduziertAusgangswert).Sum(t => t.WertRechnung);
                if (sumNewWertRechnung != sumWertRechnung)
                {
                    // Continuing the example, the source's WertRechnung changes by 100 − 120 =
                    // −20, so the total over source and parts stays the same.
                    quellePoco.WertRechnung += sumWertRechnung - sumNewWertRechnung;
                    aenderungAnQuelle = true;
                }

                if (aenderungAnQuelle)
                {
                    _alphascheinDao.Update(quellePoco);
                }

                // Runs even when the source itself was not changed, and receives the in-memory
                // source after its update.
                _tageslieferscheinService.Value.HandleAlphascheinSplit(quellePoco);

                _txManager.CommitTransaction();
            }
            catch (Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Parts are found through their HerausgeloestVon reference to the given note.
        /// </summary>
        public ICollection<AlphascheinPoco> GetSplitLieferscheineFor(AlphascheinPoco quelle)
        {
            return _alphascheinDao.FindHerausgeloestVon(quelle);
        }

        /// <summary>
        /// liefert die Systembemerkung für die Lieferscheine, berücksichtigt dabei ggf HerausgeloestVon
        /// </summary>
        public string GetSplitSystembemerkung(AlphascheinPoco alpha, ArchiveTreeModel treeModel)
        {
            string systembemerkung = string.Empty;
            // A note with no split flags gets an empty remark.
            if (alpha.HerausloesenArt == LieferscheinHerausloesenArt.None)
            {
                // nicht aufgesplittet
                return systembemerkung;
            }

            List<string> lieferants = new List<string>();
            // A part names the supplier of its source, which is reloaded by key; a supplier that
            // is missing from the tree model appears as "Unbekannt".
            if (alpha.HerausgeloestVon != null)
            {

                AlphascheinPoco vorgangsquelleAlpha = _alphascheinDao.FindOneByKey(alpha.HerausgeloestVon, false);
                ArchiveNodePoco vorgangsquelleLiferanten;
                string nameLiferant = treeModel.RekoLiefNodes.TryGetValue(vorgangsquelleAlpha.RekoLieferant, out vorgangsquelleLiferanten)
                    ? vorgangsquelleLiferanten.Name
                    : "Unbekannt";

                lieferants.Add($"Lieferung durch {nameLiferant}.");

            }

            // A source lists the suppliers of its parts, one sentence for goods receipts and one
            // for billing.
            if ((alpha.HerausloesenArt & LieferscheinHerausloesenArt.Quelle) != 0)
            {
                // ist quelle
                ICollection<AlphascheinPoco> splits = GetSplitLieferscheineFor(alpha);
                if (!splits.Any())
                {
                    // Returns the still-empty remark, so a supplier sentence already collected
                    // above is not returned either.
                    _logger.LogWarning("Eine Split-Systembemerkung wurde für Lieferschein {nummer} ({id}) angefordert, es wurden aber keine Teile gefunden!",
                                       alpha.Belegnummer, alpha.Id);
                    return systembemerkung;
                }

                string wareneingangBei = GetSplittedText(LieferscheinHerausloesenArt.WareneingangBei, splits, treeModel);
                if (!string.IsNullOrWhiteSpace(wareneingangBei))
                {
                    lieferants.Add($"Wareneingang teilweise gebucht bei {wareneingangBei}.");
                }

                string abgerechnetVon = GetSplittedText(LieferscheinHerausloesenArt.AbgerechnetVon, splits, treeModel);
                if (!string.IsNullOrWhiteSpace(abgerechnetVon))
                {
                    lieferants.Add($"Teilweise abgerechnet durch {abgerechnetVon}.");
                }
            }


            // Sentences are joined with single spaces, e.g. "Wareneingang teilweise gebucht bei A.
            // Teilweise abgerechnet durch B."
            systembemerkung = string.Join(" ", lieferants);

            return systembemerkung;
        }

        /// <summary>
        /// Returns the names of the suppliers of all parts that carry the given flag, or an empty
        /// string when no part qualifies.
        /// </summary>
        private string GetSplittedText(LieferscheinHerausloesenArt art, ICollection<AlphascheinPoco> teile, ArchiveTreeModel treeModel)
        {
            string text = string.Empty;

            // Parts whose HerausgeloestVon key equals their own key are skipped.
            List<AlphascheinPoco> geprueft = teile
                .Where(t => (t.HerausloesenArt & art) != 0 && !t.EqualsKey(t.HerausgeloestVon)).ToList();
            List<string> lieferants = new List<string>(geprueft.Count);
            foreach (AlphascheinPoco alphascheinPoco in geprueft)
            {
                string nameLiferant = treeModel.RekoLiefNodes.TryGetValue(alphascheinPoco.RekoLieferant, out ArchiveNodePoco wareneingangLieferat)
                    ? wareneingangLieferat.Name
                    : "Unbekannt";
                lieferants.Add(nameLiferant);
            }

            // Two parts at the same supplier produce one name, and all unknown suppliers collapse
            // into a single "Unbekannt".
            lieferants = lieferants.Distinct().ToList();

            if (lieferants.Any())
            {
                // The names are joined using ", " and " und " as separators; the extra out value
                // is discarded.
                text = StringTools.JoinEx(lieferants, ", ", ", ", " und ", " und ", out _);
            }

            return text;
        }
    }
}
