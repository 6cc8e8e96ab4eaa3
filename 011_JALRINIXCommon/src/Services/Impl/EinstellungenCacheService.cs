/*
 * Wraps the concrete EinstellungenService with a read cache for the settings record and for both
 * variants of the archive tree model. Every write is forwarded and then, in a finally block,
 * clears all three cached values, so the next read reloads even if the write threw. Cached reads
 * use double-checked locking on one ReaderWriterLockSlim and return a copy rather than the cached
 * reference. All other reads pass straight through on each call.
 */
namespace JALRINIX.Common.Services.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using QUAVABEX.Disposable;

    using JALRINIX.Common.Model.Data;
    using JALRINIX.Common.Model.Poco;

    using Microsoft.Extensions.Logging;

    using Unity;

    /// <inheritdoc cref="IEinstellungenService"/>
    public class EinstellungenCacheService : IEinstellungenService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// The concrete EinstellungenService from the constructor. It is the source for every cache
        /// load and the target for every forwarded call.
        /// </summary>
        private readonly IEinstellungenService _einstellungenServiceImplementation;

        // Beide leseQuellen für den cache zusammen benutzen einen gemeinsames ReaderWriter-Lock
        private readonly ReaderWriterLockSlim _cachedLck = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Null means not loaded yet or invalidated. Otherwise it holds the CopyWithIsNotPersisted
        /// result of the wrapped service's settings.
        /// </summary>
        private EinstellungenPoco _cachedEinstellungen;

        /// <summary>
        /// Holds the Copy of GetArchiveTreeModel(true); it is null until first requested or after
        /// invalidation.
        /// </summary>
        private ArchiveTreeModel _cachedArchiveTreeModelWithNames;
        /// <summary>
        /// Holds the Copy of GetArchiveTreeModel(false) and is filled and cleared independently of
        /// the variant with names.
        /// </summary>
        private ArchiveTreeModel _cachedArchiveTreeModelWithout;

        /// <summary>
        /// Unity uses this constructor. Its parameter is the concrete EinstellungenService type, so
        /// it is resolved by class rather than through an IEinstellungenService registration.
        /// </summary>
        [InjectionConstructor]
        public EinstellungenCacheService(ILogger logger, EinstellungenService einstellungenServiceImplementation)
        {
            _logger = logger;
            _einstellungenServiceImplementation = einstellungenServiceImplementation;

            _logger.LogDebug("Object instantiated.");
        }

        public void InvalidateCache()
        {
            _logger.LogDebug("Einstellungen-Cache wird als ungültig markiert.");

            // The write lock waits for current readers and blocks new ones, so no reader sees some
            // fields cleared and others still old. All three values are dropped together,
            // whichever write triggered this.
            using (new ExecuteAroundLifetime(_cachedLck.EnterWriteLock, _cachedLck.ExitWriteLock))
            {
                _cachedEinstellungen = null;
                _cachedArchiveTreeModelWithNames = null;
                _cachedArchiveTreeModelWithout = null;
            }

            _logger.LogDebug("Einstellungen-Cache wurde als ungültig markiert.");
        }

        public void Set(EinstellungenPoco data)
        {
            // The finally block clears the cache even when the wrapped write throws, so a partly
            // completed write cannot leave stale cached values behind.
            try
            {
                _einstellungenServiceImplementation.Set(data);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public void Set(FibuParameterPoco data)
        {
            try
            {
                _einstellungenServiceImplementation.Set(data);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public void DisableWebservice()
        {
            try
            {
                _einstellungenServiceImplementation.DisableWebservice();
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        [Obsolete("Nur für Tests und für kurz laufende Skripts!!! Auf keinen Fall in Produktion verwenden!")]
        public void Override(EinstellungenPoco einstellungen, bool? isInNachtmodus)
        {
            try
            {
                _einstellungenServiceImplementation.Override(einstellungen, isInNachtmodus);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public void SetErwartetFibuExportBemerkung(string bemerkung)
        {
            try
            {
                _einstellungenServiceImplementation.SetErwartetFibuExportBemerkung(bemerkung);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        /// <summary>
        /// Validation is also followed by invalidation, whether it returns normally or throws.
        /// </summary>
        public void UpdateArchiveTreeModelValidate(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot)
        {
            try
            {
                _einstellungenServiceImplementation.UpdateArchiveTreeModelValidate(fromModel, toTreeRoot);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public bool UpdateArchiveTreeModel(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot)
        {
            try
            {
                // The return value is evaluated first, then the finally block clears the cache
                // before the caller receives the result.
                return _einstellungenServiceImplementation.UpdateArchiveTreeModel(fromModel, toTreeRoot);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public List<ArchiveNodePoco> ImportAddDirektlieferanten(ICollection<ArchiveNodePoco> newArchiveNodes, ICollection<RekoLieferantConfigPoco> newRekoLieferantConfigs, ICollection<RekoLieferantConfigNamePoco> newRekoLieferantConfigNames)
        {
            try
            {
                return _einstellungenServiceImplementation.ImportAddDirektlieferanten(newArchiveNodes, newRekoLieferantConfigs, newRekoLieferantConfigNames);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public List<ArchiveNodePoco> CreateDirektLieferanten(ICollection<string> names)
        {
            try
            {
                return _einstellungenServiceImplementation.CreateDirektLieferanten(names);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public void AddLiefNameToRekoLieferantConfig(string name, ArchiveNodePoco rekoLieferant)
        {
            try
            {
                _einstellungenServiceImplementation.AddLiefNameToRekoLieferantConfig(name, rekoLieferant);
            }
            finally
            {
                ((IEinstellungenService)this).InvalidateCache();
            }
        }

        public EinstellungenPoco GetEinstellungen()
        {
            EinstellungenPoco einstellungenLocal;
            // Fast path: a shared read lock, which many threads may hold at once, is held only
            // long enough to copy the reference.
            using (new ExecuteAroundLifetime(_cachedLck.EnterReadLock, _cachedLck.ExitReadLock))
            {
                einstellungenLocal = _cachedEinstellungen;
            }

            if (einstellungenLocal == null)
            {
                // Only one thread at a time can hold the upgradeable read lock. Concurrent misses
                // therefore queue here, and only the first one loads; the others find its value on
                // the re-check.
                using (new ExecuteAroundLifetime(_cachedLck.EnterUpgradeableReadLock, _cachedLck.ExitUpgradeableReadLock))
                {
                    // Re-Check (wichtig für threadsafety)
                    einstellungenLocal = _cachedEinstellungen;
                    if (einstellungenLocal == null)
                    {
                        _logger.LogDebug("Speichere neuen Einstellungen-Cache...");

                        // The load runs while plain readers can still hold the read lock. What
                        // gets stored is the result of CopyWithIsNotPersisted, not the object
                        // returned by the wrapped service.
                        einstellungenLocal = _einstellungenServiceImplementation.GetEinstellungen().CopyWithIsNotPersisted();
                        // Entering the write lock from the upgradeable lock waits until current
                        // readers have left, then publishes the new value.
                        using (new ExecuteAroundLifetime(_cachedLck.EnterWriteLock, _cachedLck.ExitWriteLock))
                        {
                            _cachedEinstellungen = einstellungenLocal;
                        }
                    }
                    else
                    {
                        _logger.LogTrace("Verwende Einstellungen-Cache...");
                    }
                }
            }
            else
            {
                _logger.LogTrace("Verwende Einstellungen-Cache...");
            }

            // Callers receive the result of CopyWithIsNotPersisted on the cached object rather
            // than the cached reference itself.
            return einstellungenLocal.CopyWithIsNotPersisted();
        }

        /// <summary>
        /// Uses the same double-checked pattern as GetEinstellungen, with withConfigNames choosing
        /// the field. For example, a call with true neither reads nor fills
        /// _cachedArchiveTreeModelWithout.
        /// </summary>
        public ArchiveTreeModel GetArchiveTreeModel(bool withConfigNames)
        {
            ArchiveTreeModel archiveTreeModel;
            using (new ExecuteAroundLifetime(_cachedLck.EnterReadLock, _cachedLck.ExitReadLock))
            {
                archiveTreeModel = withConfigNames ? _cachedArchiveTreeModelWithNames : _cachedArchiveTreeModelWithout;
            }

            if (archiveTreeModel == null)
            {
                using (new ExecuteAroundLifetime(_cachedLck.EnterUpgradeableReadLock, _cachedLck.ExitUpgradeableReadLock))
                {
                    // Re-Check (wichtig für threadsafety)
                    archiveTreeModel = withConfigNames ? _cachedArchiveTreeModelWithNames : _cachedArchiveTreeModelWithout;
                    if (archiveTreeModel == null)
                    {
                        _logger.LogDebug("Speichere neuen ArchiveTreeModel-Cache...");

                        // The Copy result is stored, not the model returned by the wrapped
                        // service.
                        archiveTreeModel = _einstellungenServiceImplementation.GetArchiveTreeModel(withConfigNames).Copy();

                        using (new ExecuteAroundLifetime(_cachedLck.EnterWriteLock, _cachedLck.ExitWriteLock))
                        {
                            // Only the field for the requested variant is set; the other keeps
                            // whatever it held.
                            if (withConfigNames)
                            {
                                _cachedArchiveTreeModelWithNames = archiveTreeModel;
                            }
                            else
                            {
                                _cachedArchiveTreeModelWithout = archiveTreeModel;
                            }
                        }
                    }
                    else
                    {
                        _logger.LogTrace("Verwende ArchiveTreeModel-Cache...");
                    }
                }
            }
            else
            {
                _logger.LogTrace("Verwende ArchiveTreeModel-Cache...");
            }

            // Each call returns Copy of the cached tree, never the cached reference.
            return archiveTreeModel.Copy();
        }

        /// <summary>
        /// Fibu parameters are not cached and are fetched from the wrapped service on every call.
        /// </summary>
        public List<FibuParameterPoco> GetFibuParameter()
        {
            return _einstellungenServiceImplementation.GetFibuParameter();
        }

        public FibuParameterPoco GetFibuParameter(ArchiveNodePoco vw)
        {
            return _einstellungenServiceImplementation.GetFibuParameter(vw);
        }

        /// <summary>
        /// The Nachtmodus values are read live from the wrapped service on each access.
        /// </summary>
        public bool IsNachtmodus => _einstellungenServiceImplementation.IsNachtmodus;

        public TimeSpan NachtmodusStart => _einstellungenServiceImplementation.NachtmodusStart;

        public TimeSpan NachtmodusEnde => _einstellungenServiceImplementation.NachtmodusEnde;

        /// <summary>
        /// Handlers are attached directly to the wrapped service's event, so it raises them, and
        /// cache invalidation does not affect subscriptions.
        /// </summary>
        public event EventHandler<bool> NachtmodusChanged
        {
            add
            {
                _einstellungenServiceImplementation.NachtmodusChanged += value;
            }

            remove
            {
                _einstellungenServiceImplementation.NachtmodusChanged -= value;
            }
        }

        public bool CanImportDemodata()
        {
            return _einstellungenServiceImplementation.CanImportDemodata();
        }

        public string GetFibuExportPath()
        {
            return _einstellungenServiceImplementation.GetFibuExportPath();
        }

        public string GetErwartetFibuExportBemerkung()
        {
            return _einstellungenServiceImplementation.GetErwartetFibuExportBemerkung();
        }

        /// <summary>
        /// The defaults are not cached; each call goes to the wrapped service.
        /// </summary>
        public EinstellungenPoco GetDefaultEinstellungen()
        {
            return _einstellungenServiceImplementation.GetDefaultEinstellungen();
        }

        public string GetMainDbVersion()
        {
            return _einstellungenServiceImplementation.GetMainDbVersion();
        }

        /// <summary>
        /// Validiert ob die übergebene Node mit der GUID und dem Namen gelöscht werden darf
        /// </summary>
        /// <param name="toDelete">der zu löschende <see cref="ArchiveNodePoco"/></param>
        /// <returns><c>null</c> oder ein Fehlermeldungs-String</returns>
        public string CanRemoveNodeFromArchiveTreeModel(ArchiveNodePoco toDelete)
        {
            return _einstellungenServiceImplementation.CanRemoveNodeFromArchiveTreeModel(toDelete);
        }

        /// <summary>
        /// These lookups take a caller-supplied model and do not touch the cache.
        /// </summary>
        public IDictionary<string, ArchiveNodePoco> GetGHKennungToRekoLieferant(ArchiveTreeModel model)
        {
            return _einstellungenServiceImplementation.GetGHKennungToRekoLieferant(model);
        }

        public IDictionary<int, IList<string>> GetRekoLieferantNodeIdToGHKennung(ArchiveTreeModel model)
        {
            return _einstellungenServiceImplementation.GetRekoLieferantNodeIdToGHKennung(model);
        }

        public IDictionary<string, ArchiveNodePoco> GetWawiNameToRekoLieferant(ArchiveTreeModel model)
        {
            return _einstellungenServiceImplementation.GetWawiNameToRekoLieferant(model);
        }

        public IDictionary<string, ArchiveNodePoco> CheckLieferantenNamesExist(ICollection<string> names)
        {
            // The call goes through this instance, so the cached tree without config names is
            // used. Input names are deduplicated by Distinct, which compares case-sensitively, and
            // each is joined in its ToUpperInvariant form against the map keys using
            // case-sensitive string equality. Example: "abc" and "ABC" both survive Distinct and
            // both become "ABC"; if a key "ABC" exists, the result has two entries pointing to the
            // same node. Names without a matching key are left out, and a null names collection
            // throws.
            return ((IEinstellungenService)this).GetWawiNameToRekoLieferant(((IEinstellungenService)this).GetArchiveTreeModel(false))
                .Join(
                    names.Distinct(),
                    pair => pair.Key,
                    s => s.ToUpperInvariant(),
                    (pair, s) => (pair, s)).ToDictionary(k => k.s, k => k.pair.Value);
        }
    }
}
