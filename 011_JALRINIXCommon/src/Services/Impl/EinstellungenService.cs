/*
 * Holds the application settings and the archive tree, reading and writing both through DAOs and
 * one shared transaction manager. Settings resolve in the order override, first stored row,
 * built-in defaults. Night mode is computed from the clock unless overridden, and a one-shot timer
 * is re-armed at each boundary to raise NachtmodusChanged. Archive-tree edits arrive as an old
 * model plus a new root: the new tree is validated, split into created, updated and deleted nodes,
 * and written inside one RepeatableRead transaction, with the result saying whether matching must
 * be redone. Further methods map GHKennungen and stored names to RekoLieferant nodes and add
 * direct suppliers with their configs and names.
 */
using Obleza.DB.DAO;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Exceptions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using Obleza.DB;
using Sentry;
using System.IO;

namespace JALRINIX.Common.Services.Impl
{
    public partial class EinstellungenService : IEinstellungenService
    {
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IEinstellungenDao _dao;
        private readonly IOleDbCommandFactorySingleDS _cmdFactory;
        private readonly IDateService _systemClock;
        private readonly IFibuParameterDao _fibuParameterDao;
        private readonly IArchiveNodeDao _archiveNodeDao;
        private readonly IRekoLieferantConfigDao _rekoLieferantConfigDao;
        private readonly IRekoLieferantConfigNameDao _rekoLieferantConfigNameDao;

        /// <summary>
        /// Created on the first NachtmodusChanged subscription and replaced each time it fires; it
        /// is one-shot, so it fires again only after RestartTimer builds the next one.
        /// </summary>
        private Timer _nachtmodusTimer;
        /// <summary>
        /// One day subtracted plus 22:45 gives minus 1:15, so today plus this value is 22:45 of the
        /// previous evening and today.AddDays(1) plus this value is 22:45 tonight;
        /// NextChangeOfNachtmodus relies on that.
        /// </summary>
        private TimeSpan _nachtmodusStart = new TimeSpan(-1, 22, 45, 0);
        /// <summary>
        /// Night mode ends at 06:45, so with the start above the night window runs from 22:45 to
        /// 06:45.
        /// </summary>
        private TimeSpan _nachtmodusEnd = new TimeSpan(6, 45, 00);
        /// <summary>
        /// When set by Override, GetEinstellungen returns this very instance instead of the stored
        /// row, so changes made to the returned object also change this override.
        /// </summary>
        private EinstellungenPoco _overriddenEinstellungen;
        /// <summary>
        /// A non-null value replaces the clock-based answer of IsNachtmodus; the timer and its
        /// events keep following the clock.
        /// </summary>
        private bool? _overriddenNachtmodus;

        public EinstellungenService(
            ILogger logger,
            IEinstellungenDao dao,
            IOleDbCommandFactorySingleDS cmdFactory,
            ITransactionManagerSingleDS txManager,
            IDateService systemClock,
            IFibuParameterDao fibuParameterDao,
            IArchiveNodeDao rekoLieferantDao,
            IRekoLieferantConfigDao rekoLieferantConfigDao,
            IRekoLieferantConfigNameDao rekoLieferantConfigNameDao)
        {
            _logger = logger;
            _dao = dao;
            _cmdFactory = cmdFactory;
            _txManager = txManager;
            _systemClock = systemClock;
            _fibuParameterDao = fibuParameterDao;
            _archiveNodeDao = rekoLieferantDao;
            _rekoLieferantConfigDao = rekoLieferantConfigDao;
            _rekoLieferantConfigNameDao = rekoLieferantConfigNameDao;
        }

        /// <summary>
        /// Backing delegate for the public event; the accessor below starts the timer as soon as a
        /// handler is added and none exists yet.
        /// </summary>
        private event EventHandler<bool> _nachtmodusChanged;
        public event EventHandler<bool> NachtmodusChanged
        {
            add
            {
                _nachtmodusChanged += value;
                // Only the first subscription creates a timer; later ones reuse it, and removing
                // handlers leaves it running.
                if (_nachtmodusTimer == null)
                    RestartTimer();
            }
            remove => _nachtmodusChanged -= value;
        }

        private void RestartTimer()
        {
            // Item1 is the delay until the next boundary, and Item2 is true when that boundary
            // starts night mode; Item2 is passed to the handlers as the new state.
            var change = NextChangeOfNachtmodus();
            _nachtmodusTimer = new Timer(
               x =>
               {
                   // Re-arming first means the next delay is computed from a clock already past
                   // this boundary, so the following boundary is picked; at 22:45:01, for example,
                   // the next one is 06:45.
                   RestartTimer();
                   // change was captured when the timer was armed, so handlers get true at the
                   // 22:45 boundary and false at 06:45.
                   _nachtmodusChanged?.Invoke(this, change.Item2);
               },
               null,
               change.Item1.Add(TimeSpan.FromSeconds(1)), // + one second because we want to trigger always after the wintertime changed from 3:00 to 2:00
               Timeout.InfiniteTimeSpan);
        }

        public EinstellungenPoco GetDefaultEinstellungen()
        {
            // The default start date is midnight 30 days before today, with the kind cleared to
            // Unspecified.
            var start = _systemClock.Now.Date;
            start = DateTime.SpecifyKind(start, DateTimeKind.Unspecified);
            start = start.AddDays(-30);

            // IsNotPersisted marks that no stored row backs this instance; Set still chooses
            // insert or update by reading the table.
            return new EinstellungenPoco
            {
                IsNotPersisted = true,
                Id = 1,
                StartDatum = start,
                EvidenzTage = 3,
                AutoPrepMail = true,
                WawiUserId = "1",
                FibuExportEntwurf = FibuExportEntwurfEnum.Sofort,
                FibuExportAktiv = true,
                RechnungskontrolleAktiv = true,
                ApothekenName = "",
                Strasse = "",
                Ort = "",
                WebserviceURL = "https://service.pharmacy.example/",
                BackupGenerations = 3,
                Channel = "Prod",
                StornierenArt = RueckstandStornierenArt.Youngest,
                AktionenAbruferWarnungTage = 14,
                AktionenAktiv = false,
                AktionenPlanungFreigabeArt = AktionenPlanungFreigabeArt.FreigabePositionswechsel
            };
        }

        public EinstellungenPoco GetEinstellungen()
        {
            // The table is read on every call, even while an override is active, and only the
            // first row counts.
            var persisted = _dao.ReadAll(true).FirstOrDefault();
            // Precedence is override, then stored row, then fresh defaults; a new default object
            // is built on each call while nothing is stored.
            var einstellungen = _overriddenEinstellungen ?? persisted ?? GetDefaultEinstellungen();

            if (einstellungen.WawiUserId == null) // if it is still null, there are no einstellungen in our am2 database, but we have an einstellungen model
                einstellungen.WawiUserId = "1";

            return einstellungen;
        }

        private List<FibuParameterPoco> GetDefaultFibuParameter()
        {
            // The Vertriebsweg ids 0, 10, 20 and 30 fix which FiBu parameters exist; only id 0
            // exports by default.
            return new List<FibuParameterPoco>
            {
                new FibuParameterPoco { Vertriebsweg = new VertriebswegPoco{ Id = 0 }, ExportAktiv = true },
                new FibuParameterPoco { Vertriebsweg = new VertriebswegPoco{ Id = 10 }, ExportAktiv = false },
                new FibuParameterPoco { Vertriebsweg = new VertriebswegPoco{ Id = 20 }, ExportAktiv = false },
                new FibuParameterPoco { Vertriebsweg = new VertriebswegPoco{ Id = 30 }, ExportAktiv = false },
            };
        }

        public List<FibuParameterPoco> GetFibuParameter()
        {
            var fibuPar = _fibuParameterDao.ReadAll(true).ToList();
            // Each default is replaced by the stored row with the same Vertriebsweg id, so the
            // result always has four entries in default order and stored rows with other ids are
            // dropped; with only id 10 stored, the list is default 0, stored 10, default 20,
            // default 30.
            return GetDefaultFibuParameter()
                .Select(p => fibuPar.FirstOrDefault(dp => dp.Vertriebsweg.Id == p.Vertriebsweg.Id) ?? p)
                .ToList();
        }

        public FibuParameterPoco GetFibuParameter(ArchiveNodePoco vw)
        {
            // The archive node's Id is compared with the Vertriebsweg id, so a node whose Id is
            // not 0, 10, 20 or 30 yields null.
            return GetFibuParameter().SingleOrDefault(fp => fp.Vertriebsweg.Id == vw.Id);
        }

        public void Set(EinstellungenPoco data)
        {
            // Null text fields are logged as errors and stored as empty strings instead.
            if (data.ApothekenName == null)
            {
                _logger.LogError("Apothekenname ist NULL und soll so gespeichert werden.");
                data.ApothekenName = "";
            }
            if (data.Ort == null)
            {
                _logger.LogError("Ort ist NULL und soll so gespeichert werden.");
                data.Ort = "";
            }
            if (data.Strasse == null)
            {
                _logger.LogError("Strasse ist NULL und soll so gespeichert werden.");
                data.Strasse = "";
            }

            // The settings table is handled as a single row: an existing row means update, an
            // empty table means insert.
            if (_dao.ReadAll(true).Any())
            {
                _dao.Update(data);
            }
            else
            {
                _dao.Insert(data);
            }
        }

        public void Set(FibuParameterPoco data)
        {
            // Upsert keyed by Vertriebsweg id, reading all stored parameters on each call.
            if (_fibuParameterDao.ReadAll(true).Any(p => p.Vertriebsweg.Id == data.Vertriebsweg.Id))
            {
                _fibuParameterDao.Update(data);
            }
            else
            {
                _fibuParameterDao.Insert(data);
            }
        }

        /// <summary>
        /// Night mode is on when the next boundary ends it: at 23:00 the next boundary is 06:45
        /// with false, giving true; at 10:00 it is 22:45 with true, giving false.
        /// </summary>
        public bool IsNachtmodus => _overriddenNachtmodus ?? !NextChangeOfNachtmodus().Item2;

        public TimeSpan NachtmodusStart => _nachtmodusStart;

        public TimeSpan NachtmodusEnde => _nachtmodusEnd;

        private (TimeSpan, bool) NextChangeOfNachtmodus()
        {
            var now = _systemClock.Now;
            var today = now.Date;
            
            // The four candidates are yesterday 22:45, today 06:45, today 22:45 and tomorrow
            // 06:45, in time order, and the first still in the future wins; at 03:00 that is today
            // 06:45 in 3:45 with false. Tomorrow 06:45 always lies ahead of now, so First always
            // finds one.
            return new[]
            {
                (today + _nachtmodusStart - now, true),
                (today + _nachtmodusEnd - now, false),
                (today.AddDays(1) + _nachtmodusStart - now, true),
                (today.AddDays(1) + _nachtmodusEnd - now, false)
            }.First(t => t.Item1.TotalSeconds > 0);
        }

        public bool CanImportDemodata()
        {
            // Demo data is allowed only for the channels Test, Dev and Praes, compared
            // case-sensitively; the default channel Prod gives false.
            var channel = GetEinstellungen().Channel;
            return channel == "Test" || channel == "Dev" || channel == "Praes"; 
        }

        public void DisableWebservice()
        {
            var einstellungen = GetEinstellungen();
            // If either flag is on, both are turned off and saved.
            if (einstellungen != null && (einstellungen.SapWebserviceActive || einstellungen.ErpWebserviceActive))
            {
                einstellungen.SapWebserviceActive = false;
                einstellungen.ErpWebserviceActive = false;
                Set(einstellungen);
            }
        }

        public void Override(
            EinstellungenPoco einstellungen,
            bool? isInNachtmodus)
        {
            // Passing null for both restores the stored settings and the clock-based night mode.
            _overriddenEinstellungen = einstellungen;
            _overriddenNachtmodus = isInNachtmodus;
        }

        public string GetFibuExportPath()
        {
            return GetEinstellungen().FibuExportPath;
        }

        public string GetErwartetFibuExportBemerkung()
        {
            return GetEinstellungen().FibuExportErwartetBemerkung;
        }

        public void SetErwartetFibuExportBemerkung(string bemerkung)
        {
            // The value is written back through Set, so while an override is active the override
            // object is the one modified and saved.
            var einstellungen = GetEinstellungen();
            einstellungen.FibuExportErwartetBemerkung = bemerkung;
            Set(einstellungen);
        }

        public void InvalidateCache()
        {
        }

        public string GetMainDbVersion()
        {
            try
            {
                // ExecuteScalar reads the first column of the first row.
                using (var cmd = _cmdFactory.CreateOleDbCommand("SELECT Versionsnummer FROM DBVersion"))
                {
                    // A result that is not a string gives null; a string is trimmed and normalized
                    // through int.Parse, so " 042 " becomes "42".
                    var x = cmd.ExecuteScalar() as string;
                    if (x != null)
                        x = int.Parse(x.Trim()).ToString();

                    return x;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including version text that is not an integer, is logged, reported
                // to Sentry and turned into null, so callers must handle null.
                _logger.LogError(ex, "Die Versionsnummer konnte aus der DBVersion Tabelle nicht ausgelesen werden.");
                SentrySdk.CaptureException(ex, scope => scope.Level = SentryLevel.Error);
                return null;
            }
        }

        public ArchiveTreeModel GetArchiveTreeModel(bool withConfigNames)
        {
            var treeModel = _archiveNodeDao.LoadArchiveTree();

            // The tree is loaded in one call; each RekoLieferant node that has a config then gets
            // it replaced by a separate lookup that honours withConfigNames.
            foreach (var rekoLiefNode in treeModel.RekoLiefNodes)
            {
                if (rekoLiefNode.RekoLieferantConfig != null)
                {
                    // load it individually because it might not have been loaded as seperate object to
                    rekoLiefNode.RekoLieferantConfig = _rekoLieferantConfigDao
                        .FindOneByKey(rekoLiefNode.RekoLieferantConfig, withConfigNames);
                }
            }

            // add vertriebsweg2mainrekonode
            var dict = new Dictionary<int, int>();
            // Vertriebsweg ids 0, 10, 20 and 30 map to the Ids of the nodes carrying the four
            // fixed system GUIDs; each lookup must find a node, because its Id is read directly.
            var direktLiefNode = treeModel.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);
            dict.Add(0, direktLiefNode.Id);
            direktLiefNode = treeModel.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid10);
            dict.Add(10, direktLiefNode.Id);
            direktLiefNode = treeModel.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid20);
            dict.Add(20, direktLiefNode.Id);
            direktLiefNode = treeModel.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid30);
            dict.Add(30, direktLiefNode.Id);
            // Stored as an immutable dictionary, so callers cannot alter the model's mapping.
            treeModel.VertriebswegMappingDict = dict.ToImmutableDictionary();

            return treeModel;
        }

        public string CanRemoveNodeFromArchiveTreeModel(ArchiveNodePoco toDelete)
        {
            // Returns null when the node may be removed, otherwise a German message giving the
            // reason; this public form always applies the root check.
            return CanRemoveNodeFromArchiveTreeModel(toDelete, false);
        }

        private string CanRemoveNodeFromArchiveTreeModel(
            ArchiveNodePoco toDelete,
            bool alreadyRemoved)
        {
            if (toDelete == null)
                throw new ArgumentNullException(nameof(toDelete));

            // Checks run in order and the first failing one decides the message: system node,
            // root, children that are not special leaves, then stored references.
            if (toDelete.SystemGuid != null)
            {
                return "Vom System angelegte Fächer/Ordner können nicht gelöscht werden, sie können aber ausgeblendet werden.";
            }
            // With alreadyRemoved, a null Parent does not by itself block removal.
            if (!alreadyRemoved && toDelete.Parent == null)
            {
                return "Die Konfigurationsbaumwurzel kann nicht gelöscht werden.";
            }
            // Children that are RekoLieferant special leaves do not block removal; any other child
            // does, and a node without children passes.
            if (!toDelete.Children.All(c => c.IsRekoLieferantSpecialLeaf))
            {
                return "Das Fach kann nicht gelöscht werden, da es noch untergeordnete Fächer/Ordner hat.";
            }

            // do not require persisted toDelete because it is necessary that we find entities that are referencing foreign archivenodes
            var references = _archiveNodeDao.GetEntityTypesReferencingNode(toDelete);

            // ignore references that are inside the children
            references.Remove(typeof(ArchiveNodePoco));

            // Only entity types other than ArchiveNodePoco count, so the node may be removed when
            // nothing else references it.
            if (!references.Any())
            {
                return null;
            }
            else
            {
                return "Das Fach/der Ordner kann nicht gelöscht werden, da es für diesen bereits Belege gibt.";
            }
        }

        public void UpdateArchiveTreeModelValidate(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot)
        {
            // call Validate() outside of the transaction
            UpdateArchiveTreeModelValidateInternal(fromModel, toTreeRoot);
        }

        private (
            IReadOnlyCollection<ArchiveNodePoco> updated,
            ImmutableHashSet<ArchiveNodePoco> deleted,
            ICollection<(ArchiveNodePoco, ArchiveNodePoco)> updated2,
            List<ArchiveNodePoco> created) UpdateArchiveTreeModelValidateInternal(
                ArchiveTreeModel fromModel,
                ArchiveNodePoco toTreeRoot)
        {
            // Flattens the new tree in pre-order; below RekoLieferant nodes all children are
            // walked, elsewhere the special leaves are left out, so those leaves are neither
            // validated nor diffed.
            var toArchiveTreeNodes = ArchiveTreeModel.PreOrderList(
                toTreeRoot,
                n =>
                    n.Typ == ArchiveNodeTyp.RekoLieferantNode
                    ? n.Children // there shouldn't be children of a lieferantNode but you never know
                    : n.Children.Where(c => !c.IsRekoLieferantSpecialLeaf));

            // Every non-root node must be an allowed child of its parent; the first violation is
            // reported by name.
            var wrongParentNode = toArchiveTreeNodes
                .FirstOrDefault(n => n.Parent != null && !n.CanBeSubNodeOf(n.Parent));
            if (wrongParentNode != null)
            {
                throw new UserFriendlyErrorException(
                    $"Das Fach/der Ordner '{wrongParentNode.Name}' darf nicht unterhalb von '{wrongParentNode.Parent.Name}' sein.",
                    false);
            }

            // Ids must be unique within the new tree; two nodes both with Id 5, for example, fail
            // here.
            if (toArchiveTreeNodes.Count != toArchiveTreeNodes.Select(n => n.Id).Distinct().Count())
            {
                throw new ArgumentException($"Es gibt Knoten mit identischer ID (Primary Key), was nicht sein darf.");
            }

            // alle nicht mehr verfügbaren
            var deleted = fromModel.AllNodes.Except(toArchiveTreeNodes);
            // deleted holds the old nodes missing from the new tree; each is run through the
            // removal check, and a remaining node whose parent is in deleted makes the whole
            // update fail.
            if (deleted.Any())
            {
                foreach (var d in deleted)
                {
                    CanRemoveNodeFromArchiveTreeModel(d, true);
                }

                if (toArchiveTreeNodes.Any(n => deleted.Contains(n.Parent)))
                {
                    throw new Exception("Es wurde ein Knoten gelöscht, welcher aber noch als Vaterknoten im verbleibenden Baum ist.");
                }
            }

            // System nodes may never be in the deleted set.
            if (deleted.Any(n => n.SystemGuid != null))
                throw new UserFriendlyErrorException("Systemfächer/Systemordner können nicht gelöscht werden.", false);

            // Blank names are rejected with a user-facing message logged only at Information
            // level.
            if (toArchiveTreeNodes.Any(n => string.IsNullOrWhiteSpace(n.Name)))
                throw new UserFriendlyErrorException($"Ein Fach/Ordner in der Archivstruktur hat eine leere Bezeichnung.{Environment.NewLine}Bitte vergeben Sie eine Bezeichnung.",
                    false,
                    LogLevel.Information);

            // match updated


            var (updated, updated2) = toArchiveTreeNodes.Select(newPoco =>
            {
                // detektiert neue über den primary key!
                return
                    fromModel.AllNodes.TryGetValue(newPoco, out var pocoOld)
                    ? (newPoco, pocoOld)
                    : (newPoco, null);
            }).SplitBy(x => x.Item2 != null);

            // new

            var created = updated2.Select(x => x.Item1).ToList();

            // updated holds the new/old pairs found in fromModel.AllNodes by key, updated2 holds
            // the new nodes without a match, and created is taken from those; the tuple returns
            // all new nodes, deleted, matched pairs and created.
            return (toArchiveTreeNodes, deleted, updated, created);
        }

        public bool UpdateArchiveTreeModel(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot)
        {
            // Set by the helper methods whenever a change affects matching, such as changed
            // GHKennungen, changed config names, or inserted and deleted RekoLieferant nodes.
            var isMatchingNecessary = false;
            // Validation and all writes run inside one RepeatableRead transaction, committed only
            // if every step succeeds.
            _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);
            // Stays empty if the failure happens before the tree is serialized, as with validation
            // errors.
            var debugString = "";
            try
            {
                var (toArchiveTreeNodes, deleted, updated2, created) = UpdateArchiveTreeModelValidateInternal(fromModel, toTreeRoot);

                // on purpose create new sort indices
                ArchiveTreeModel.UpdateSortIndexGlobal(toArchiveTreeNodes);

                // After global renumbering, each node's relative index is set to the same global
                // value, so sibling order follows the pre-order of the new tree.
                foreach (var n in toArchiveTreeNodes)
                {
                    n.SortIndexRelative = n.SortIndexGlobal;
                }

                // UTF-8 without byte-order mark, so the decoded debug text does not start with a
                // BOM character.
                var utf8Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
                using (var memoryStream = new MemoryStream())
                using (var sw = new StreamWriter(memoryStream, utf8Encoding))
                using (var writer = new JsonTextWriter(sw))
                {
                    // The JSON exists only for the error log; PreserveReferencesHandling writes
                    // each object once and refers back to it with $ref, so parent/child cycles do
                    // not recurse.
                    new JsonSerializer()
                    {
                        Formatting = Formatting.Indented,
                        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                        PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    }.Serialize(writer, toTreeRoot);
                    // Flushing pushes the buffered text into the memory stream before its bytes
                    // are read.
                    writer.Flush();
                    debugString = utf8Encoding.GetString(memoryStream.ToArray());
                }

                foreach (var x in toArchiveTreeNodes)
                {
                    // Names are trimmed before saving, null becomes empty, and a RekoLieferant
                    // config always takes its node's name.
                    x.Name = x.Name?.Trim() ?? "";

                    if (x.RekoLieferantConfig != null)
                        x.RekoLieferantConfig.Name = x.Name;
                }

                // update data base
                UpdateCreatedNodes(updated2, created, ref isMatchingNecessary);
                // Created nodes are inserted first, then matched pairs updated, then removed nodes
                // deleted; each step can set isMatchingNecessary.
                UpdateUpdatedNodes(updated2, ref isMatchingNecessary);
                UpdateDeletedNodes(deleted, ref isMatchingNecessary);

                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Any error rolls back all three write steps and rethrows after logging the JSON
                // of the requested tree.
                _txManager.RollbackTransaction();
                _logger.LogError(ex, $"Fehler beim Aktualisieren der Archivstruktur auf die neuen Werte:\n{debugString}");
                throw;
            }

            return isMatchingNecessary;
        }

        public IDictionary<string, ArchiveNodePoco> GetGHKennungToRekoLieferant(ArchiveTreeModel model)
        {
            var dict = new Dictionary<string, ArchiveNodePoco>();
            // Nodes are visited from highest to lowest SortIndexGlobal and later writes overwrite
            // earlier ones, so a GHKennung shared by nodes with indices 2 and 5 ends up mapped to
            // the node with index 2.
            foreach (var rl in model.RekoLiefNodes
                .Where(r => !string.IsNullOrWhiteSpace(r.RekoLieferantConfig?.GHKennungen))
                .OrderByDescending(n => n.SortIndexGlobal))
            {
                foreach (var ghKennung in rl.RekoLieferantConfig.GetGHKennungen())
                {
                    dict[ghKennung] = rl; // overwrite to have sortindex 0
                }
            }

            return dict;
        }

        public IDictionary<int, IList<string>> GetRekoLieferantNodeIdToGHKennung(ArchiveTreeModel model)
        {
            // Maps node Id to its GHKennungen list; nodes without a config or with blank
            // GHKennungen are left out.
            var dict = new Dictionary<int, IList<string>>();
            foreach (var rl in model.RekoLiefNodes
                .Where(r => !string.IsNullOrWhiteSpace(r.RekoLieferantConfig?.GHKennungen)))
            {
                // overwrite with latest values
                dict[rl.Id] = rl.RekoLieferantConfig.GetGHKennungen();
            }

            return dict;
        }

        public IDictionary<string, ArchiveNodePoco> GetWawiNameToRekoLieferant(ArchiveTreeModel model)
        {
            // All stored names are read, blanks dropped, and grouped by trimmed upper-case name
            // with the owning config as element; groups whose configs all share one key go to
            // good, the rest to duplicates.
            var (good, duplicates) = _rekoLieferantConfigNameDao
                .ReadAll(false)
                .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                .GroupBy(
                    g => g.Name.Trim().ToUpperInvariant(),
                    x => x.RekoLieferantConfig)
                .SplitBy(g => g.Distinct(RekoLieferantConfigPoco.KeyEqComparer).Count() == 1);

            // Duplicates are only logged, listing for each shared name the node Ids of its configs
            // ordered by SortIndexGlobal.
            if (duplicates.Any())
            {
                _logger.LogInformation("Die Lieferantennamen sind mehreren Lieferanten zugeordnet und werden " +
                    "dem ersten zugeordnet: {duplicates}",
                    string.Join(
                        "; ",
                        duplicates
                            .Select(g => "'" + g.Key + "' ArchiveNodePoco Ids: " +
                            string.Join(
                                ", ",
                                g.Select(rlc => model.RekoLiefNodes.Single(l => rlc.EqualsKey(l.RekoLieferantConfig))) // JupiterDll test #16965: instances are not EXACT the same!
                                    .OrderBy(n => n.SortIndexGlobal)
                                    .Select(x => x.Id)))));
            }

            // Every group maps to the node with the lowest SortIndexGlobal among its configs:
            // "Alpha " on config 3 and "ALPHA" on config 7 share the key ALPHA and resolve to
            // whichever node sorts first. Single needs exactly one node per config key, else it
            // throws. Keys are upper case, so lookups must use trimmed upper-case names.
            return good.Concat(duplicates)
                .ToDictionary(g => g.Key, g => g.Select(rlc => model.RekoLiefNodes.Single(l => rlc.EqualsKey(l.RekoLieferantConfig))) // JupiterDll test #16965: instances are not EXACT the same!
                    .OrderBy(n => n.SortIndexGlobal)
                    .First());
        }

        public List<ArchiveNodePoco> ImportAddDirektlieferanten(ICollection<ArchiveNodePoco> newArchiveNodes,
            ICollection<RekoLieferantConfigPoco> newRekoLieferantConfigs,
            ICollection<RekoLieferantConfigNamePoco> newRekoLieferantConfigNames)
        {
            var newRekoLiefs = new List<ArchiveNodePoco>();

            // Only RekoLieferant nodes are imported; other node types in the input are ignored
            // here.
            var allRekos = newArchiveNodes.Where(d => d.Typ == ArchiveNodeTyp.RekoLieferantNode);
            // New nodes go under the node carrying DirektLiefGuid; its current children are loaded
            // without relations.
            var direktLiefParent = _archiveNodeDao.FindBySystemGuid(ArchiveTreeService.DirektLiefGuid);
            var direktLiefChildren = _archiveNodeDao.FindByFKeyParent(direktLiefParent, includeRelations: false);
            // A new node whose name equals an existing child's name exactly, case included, is
            // skipped and logged; the rest are imported.
            var (ignored, remaining) = allRekos
                .SplitBy(reko => direktLiefChildren.Any(n => n.Name == reko.Name));

            foreach (var i in ignored)
            {
                _logger.LogInformation("Überspringe den Import von {name} da es diesen exakt schon bei den Direktlieferanten gibt.", i.Name);
            }

            // With nothing left to import, no sort index is touched and an empty list is returned.
            if (!remaining.Any())
                return newRekoLiefs;

            // Numbering starts at the SortIndexRelative of the first child as returned by the DAO,
            // or at 1 when the parent has no children.
            var lastAddedPos = direktLiefChildren.FirstOrDefault()?.SortIndexRelative ?? 1;

            // sonstige immer an letzter Stelle
            var isSonstigeFirst = direktLiefChildren
                .OrderBy(n => n, ArchiveNodePoco.SortComparerRelative)
                .FirstOrDefault()?.SystemGuid == ArchiveTreeService.SonstLiefGuid.Guid;
            // When the Sonstige node sorts first, numbering starts one higher and one child is
            // left out of the merge below, so its own index is not rewritten.
            if (isSonstigeFirst)
                lastAddedPos++;

            ArchiveNodePoco precedingDirektLief = null;
            var nredek = new List<ArchiveNodePoco>();
            var combo = new List<(ArchiveNodePoco, List<ArchiveNodePoco>)>();
            // Existing children and new nodes are merged by name, ties broken by Id; each existing
            // child opens a group that collects the new nodes after it, and new nodes before the
            // first existing child form a group with a null head.
            foreach (var x in direktLiefChildren.Skip(isSonstigeFirst ? 1 : 0) // skip first elem
                .Concat(remaining)
                .OrderBy(n => n.Name) // Important! Since the number of imported and existing direkt liefs is unknown when updating the indices, we sort before
                .ThenBy(n => n.Id)) // if the name is the same
            {
                // add all rekoliefs before the next DirektLief
                if (direktLiefChildren.Contains(x))
                {
                    // Closes the group gathered so far under the previous existing child, which is
                    // null for the first group.
                    combo.Add((precedingDirektLief, nredek));

                    precedingDirektLief = x;
                    nredek = new List<ArchiveNodePoco>();
                }
                else
                {
                    nredek.Add(x);
                }
            }

            // The last group is closed after the loop, so new nodes that sort after every existing
            // child are kept.
            combo.Add((precedingDirektLief, nredek));

            // The null-headed group comes first, then the others in the existing children's
            // relative order; each group numbers its head, then its new nodes. Starting at 1 with
            // existing B and D and new A, C and E, the groups (null,[A]), (B,[C]), (D,[E]) give
            // A=1, B=2, C=3, D=4, E=5.
            foreach (var i in combo.OrderByDescending(x => x.Item1 == null /* first*/).ThenBy(x => x.Item1, ArchiveNodePoco.SortComparerRelative))
            {
                if (i.Item1 != null )
                    i.Item1.SortIndexRelative = lastAddedPos++;

                foreach (var x in i.Item2)
                    x.SortIndexRelative = lastAddedPos++;
            }
                
            // Only existing children are updated here; new nodes store their indices when inserted
            // below.
            _archiveNodeDao.Update(combo.Select(x => x.Item1)
                .Where(x => x != null));

            // Inserting in the new relative order keeps the debug log and the result list in
            // display order.
            foreach (var reko in remaining.OrderBy(n => n, ArchiveNodePoco.SortComparerRelative)) // keep order
            {
                // link the new rekos to their configs
                var dbConfig = newRekoLieferantConfigs.Single(r => r.EqualsKey(reko.RekoLieferantConfig));
                // Each new node needs exactly one config with the same key in
                // newRekoLieferantConfigs, otherwise Single throws; its names are picked by that
                // key as well.
                var configNames = newRekoLieferantConfigNames
                    .Where(r => r.RekoLieferantConfig.EqualsKey(dbConfig));

                // The config is inserted before its names and its node, and the names are rebound
                // to the inserted config instance.
                _rekoLieferantConfigDao.Insert(dbConfig);
                foreach (var x in configNames)
                {
                    x.RekoLieferantConfig = dbConfig;
                }

                _rekoLieferantConfigNameDao.Insert(configNames);

                // The node is attached to the parent loaded above and linked to the inserted
                // config before it is stored.
                reko.Parent = direktLiefParent;
                reko.RekoLieferantConfig = dbConfig;
                _archiveNodeDao.Insert(reko);

                newRekoLiefs.Add(reko);

                // create sub nodes
                var node = reko.CreateRekoSubNodes(false, false, true, true);
                // The sub nodes built by CreateRekoSubNodes are stored after their parent node.
                _archiveNodeDao.Insert(node);

                _logger.LogDebug($"Lieferant {reko.Name} mit folgenden Matchingnamen angelegt: {string.Join(", ", configNames.Select(c => c.Name))}");
            }
            
            return newRekoLiefs;
        }

        public List<ArchiveNodePoco> CreateDirektLieferanten(ICollection<string> names)
        {
            var newRekoLiefs = new List<ArchiveNodePoco>();
            var newRekoConfigs = new List<RekoLieferantConfigPoco>();
            var newRekoConfigNames = new List<RekoLieferantConfigNamePoco>();

            // id advances by two per name: the pre-increment sets config, node and sort indices,
            // and the post-increment on the name's Id bumps it again, so names X and Y get ids 1
            // and 3, distinct across the batch.
            var id = 0;
            foreach (var name in names)
            {
                id++;
                var config = RekoLieferantConfigPoco.CreateDefault();
                config.Id = id;
                config.ForderungMailAdresse = string.Empty;
                config.Name = name;

                var reko = new ArchiveNodePoco
                {
                    Id = id,
                    SortIndexRelative = id,
                    SortIndexGlobal = id,
                    Name = name,
                    AktivStatus = ArchiveNodeAktivStatus.Aktiv,
                    Typ = ArchiveNodeTyp.RekoLieferantNode,
                    RekoLieferantConfig = config,
                };

                var rekoConfigName = new RekoLieferantConfigNamePoco
                {
                    Id = id++,
                    Name = name,
                    SortIndex = 1,
                    RekoLieferantConfig = reko.RekoLieferantConfig,
                };

                newRekoLiefs.Add(reko);
                newRekoConfigs.Add(reko.RekoLieferantConfig);
                newRekoConfigNames.Add(rekoConfigName);
            }

            var result = new List<ArchiveNodePoco>();

            // add them in one transaction to the data base
            try
            {
                // All inserts and sort-index updates of the import share one transaction; a
                // failure rolls back all of them and rethrows. Names already present under the
                // parent are skipped, so the result can be shorter than names.
                _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);

                result = ImportAddDirektlieferanten(newRekoLiefs, newRekoConfigs, newRekoConfigNames);

                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }

            return result;
        }

        public void AddLiefNameToRekoLieferantConfig(string name, ArchiveNodePoco rekoLieferant)
        {
            // load the config per id to have all names!
            try
            {
                _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);

                var config = _rekoLieferantConfigDao.FindOneByKey(rekoLieferant.RekoLieferantConfig, includeRelations: true);
                // Stored names are compared exactly, case included; an equal name leaves the
                // config unchanged, but the transaction is still committed.
                if (!config.Names.Any(n => n.Name.Equals(name)))
                {
                    // The new name gets the highest SortIndex plus one, or 1 when the config has
                    // no names, since Max over nullable values returns null on an empty set;
                    // indices 1 and 2 give 3.
                    var sortIndex = config.Names.Max(n => (int?)n.SortIndex).GetValueOrDefault();
                    var newRekoConfigName = new RekoLieferantConfigNamePoco
                    {
                        // duplicate code from import method above
                        Name = name,
                        RekoLieferantConfig = config,
                        SortIndex = sortIndex + 1
                    };

                    _rekoLieferantConfigNameDao.Insert(newRekoConfigName);
                }
                _txManager.CommitTransaction();
            }
            catch
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public IDictionary<string, ArchiveNodePoco> CheckLieferantenNamesExist(ICollection<string> names)
        {
            var tree = GetArchiveTreeModel(false);
            var dict = GetWawiNameToRekoLieferant(tree);

            // Keeps only the entries whose key equals one of the given names exactly; since keys
            // are trimmed upper case, names must come in that form to match, and names without a
            // match are absent from the result.
            return dict
                .Join(
                    names.Distinct(),
                    pair => pair.Key,
                    s => s,
                    (pair, enumerable) => pair)
                .ToDictionary(k => k.Key, pair => pair.Value);
        }

        private void UpdateUpdatedNodes(
            ICollection<(ArchiveNodePoco, ArchiveNodePoco)> updated,
            ref bool isMatchingNecessary)
        {
            // Nodes and configs are collected and written in two batches after the loop, while
            // name rows are deleted, inserted or updated per node inside it.
            List<ArchiveNodePoco> archiveNodePocos = new List<ArchiveNodePoco>();
            List<RekoLieferantConfigPoco> rekoLieferantConfigPocos = new List<RekoLieferantConfigPoco>();

            // name, type and sortindex could have cahnged for normal elements

            foreach (var (newPoco, oldPoco) in updated)
            {
                // SystemGuid may not change between the old and new state; a mismatch aborts the
                // whole update.
                if (newPoco.SystemGuid != oldPoco.SystemGuid)
                {
                    throw new ArgumentException("Die SystemGuid hat sich vom alten zum neuen Zustand geändert, was nicht möglich ist.");
                }

                // Only the node itself and its direct parent are examined for the Papierkorb GUID.
                var isInPapierkorb =
                     // never add an rekoconfig to a syspoco
                     newPoco.SystemGuid == ArchiveTreeService.PapierkorbGuid.Guid
                     // or if there is an a parent syspoco!
                      || (newPoco.Parent?.SystemGuid == ArchiveTreeService.PapierkorbGuid.Guid);
                // just update sort index (is not updated by ef core since this object is loaded from eftracker backend)
                if (isInPapierkorb)
                {
                    // For those nodes only a changed SortIndexRelative is saved, copied onto a
                    // freshly loaded instance; other changes to them are not written.
                    if (newPoco.SortIndexRelative != oldPoco.SortIndexRelative)
                    {
                        var x = _archiveNodeDao.FindOneByKey(newPoco, true);
                        x.SortIndexRelative = newPoco.SortIndexRelative;
                        archiveNodePocos.Add(x);
                    }
                }
                else
                {
                    archiveNodePocos.Add(newPoco);
                }

                // IsAuswahlRekoFKey cannot be changed! this value is defined dependent on the type
                if (newPoco.RekoLieferantConfig?.Id != oldPoco.RekoLieferantConfig?.Id)
                {
                    // Because the config Id must match, a node with a config in the new state also
                    // had one in the old state, which the name comparison below relies on.
                    throw new Exception("RekoLieferantConfig objects should never be switched to another primary key, or be created or deleted!");
                }

                // A changed GHKennungen string marks matching as necessary.
                if (oldPoco.RekoLieferantConfig?.GHKennungen != newPoco.RekoLieferantConfig?.GHKennungen)
                {
                    isMatchingNecessary = true;
                }

                // Configs of Papierkorb nodes are not saved, but their names are still compared
                // and written.
                if (newPoco.RekoLieferantConfig != null)
                {
                    if (!isInPapierkorb)
                    {
                        rekoLieferantConfigPocos.Add(newPoco.RekoLieferantConfig);
                    }

                    // match names per sort priority and check for changes
                    var newNames = newPoco.RekoLieferantConfig
                        .Names.ToLookup(x => x.Name.ToLower()) // compare them so that it doesn't matters if user changes the order
                        .Select(x => x.OrderBy(y => y.SortIndex).First())
                        .OrderBy(y => y.SortIndex)
                        .ToList();

                    // (sollten es in wirklichkeit immer nur 4 namen geben)
                    var oldNames = oldPoco.RekoLieferantConfig.Names.OrderBy(y => y.SortIndex).ToList();

                    // New names are deduplicated case-insensitively, keeping the lowest SortIndex
                    // per name, and both lists are ordered by SortIndex; surplus old names at the
                    // end are deleted and surplus new names appended, so old Alpha, Beta, Gamma
                    // against new Alpha, Delta deletes Gamma.
                    if (newNames.Count < oldNames.Count)
                    {
                        isMatchingNecessary = true;
                        _rekoLieferantConfigNameDao.Delete(oldNames.Skip(newNames.Count));
                    }

                    if (newNames.Count > oldNames.Count)
                    {
                        isMatchingNecessary = true;
                        _rekoLieferantConfigNameDao.Insert(newNames.Skip(oldNames.Count));
                    }

                    // if there are to update...
                    if (newNames.Count > 0)
                    {
                        // The remaining pairs are compared by position; a changed name or
                        // SortIndex makes the new row take the old row's Id and be updated, so in
                        // the example Delta overwrites Beta's row.
                        var updateList = newNames.Zip(
                            oldNames,
                            (@new, old) => (@new, old))
                            .Where(x => x.@new.SortIndex != x.old.SortIndex
                            || x.@new.Name != x.old.Name)
                            .Select(x =>
                            {
                                x.@new.Id = x.old.Id;
                                return x.@new;
                            }) // configre id attrib
                            .ToList();

                        if (updateList.Any())
                        {
                            isMatchingNecessary = true;
                            _rekoLieferantConfigNameDao.Update(updateList);
                        }
                    }
                }
            }

            // Node updates are written after all name changes; for Papierkorb nodes the list holds
            // the reloaded instances, not the incoming ones.
            _archiveNodeDao.Update(archiveNodePocos);
            _rekoLieferantConfigDao.Update(rekoLieferantConfigPocos);
        }

        /// <summary>
        /// Löscht die entfernten Knoten, tiefste zuerst, damit kein gelöschter Knoten noch Vater
        /// eines anderen ist; mit einem Reko-Lieferanten-Knoten auch dessen Konfiguration und
        /// Namen, was ein neues Matching nötig macht.
        /// </summary>
        private void UpdateDeletedNodes(
            IEnumerable<ArchiveNodePoco> deleted,
            ref bool isMatchingNecessary)
        {
            // Counts ancestors through Parent: the root has depth 0, its child 1, a grandchild 2.
            int Depth(ArchiveNodePoco n)
            {
                var depth = 0;
                for (var p = n.Parent; p != null; p = p.Parent)
                    depth++;
                return depth;
            }

            // ToList fixes the order before deleting; a node's config names are deleted before the
            // config itself.
            foreach (var node in deleted.OrderByDescending(Depth).ToList())
            {
                _archiveNodeDao.Delete(node);
                if (node.RekoLieferantConfig != null)
                {
                    if (node.RekoLieferantConfig.Names != null)
                        _rekoLieferantConfigNameDao.Delete(node.RekoLieferantConfig.Names);
                    _rekoLieferantConfigDao.Delete(node.RekoLieferantConfig);
                    isMatchingNecessary = true;
                }
            }
        }

        private void UpdateCreatedNodes(
            ICollection<(ArchiveNodePoco, ArchiveNodePoco)> updated,
            List<ArchiveNodePoco> created,
            ref bool isMatchingNecessary)
        {
            // Each created node must have a parent that lists it among its children and must not
            // be a system node; these checks cover every node before anything is inserted.
            foreach (var n in created)
            {
                if (n.Parent == null)
                    throw new ArgumentException("Inserted another root is not possible.");
                if (!n.Parent.Children.Contains(n))
                    throw new ArgumentException("The newly inserted nodes are not a full cyclic object model.");

                if (n.SystemGuid != null)
                    throw new ArgumentException("Standardknoten im Archivbaum können nicht vom Benutzer angelegt werden.");
            }

            // bottom up
            var added = new List<ArchiveNodePoco>();
            // Each pass inserts one node whose parent already exists, so the list shrinks by one
            // per pass; the caller's list ends up empty.
            while (created.Any())
            {
                // just use next in list
                var candidate = created.First();

                // Walks up through created parents until it finds a node whose parent is already
                // inserted or is a matched existing node; for C under B under A under an existing
                // node, starting at C, the walk ends at A, which is inserted first, and later
                // passes insert B, then C.
                var counter = 0;
                while (
                    !added.Any(i => i.EqualsKey(candidate.Parent))
                    && !updated.Any(u => u.Item1.EqualsKey(candidate.Parent)))
                {
                    counter++;
                    // More than 100 steps up is treated as a malformed tree, which also ends an
                    // endless walk through a parent cycle.
                    if (counter > 100)
                    {
                        // wrong movement, or creation in created list!
                        throw new ArgumentException("Something is wrong with the new nodes, since we found a node with an insertion depth of more than 100.");
                    }

                    try
                    {
                        // The parent must be exactly one node in created; none or several throw
                        // and are wrapped in an ArgumentException.
                        candidate = created.Single(c => c.EqualsKey(candidate.Parent));
                    }
                    catch (Exception e)
                    {
                        throw new ArgumentException("Something is wrong with the new nodes, since the parent of the inserted node was neither a existing node nor a inserted one.", e);
                    }
                }

                var mustBeInsertedNow = candidate;
                created.Remove(mustBeInsertedNow);
                added.Add(mustBeInsertedNow);

                // upsert reko poco 
                if (mustBeInsertedNow.Typ == ArchiveNodeTyp.RekoLieferantNode)
                {
                    // reuse the created container in erp backup import
                    var rlc = mustBeInsertedNow.RekoLieferantConfig ?? (mustBeInsertedNow.RekoLieferantConfig = RekoLieferantConfigPoco.CreateDefault());
                    // A RekoLieferant node keeps its config or gets a default one, which takes the
                    // node's name and is inserted together with its names before the node.
                    rlc.Name = mustBeInsertedNow.Name;
                    _rekoLieferantConfigDao.Insert(rlc);
                    _rekoLieferantConfigNameDao.Insert(rlc.Names);
                    isMatchingNecessary = true;
                }
                else
                {
                    // to be sane
                    mustBeInsertedNow.RekoLieferantConfig = null;
                }

                // The node row is inserted last, after any config it refers to.
                _archiveNodeDao.Insert(mustBeInsertedNow);
            }
        }
    }
}
