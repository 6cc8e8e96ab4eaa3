/*
 * Records each planned or executed change to alpha/receipt matches and checks afterwards whether
 * the DAO's match error list has grown. Logging and checking run only when the configured channel
 * is not "Prod". Callers wrap their changes in the Add/Remove/Log methods, which return their
 * input so they can be used inline, and then call CheckMatchError. If errors grew, the recorded
 * changes are written out at debug level. There are two baselines: one per instance, taken in the
 * constructor, and one static, shared by all instances and taken by the first active instance.
 */
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using System.Linq;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    internal class MatchLogHelper
    {
        private readonly ILogger _logger;
        private readonly IAlphascheinMatchDao _alphascheinMatchDao;
        private readonly IEinstellungenService _einstellungenService;

        /// <summary>
        /// Collects each recorded change while active; OnNewErrorsOccured reads it to show which
        /// changes came before the new errors.
        /// </summary>
        private List<MatchLogEntry> _matchLogEntries = new List<MatchLogEntry>();

        private readonly bool _isActiveForCurrentReleaseChannel;

        /// <summary>
        /// Instance baseline; a rise above its count makes CheckMatchError throw.
        /// </summary>
        private List<(int AlphaPosId, DateTime? FreigegebenAm)> _initialErrors;
        /// <summary>
        /// Shared across instances and stays null while inactive. After each rise above its count
        /// it is replaced by the new list, so the same rise is reported only once.
        /// </summary>
        private static List<(int AlphaPosId, DateTime? FreigegebenAm)> _globalInitialErrors = null;

        public MatchLogHelper(ILogger logger, IAlphascheinMatchDao alphascheinMatchDao, IEinstellungenService einstellungenService)
        {
            _logger = logger;
            _alphascheinMatchDao = alphascheinMatchDao;
            _einstellungenService = einstellungenService;
            _isActiveForCurrentReleaseChannel = _einstellungenService.GetEinstellungen().Channel != "Prod";
            // Queried even when inactive, unlike the global baseline.
            _initialErrors = _alphascheinMatchDao.CheckMatchError();
            InitGlobalErrors();
        }

        private void InitGlobalErrors()
        {
            if (!_isActiveForCurrentReleaseChannel)
            {
                return;
            }
            if (_globalInitialErrors == null)
            {
                _globalInitialErrors = _alphascheinMatchDao.CheckMatchError();
                var (freigegebenTemp, offen) = _globalInitialErrors.SplitBy(p => p.FreigegebenAm != null);
                var freigegeben = freigegebenTemp;
                _logger.LogInformation($"AlphascheinMatchMissingLog " +
                        $"Gesamt: {_globalInitialErrors.Count} Freigegeben: {freigegeben.Count} Offen: {offen.Count}" +
                        $" | InitGlobalErrors");
            }
        }

        public struct MatchLogEntry
        {
            public string MethodName;
            public int Position;
            public string ChangeType;
            public AlphascheinMatchPoco MatchPoco;
            public string MatchPocoDebugString;
        }

        /// <summary>
        /// Change codes: PI/RI add or remove a planned insert, PD/RD do the same for deletes, SI/SD
        /// come from LogInsert/LogDelete, and II/DD from the bulk variants.
        /// </summary>
        public AlphascheinMatchPoco AddMatchToInsert(string methodName, int position, AlphascheinMatchPoco match)
        {
            LogChange(methodName, position, "PI", match);
            return match;
        }

        public IEnumerable<AlphascheinMatchPoco> AddMatchRangeToInsert(string methodName, int position, IEnumerable<AlphascheinMatchPoco> matches)
        {
            foreach (var match in matches)
            {
                LogChange(methodName, position, "PI", match);
            }
            return matches;
        }

        public AlphascheinMatchPoco RemoveMatchToInsert(string methodName, int position, AlphascheinMatchPoco match)
        {
            LogChange(methodName, position, "RI", match);
            return match;
        }

        /// <summary>
        /// An update is logged as a planned delete followed by a planned insert of the same poco.
        /// </summary>
        public AlphascheinMatchPoco AddMatchToUpdate(string methodName, int position, AlphascheinMatchPoco match)
        {
            AddMatchToDelete(methodName, position, match);
            AddMatchToInsert(methodName, position, match);
            return match;
        }

        public AlphascheinMatchPoco RemoveMatchToUpdate(string methodName, int position, AlphascheinMatchPoco match)
        {
            RemoveMatchToDelete(methodName, position, match);
            RemoveMatchToInsert(methodName, position, match);
            return match;
        }

        public AlphascheinMatchPoco AddMatchToDelete(string methodName, int position, AlphascheinMatchPoco match)
        {
            LogChange(methodName, position, "PD", match);
            return match;
        }

        public IEnumerable<AlphascheinMatchPoco> AddMatchRangeToDelete(string methodName, int position, IEnumerable<AlphascheinMatchPoco> matches)
        {
            foreach (var match in matches)
            {
                LogChange(methodName, position, "PD", match);
            }
            return matches;
        }

        public AlphascheinMatchPoco RemoveMatchToDelete(string methodName, int position, AlphascheinMatchPoco match)
        {
            LogChange(methodName, position, "RD", match);
            return match;
        }

        public AlphascheinMatchPoco LogInsert(string methodName, int position, AlphascheinMatchPoco match)
        {
            LogChange(methodName, position, "SI", match);
            return match;
        }

        public AlphascheinMatchPoco LogDelete(string methodName, int position, AlphascheinMatchPoco match)
        {
            LogChange(methodName, position, "SD", match);
            return match;
        }

        public List<AlphascheinMatchPoco> LogBulkInsert(string methodName, int position, List<AlphascheinMatchPoco> matches)
        {
            foreach (var match in matches)
            {
                LogChange(methodName, position, "II", match);
            }
            return matches;
        }

        public List<AlphascheinMatchPoco> LogBulkDelete(string methodName, int position, List<AlphascheinMatchPoco> matches)
        {
            foreach (var match in matches)
            {
                LogChange(methodName, position, "DD", match);
            }
            return matches;
        }

        private void LogChange(string methodName, int position, string type, AlphascheinMatchPoco match)
        {
            if (!_isActiveForCurrentReleaseChannel)
            {
                return;
            }
            // The debug string is taken now, so the log keeps the state at the time of the change
            // even if the poco changes later.
            MatchLogEntry entry = new MatchLogEntry()
            {
                MethodName = methodName,
                Position = position,
                ChangeType = type,
                MatchPoco = match?.Copy(),
                MatchPocoDebugString = match?.DebugToString() ?? "",
            };
            // Every code containing I (PI, RI, SI, II) sets the copy's Id to -1; PD, RD, SD and DD
            // keep the Id.
            if (type.Contains("I") && entry.MatchPoco != null)
            {
                entry.MatchPoco.Id = -1;
            }
            _matchLogEntries.Add(entry);
        }

        public void OnNewErrorsOccured(string methodName, int position, bool fromGlobalErrors, List<(int AlphaPosId, DateTime? FreigegebenAm)> oldErrors, List<(int AlphaPosId, DateTime? FreigegebenAm)> newErrors)
        {
            if (!_isActiveForCurrentReleaseChannel)
            {
                return;
            }
            var eventMessage = $"Es ist ein Fehler bei der Konsistenzprüfung der Alphascheinposition-Matches aufgetreten: " +
                $"Methode: {methodName} Zeilennr.: {position} ALT ist Global: {fromGlobalErrors} | " +
                $"Fehleranzahl ALT: {oldErrors.Count} Fehleranzahl NEU: {newErrors.Count}";
            _logger.LogError(eventMessage);
            // Also writes to the Windows event log under source JALRINIX.DataService with event id
            // 199.
            EventLog.WriteEntry("JALRINIX.DataService", eventMessage, EventLogEntryType.Error, 199);
            // Except compares the tuples by value and removes duplicates, so only errors missing
            // from the old list are logged.
            foreach (var error in newErrors.Except(oldErrors))
            {
                _logger.LogDebug($"Fehlende AlphaPosId: {error.AlphaPosId} FreigegebenAm: {error.FreigegebenAm ?? DateTime.MinValue}");
            }
            foreach (MatchLogEntry matchLogEntry in _matchLogEntries)
            {
                _logger.LogDebug($"Change Type: {matchLogEntry.ChangeType} Methode: {matchLogEntry.MethodName} LineNr: {matchLogEntry.Position} Poco: {matchLogEntry.MatchPocoDebugString}");
            }
            // A rise over the instance baseline aborts the current operation, with the event
            // message as inner exception. A rise over the global baseline only logs and moves that
            // baseline forward.
            if (!fromGlobalErrors)
            {
                throw new Exception("Bei der Verarbeitung der Zuordnungen von Wareneingängen und Alphascheinen\n" +
                        "ist ein Fehler während der Konsistenzprüfung erkannt worden.\n\nDer aktuelle Vorgang kann nicht abgeschlossen werden." +
                        "\n\nBitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in!", new Exception(eventMessage));
            }
            _globalInitialErrors = newErrors;
        }

        public void CheckMatchError(string methodName, int position)
        {
            if (!_isActiveForCurrentReleaseChannel)
            {
                return;
            }
            var analysisResult = _alphascheinMatchDao.CheckMatchError();
            // Only counts are compared, so a list with the same count but different entries
            // passes. If the instance baseline is exceeded the call throws, and the global check
            // is never reached.
            if (analysisResult.Count > _initialErrors.Count)
            {
                OnNewErrorsOccured(methodName, position, false, _initialErrors, analysisResult);
            }
            if (analysisResult.Count > _globalInitialErrors.Count)
            {
                OnNewErrorsOccured(methodName, position, true, _globalInitialErrors, analysisResult);
            }
        }
    }
}
