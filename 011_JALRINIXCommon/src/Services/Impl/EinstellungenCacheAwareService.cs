/*
 * Splits IEinstellungenService calls between two injected implementations. Every mutating call and
 * InvalidateCache goes to the unnamed Unity registration. Every read, property and event
 * subscription goes to the registration named "NoCache". Override also goes to NoCache. Reads
 * therefore never pass through the unnamed instance, while writes made through this class reach it
 * and let it reset any state it keeps. No state is held here beyond the two references.
 */
namespace JALRINIX.Common.Services.Impl
{
    using System;

    using JALRINIX.Common.Model.Data;
    using JALRINIX.Common.Model.Poco;

    using Unity;

    public class EinstellungenCacheAwareService : IEinstellungenService
    {
        /// <summary>
        /// Resolved from the Unity registration named "NoCache". It serves every getter, the
        /// Nachtmodus properties, the NachtmodusChanged event, Override and the lookup methods.
        /// </summary>
        private readonly IEinstellungenService _einstellungenDirectAccess;
        /// <summary>
        /// Resolved from the unnamed default registration. It receives InvalidateCache and every
        /// write except Override.
        /// </summary>
        private readonly IEinstellungenService _einstellungenCache;

        /// <summary>
        /// Both dependencies are required. A null argument throws ArgumentNullException with the
        /// parameter name, so neither field can be null after construction.
        /// </summary>
        public EinstellungenCacheAwareService([Dependency("NoCache")] IEinstellungenService einstellungenDirectAccess, [Dependency] IEinstellungenService einstellungenCache)
        {
            _einstellungenDirectAccess = einstellungenDirectAccess ?? throw new ArgumentNullException(nameof(einstellungenDirectAccess));
            _einstellungenCache = einstellungenCache ?? throw new ArgumentNullException(nameof(einstellungenCache));
        }

        public void InvalidateCache()
        {
            // Only the unnamed instance is told to invalidate; the NoCache instance gets no call.
            _einstellungenCache.InvalidateCache();
        }

        public void Set(EinstellungenPoco data)
        {
            // The write goes to the unnamed instance so that any cached state it holds is handled
            // there. Later reads through this class still come from the NoCache instance.
            _einstellungenCache.Set(data);
        }

        public void Set(FibuParameterPoco data)
        {
            _einstellungenCache.Set(data);
        }

        public void DisableWebservice()
        {
            _einstellungenCache.DisableWebservice();
        }

        [Obsolete("Nur für Tests und für kurz laufende Skripts!!! Auf keinen Fall in Produktion verwenden!")]
        public void Override(EinstellungenPoco einstellungen, bool? isInNachtmodus)
        {
            // Unlike every other write, Override goes to the NoCache instance, so the unnamed
            // instance receives no call for it.
            _einstellungenDirectAccess.Override(einstellungen, isInNachtmodus);
        }

        public void SetErwartetFibuExportBemerkung(string bemerkung)
        {
            _einstellungenCache.SetErwartetFibuExportBemerkung(bemerkung);
        }

        public void UpdateArchiveTreeModelValidate(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot)
        {
            _einstellungenCache.UpdateArchiveTreeModelValidate(fromModel, toTreeRoot);
        }

        /// <summary>
        /// The bool result of the unnamed instance is returned as is.
        /// </summary>
        public bool UpdateArchiveTreeModel(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot)
        {
            return _einstellungenCache.UpdateArchiveTreeModel(fromModel, toTreeRoot);
        }

        /// <summary>
        /// Importing and creating Direktlieferanten count as writes and go to the unnamed instance.
        /// Its returned list is handed back directly.
        /// </summary>
        public System.Collections.Generic.List<ArchiveNodePoco> ImportAddDirektlieferanten(System.Collections.Generic.ICollection<ArchiveNodePoco> newArchiveNodes, System.Collections.Generic.ICollection<RekoLieferantConfigPoco> newRekoLieferantConfigs, System.Collections.Generic.ICollection<RekoLieferantConfigNamePoco> newRekoLieferantConfigNames)
        {
            return _einstellungenCache.ImportAddDirektlieferanten(newArchiveNodes, newRekoLieferantConfigs, newRekoLieferantConfigNames);
        }

        public System.Collections.Generic.List<ArchiveNodePoco> CreateDirektLieferanten(System.Collections.Generic.ICollection<string> names)
        {
            return _einstellungenCache.CreateDirektLieferanten(names);
        }

        public void AddLiefNameToRekoLieferantConfig(string name, ArchiveNodePoco rekoLieferant)
        {
            _einstellungenCache.AddLiefNameToRekoLieferantConfig(name, rekoLieferant);
        }

        public EinstellungenPoco GetEinstellungen()
        {
            // Every call goes to the NoCache instance; nothing read here passes through the
            // unnamed instance.
            return _einstellungenDirectAccess.GetEinstellungen();
        }

        public ArchiveTreeModel GetArchiveTreeModel(bool withConfigNames)
        {
            return _einstellungenDirectAccess.GetArchiveTreeModel(withConfigNames);
        }

        public System.Collections.Generic.List<FibuParameterPoco> GetFibuParameter()
        {
            return _einstellungenDirectAccess.GetFibuParameter();
        }

        public FibuParameterPoco GetFibuParameter(ArchiveNodePoco vw)
        {
            return _einstellungenDirectAccess.GetFibuParameter(vw);
        }

        /// <summary>
        /// IsNachtmodus, NachtmodusStart and NachtmodusEnde are read from the NoCache instance on
        /// every access.
        /// </summary>
        public bool IsNachtmodus => _einstellungenDirectAccess.IsNachtmodus;

        public TimeSpan NachtmodusStart => _einstellungenDirectAccess.NachtmodusStart;

        public TimeSpan NachtmodusEnde => _einstellungenDirectAccess.NachtmodusEnde;

        /// <summary>
        /// Handlers are attached to and removed from the NoCache instance's event. They are raised
        /// from there, and removal must pass the same delegate that was added.
        /// </summary>
        public event EventHandler<bool> NachtmodusChanged
        {
            add
            {
                _einstellungenDirectAccess.NachtmodusChanged += value;
            }

            remove
            {
                _einstellungenDirectAccess.NachtmodusChanged -= value;
            }
        }

        public bool CanImportDemodata()
        {
            return _einstellungenDirectAccess.CanImportDemodata();
        }

        /// <summary>
        /// The Fibu export path and expected remark are both read from the NoCache instance.
        /// SetErwartetFibuExportBemerkung, however, writes through the unnamed one.
        /// </summary>
        public string GetFibuExportPath()
        {
            return _einstellungenDirectAccess.GetFibuExportPath();
        }

        public string GetErwartetFibuExportBemerkung()
        {
            return _einstellungenDirectAccess.GetErwartetFibuExportBemerkung();
        }

        public EinstellungenPoco GetDefaultEinstellungen()
        {
            return _einstellungenDirectAccess.GetDefaultEinstellungen();
        }

        public string GetMainDbVersion()
        {
            return _einstellungenDirectAccess.GetMainDbVersion();
        }

        /// <summary>
        /// Validiert ob die übergebene Node mit der GUID und dem Namen gelöscht werden darf
        /// </summary>
        /// <param name="toDelete">der zu löschende <see cref="ArchiveNodePoco"/></param>
        /// <returns><c>null</c> oder ein Fehlermeldungs-String</returns>
        public string CanRemoveNodeFromArchiveTreeModel(ArchiveNodePoco toDelete)
        {
            return _einstellungenDirectAccess.CanRemoveNodeFromArchiveTreeModel(toDelete);
        }

        /// <summary>
        /// The three lookup maps are computed by the NoCache instance from whatever model the
        /// caller passes in.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, ArchiveNodePoco> GetGHKennungToRekoLieferant(ArchiveTreeModel model)
        {
            return _einstellungenDirectAccess.GetGHKennungToRekoLieferant(model);
        }

        public System.Collections.Generic.IDictionary<int, System.Collections.Generic.IList<string>> GetRekoLieferantNodeIdToGHKennung(ArchiveTreeModel model)
        {
            return _einstellungenDirectAccess.GetRekoLieferantNodeIdToGHKennung(model);
        }

        public System.Collections.Generic.IDictionary<string, ArchiveNodePoco> GetWawiNameToRekoLieferant(ArchiveTreeModel model)
        {
            return _einstellungenDirectAccess.GetWawiNameToRekoLieferant(model);
        }

        public System.Collections.Generic.IDictionary<string, ArchiveNodePoco> CheckLieferantenNamesExist(System.Collections.Generic.ICollection<string> names)
        {
            // Name checking also goes to the NoCache instance, not to the unnamed one.
            return _einstellungenDirectAccess.CheckLieferantenNamesExist(names);
        }
    }
}
