/*
 * Handles goods receipt headers (WareneingangPoco) and their positions, which are linked to
 * Alphaschein records through match rows. SplitPositionenMitMixedNR splits positions that carry a
 * partial NaturalrabattMenge into a charged position and a zero-value one in a separate number
 * range. GetWareneingangForExpectedAlphaschein resolves each expected Alphaschein to the single
 * header its matches lead to. CheckMoveableWareneingaenge and MoveWareneingangLieferant apply the
 * same rules: no match may already reference an Alphaschein position, and all matches must point
 * to one Alphaschein of type Expected. The check reports rule violations, while the move throws on
 * them inside a serializable transaction, where it reassigns the supplier, rebuilds the matches
 * and recalculates values through UpdateWertBasedOnLieferant.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.DataModel;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl;

public class WareneingangService : IWareneingangService
{
    private readonly ILogger _logger;
    private readonly ITransactionManagerSingleDS _txManager;
    private readonly IAlphascheinMatchDao _alphascheinMatchDao;
    private readonly IWareneingangDao _wareneingangDao;
    private readonly IWareneingangPositionDao _wareneingangPositionDao;
    private readonly IAlphascheinDao _alphascheinDao;
    private readonly IEinstellungenService _einstellungenService;

    public WareneingangService(ILogger logger, ITransactionManagerSingleDS txManager,
        IAlphascheinMatchDao alphascheinMatchDao, IWareneingangDao wareneingangDao,
        IWareneingangPositionDao wareneingangPositionDao, IAlphascheinDao alphascheinDao, IEinstellungenService einstellungenService)
    {
        // Only the logger is null-checked; the other dependencies are stored as passed.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _txManager = txManager;
        _alphascheinMatchDao = alphascheinMatchDao;
        _wareneingangDao = wareneingangDao;
        _wareneingangPositionDao = wareneingangPositionDao;
        _alphascheinDao = alphascheinDao;
        _einstellungenService = einstellungenService;
    }

    public IEnumerable<(WareneingangPositionPoco neu, WareneingangPositionPoco neuVerschoben)> SplitPositionenMitMixedNR(IEnumerable<WareneingangPoco> wareneingaenge)
    {
        var splitMap = new List<(WareneingangPositionPoco originalEbeleP, WareneingangPositionPoco newEbeleP)>();
        // Only positions with 0 < NaturalrabattMenge < Menge are split; a position with no
        // NaturalrabattMenge, or one whose whole Menge is NaturalrabattMenge, is left as it is.
        Func<WareneingangPositionPoco, bool> needsSplitting = p => p.NaturalrabattMenge > 0
                                                                    && p.NaturalrabattMenge < p.Menge; //Ebele sind abgeschlossen, d.h. naturalrabatt ist leer

        foreach (var wareneingang in wareneingaenge.Where(w => w.Positionen.Any(needsSplitting)))
        {
            // SAP liefert keine Positionsnummern, daher werden ggf. neue Nummern erstellt (im Wareneingangsschema sind nur max 4 Stellen vorgesehen)
            var max = wareneingang.Positionen.Max(p => p.PosNr);
            // The offset starts at 10000 and grows by factors of ten until it exceeds the highest
            // PosNr plus 10. For example, max 120 keeps 10000, so new numbers are 10001 to 10120;
            // max 9995 gives 10005 >= 10000, so the offset becomes 100000.
            var offset = 10000;
            while (max + 10 >= offset && offset > 0)
                offset *= 10;
            // A negative offset means the multiplication wrapped around, so no number range is
            // available and the receipt cannot be split.
            if (offset < 0)
                throw new OverflowException($"Bei einer maximalen PosNr von {max} konnte kein neuer Nummernkreis für Naturalrabatte erstellt werden.");
            
            // ToList takes a snapshot because new positions are added to the same Positionen
            // collection inside this loop.
            foreach (var wareneingangPosition in wareneingang.Positionen.Where(needsSplitting).ToList())
            {
                var newPos = wareneingangPosition.Copy();
                newPos.Id = -1;
                // For example, Menge 12 with NaturalrabattMenge 2 gives a new position of 2 with
                // all values zeroed, and the original becomes Menge 10 with NaturalrabattMenge 0.
                // The original's value fields are left unchanged.
                newPos.Menge = newPos.NaturalrabattMenge;
                newPos.PosNr = wareneingangPosition.PosNr + offset;
                newPos.Wert = 0;
                newPos.WertAep = 0;
                newPos.WertKonditioniert = 0;
                newPos.NettoPreis = 0;
                wareneingangPosition.Menge -= newPos.Menge;
                wareneingangPosition.NaturalrabattMenge -= newPos.Menge;
                wareneingang.Positionen.Add(newPos);
                splitMap.Add((wareneingangPosition, newPos));
            }
        }

        // Each pair holds the original position first and the new one second, even though the
        // return type names them neu and neuVerschoben; an empty input or one with no splittable
        // positions returns an empty list.
        return splitMap;
    }

    public ICollection<WareneingangPoco> GetWareneingangForExpectedAlphaschein(ICollection<AlphascheinPoco> alphascheine)
    {
        var result = new List<WareneingangPoco>(alphascheine.Count);
        foreach (var alphaschein in alphascheine)
        {
            WareneingangPoco existingWareneingang = null;
            if (alphaschein.Typ != AlphascheinTyp.Expected)
                throw new ArgumentException($"Alphaschein {alphaschein.Id} hat den falschen Typ {alphaschein.Typ} für Wareneingang");

            // Each match row points to one receipt position, and that position's Kopf is its
            // header.
            var matches = _alphascheinMatchDao.FindByFKeyAlphaschein(alphaschein, false);
            foreach (var alphascheinMatchPoco in matches)
            {
                var ebeleP = _wareneingangPositionDao.FindOneByKey(alphascheinMatchPoco.WareneingangPosition);
                // The first match sets the header, and every later match must have the same key;
                // otherwise the result would be ambiguous and the method throws.
                if (existingWareneingang == null)
                {
                    existingWareneingang = ebeleP.Kopf;
                    continue;
                }

                if (!existingWareneingang.EqualsKey(ebeleP.Kopf)) 
                    throw new InvalidOperationException($"Für Alphaschein {alphaschein.Id} konnte kein eindeutiger Wareneingangskopf ermittelt werden");
            }
            // An Alphaschein without any matches has no header and fails here.
            if (existingWareneingang == null)
                throw new InvalidOperationException($"Für Alphaschein {alphaschein.Id} konnte kein Wareneingangskopf ermittelt werden");
            // The result follows input order with one entry per Alphaschein, so two Alphascheine
            // on the same receipt add that header twice.
            result.Add(existingWareneingang);
        }
        return result;
    }

    public (bool isPrevented, string preventDescription) CheckMoveableWareneingaenge(ICollection<WareneingangPoco> warenEingaenge)
    {
        var preventedList = new List<WareneingangPoco>();
        try
        {
            // Every receipt that breaks a rule, or that has no match at all, ends up in
            // preventedList; only receipts whose matches all lead to one Expected Alphaschein are
            // skipped.
            foreach (var ebela in warenEingaenge)
            {
                var trueWe = _wareneingangDao.FindOneByKey(ebela);
                var ebelePositions = _wareneingangPositionDao.FindByFKeyKopf(ebela);
                AlphascheinPoco alphaKopf = null;
                var hasPrevent = false;
                foreach (var ebelePosition in ebelePositions)
                {
                    foreach (var alphascheinMatch in _alphascheinMatchDao.FindByFKeyWareneingangPosition(ebelePosition))
                    {
                        if (alphascheinMatch.AlphascheinPosition != null)
                        {
                            _logger.LogInformation($"Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) Position {ebelePosition.PosNr} (Id: {ebelePosition.Id}) ist bereits zugeordnet und kann nicht zu einem anderen Lieferanten verschoben werden.");
                            hasPrevent = true;
                            break;
                        }

                        // Only the first match loads the Alphaschein and checks its type; later
                        // matches are only compared by key with it.
                        if (alphaKopf == null)
                        {
                            alphaKopf = _alphascheinDao.FindOneByKey(alphascheinMatch.Alphaschein);
                            if (alphaKopf.Typ == AlphascheinTyp.Expected) continue;
                            _logger.LogInformation($"Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) Position {ebelePosition.PosNr} (Id: {ebelePosition.Id}) hat einen ungültigen Typ als Alphascheinkopf und kann nicht zu einem anderen Lieferanten verschoben werden.");
                            hasPrevent = true;
                            break;
                        }

                        if (alphascheinMatch.Alphaschein.EqualsKey(alphaKopf)) continue;
                        _logger.LogInformation($"Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) ist unterschiedlichen Alphascheinen zugeordnet und kann nicht zu einem anderen Lieferanten verschoben werden.");
                        hasPrevent = true;
                        break;
                    }

                    // Leaves the position loop once one violation is found, so each receipt is
                    // logged and listed at most once.
                    if (hasPrevent) break;
                }

                if (!hasPrevent)
                {
                    // A null alphaKopf without a violation means the receipt had no matches at
                    // all, which also blocks the move.
                    if (alphaKopf != null) continue;
                    _logger.LogInformation($"Für Wareneingang {trueWe.Vorgangsnummer}  (Id: {trueWe.Id}) wurde kein erwarteter Alphascheinkopf gefunden.");
                }

                preventedList.Add(trueWe);
            }
        }
        catch (Exception e)
        {
            var localizedText = "Bei der Prüfung für das Verschieben von Wareneingängen zu einem anderen Lieferanten ist ein Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
            _logger.LogError(e, localizedText);
            return (true, localizedText);
        }

        if (preventedList.Any())
        {
            string localizedText;
            // One blocked receipt gets a singular sentence, and several get their Vorgangsnummer
            // values joined into a plural sentence.
            if (preventedList.Count == 1)
            {
                localizedText = "Der Wareneingang " + preventedList.First().Vorgangsnummer + " kann nicht zu einem anderen Lieferanten verschoben werden, da er zumindest teilweise einem Lieferschein zugeordnet wurde.";
                return (true, localizedText);
            }
            else
            {
                var eingaengeList = QUAVABEX.Text.StringTools.JoinEx(preventedList.Select(w => w.Vorgangsnummer), ", ", ", ", " und ", " und ", out var _);
                localizedText = "Die Wareneingänge " +
                       eingaengeList +
                       " können nicht zu einem anderen Lieferanten verschoben werden, da sie zumindest teilweise Lieferscheinen zugeordnet wurden.";
                return (true, localizedText);
            }

        }
        // Nothing blocks the move: the flag is false and the description is empty.
        return (false, string.Empty);
    }

    public void MoveWareneingangLieferant(ICollection<WareneingangPoco> warenEingaenge, ArchiveNodePoco newRekoLieferant, bool doCheckBefore)
    {
        // The target must be one of RekoLiefNodesNotAusgeblendet whose Lieferschein node is Aktiv,
        // compared by key through KeyEqComparer rather than by reference.
        if (!_einstellungenService.GetArchiveTreeModel().RekoLiefNodesNotAusgeblendet.Where(r => r[ArchiveNodeTyp.Lieferschein].AktivStatusCoerced == ArchiveNodeAktivStatus.Aktiv).Contains(newRekoLieferant, ArchiveNodePoco.KeyEqComparer))
        {
            throw new ArgumentException($"Zu Lieferant '{newRekoLieferant}' können keine Wareneingänge verschoben werden.");
        }

        // Even when doCheckBefore is false, the loop below enforces the same rules by throwing,
        // which rolls back the whole move.
        if (doCheckBefore)
        {
            var preventedByOthers = CheckMoveableWareneingaenge(warenEingaenge);
            if (preventedByOthers.isPrevented)
                throw new InvalidOperationException("Ein Teil der übergebenen Wareneingänge kann nicht zu einem anderen Lieferanten verschoben werden: " + preventedByOthers.preventDescription);
        }

        try
        {
            _txManager.BeginTransaction(IsolationLevel.Serializable);

            //Alle daten frisch holen, da CheckMoveableWareneingaenge() auch nur die trueWE Objekte weitergibt.
            foreach (var ebela in warenEingaenge)
            {
                var trueWe = _wareneingangDao.FindOneByKey(ebela);
                var ebelePositions = _wareneingangPositionDao.FindByFKeyKopf(ebela);
                AlphascheinPoco alphaKopf = null;
                foreach (var ebelePosition in ebelePositions)
                {
                    foreach (var alphascheinMatch in _alphascheinMatchDao.FindByFKeyWareneingangPosition(ebelePosition))
                    {
                        if (alphascheinMatch.AlphascheinPosition != null)
                        {
                            throw new InvalidOperationException($"Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) Position {ebelePosition.PosNr} (Id: {ebelePosition.Id}) ist bereits zugeordnet und kann nicht zu einem anderen Lieferanten verschoben werden.");
                        }

                        if (alphaKopf == null)
                        {
                            alphaKopf = _alphascheinDao.FindOneByKey(alphascheinMatch.Alphaschein);
                            if(alphaKopf.Typ != AlphascheinTyp.Expected)
                                throw new InvalidOperationException($"Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) Position {ebelePosition.PosNr} (Id: {ebelePosition.Id}) hat einen ungültigen Typ als Alphascheinkopf und kann nicht zu einem anderen Lieferanten verschoben werden.");

                        } else if(!alphascheinMatch.Alphaschein.EqualsKey(alphaKopf))
                            throw new InvalidOperationException($"Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) ist unterschiedlichen Alphascheinen zugeordnet und kann nicht zu einem anderen Lieferanten verschoben werden.");

                        // Each existing match is deleted right after it passes validation; a later
                        // violation throws and rolls these deletes back.
                        _alphascheinMatchDao.Delete(alphascheinMatch);
                    }
                }

                if (alphaKopf == null)
                    throw new InvalidOperationException($"Für Wareneingang {trueWe.Vorgangsnummer} (Id: {trueWe.Id}) wurde kein erwarteter Alphascheinkopf gefunden.");

                // This runs after all of the receipt's matches are deleted and before new ones are
                // inserted, so no match exists for the header while it is deleted and re-inserted
                // with the new supplier.
                alphaKopf.RekoLieferant = newRekoLieferant;
                _alphascheinDao.Delete(alphaKopf); //workaround, wenn schon vollständig zugeordnet.
                _alphascheinDao.Insert(alphaKopf);

                trueWe.RekoLieferant = newRekoLieferant;

                // The rebuilt matches link every position to the re-inserted header with its full
                // Menge, replacing any earlier partial quantities.
                _alphascheinMatchDao.Insert(ebelePositions.Select(wep => new AlphascheinMatchPoco { Alphaschein = alphaKopf, WareneingangPosition = wep, Menge = wep.Menge }));

                // Only the changed positions are written back, and the header is always updated
                // because its RekoLieferant changed; the returned flag is not used here.
                var (value, changedPos) = UpdateWertBasedOnLieferant(trueWe, newRekoLieferant.RekoLieferantConfig);
                if (changedPos.Any())
                    _wareneingangPositionDao.Update(changedPos);
                _wareneingangDao.Update(trueWe);
            }

            // One commit covers all receipts, so a failure on any of them rolls back the whole
            // batch.
            _txManager.CommitTransaction();
        }
        catch (Exception)
        {
            _txManager.RollbackTransaction();
            throw;
        }
    }

    /// <summary>
    /// Reads the positions fresh from the DAO, not from warenEingang.Positionen, and sets each Wert
    /// from WertKonditioniert or WertAep according to the supplier configuration. Nothing is saved
    /// here, so the caller must persist the returned positions and the header. The flag tells
    /// whether the header Wert changed.
    /// </summary>
    public (bool isValid, ICollection<WareneingangPositionPoco> combinedWarenbegleitschienes) UpdateWertBasedOnLieferant(WareneingangPoco warenEingang, RekoLieferantConfigPoco rekoLieferantConfig)
    {
        var haveChanged = false;
        var updates = new List<WareneingangPositionPoco>();
        var positions = _wareneingangPositionDao.FindByFKeyKopf(warenEingang);
        var sum = 0m;
        foreach (var position in positions)
        {
            var oldWert = position.Wert;
            position.Wert = rekoLieferantConfig.WeWertKonditioniert ? position.WertKonditioniert : position.WertAep;
            if (oldWert != position.Wert)
            {
                // NettoPreis is Wert per charged unit: for example, Wert 100 with Menge 12 and
                // NaturalrabattMenge 2 gives 10; when no charged units remain, the divisor becomes
                // 1 and NettoPreis equals Wert.
                var menge = position.Menge - position.NaturalrabattMenge;
                if (menge <= 0) menge = 1; // Ein Naturalrabatt mit Gleicher Menge ist möglich ist aber selten geworden, da umgestellt
                position.NettoPreis = position.Wert / menge;
                updates.Add(position);
            }

            // The sum includes every position, whether its value changed or not, so the header
            // total always matches the newly chosen values.
            sum += position.Wert;
        }

        if (warenEingang.Wert != sum)
        {
            warenEingang.Wert = sum;
            haveChanged = true;
        }

        return (haveChanged, updates);
    }
}
