using System;
using System.Collections.Generic;
using IO = System.IO;
using System.Windows;
using ScanDAL;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model.Data;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// CRUD für Einstellungen
    /// </summary>
    public interface IEinstellungenService
    {
        #region usr/cfg/einstellungen.xml
        /// <summary>
        /// Gibt die Allgemeinen Einstellungen zurück
        /// </summary>
        /// <returns>Allgemeine Einstellungen</returns>
        EinstellungenPoco GetEinstellungen();
        #endregion

        #region usr/cfg/fibu.xml
        /// <summary>
        /// Abruf aller Fibuparameter.
        /// </summary>
        /// <returns></returns>
        List<FibuParameterPoco> GetFibuParameter();

        /// <summary>
        /// Sucht anhand der übergebenen ArchiveNodePoco.ID nach spezifischen Fibu Parameter.
        /// </summary>
        /// <param name="vw"></param>
        /// <returns></returns>
        FibuParameterPoco GetFibuParameter(ArchiveNodePoco vw);
        #endregion

        /// <summary>
        /// Stores the general settings; pair with InvalidateCache when other readers may still hold
        /// the old values.
        /// </summary>
        void Set(EinstellungenPoco data);

        void Set(FibuParameterPoco data);

        /// <summary>
        /// Night mode is a time window from NachtmodusStart to NachtmodusEnde; NachtmodusChanged
        /// reports the new state as a bool.
        /// </summary>
        bool IsNachtmodus { get; }
        TimeSpan NachtmodusStart { get; }
        TimeSpan NachtmodusEnde { get; }
        event EventHandler<bool> NachtmodusChanged;

        /// <summary>
        /// Switches the web service off for this instance.
        /// </summary>
        void DisableWebservice();

        /// <summary>
        /// Prüft ob die Demodaten importiert werden dürfen.
        /// </summary>
        /// <returns></returns>
        bool CanImportDemodata();

        /// <summary>
        /// Nur für Tests und für kurz laufende Skripts!!! Auf keinen Fall in Produktion verwenden!
        /// </summary>
        /// <param name="einstellungen"></param>
        /// <param name="isInNachtmodus"></param>
        [Obsolete("Nur für Tests und für kurz laufende Skripts!!! Auf keinen Fall in Produktion verwenden!")]
        void Override(EinstellungenPoco einstellungen, bool? isInNachtmodus = null);

        /// <summary>
        /// Target folder for the accounting export files.
        /// </summary>
        string GetFibuExportPath();
        /// <summary>
        /// Getter and setter for a single expected export remark, kept in the settings.
        /// </summary>
        string GetErwartetFibuExportBemerkung();
        void SetErwartetFibuExportBemerkung(string bemerkung);

        EinstellungenPoco GetDefaultEinstellungen();

        /// <summary>
        /// Deletes the caches.
        /// </summary>
        void InvalidateCache();

        string GetMainDbVersion();

        /// <summary>
        /// withConfigNames additionally loads the configured supplier names into the tree.
        /// </summary>
        ArchiveTreeModel GetArchiveTreeModel(bool withConfigNames = false);

        /// <summary>
        /// Checks if a specific node can be deleted.
        /// </summary>
        /// <param name="toDelete"></param>
        /// <returns>null if not and string if it can with the error message.</returns>
        string CanRemoveNodeFromArchiveTreeModel(ArchiveNodePoco toDelete);

        /// <summary>
        /// Validation step that belongs before UpdateArchiveTreeModel with the same arguments.
        /// </summary>
        void UpdateArchiveTreeModelValidate(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot);

        bool UpdateArchiveTreeModel(ArchiveTreeModel fromModel, ArchiveNodePoco toTreeRoot);

        /// <summary>
        /// Maps wholesaler codes to supplier nodes; the reverse map below lets one node carry
        /// several codes.
        /// </summary>
        IDictionary<string, ArchiveNodePoco> GetGHKennungToRekoLieferant(ArchiveTreeModel model);

        IDictionary<int, IList<string>> GetRekoLieferantNodeIdToGHKennung(ArchiveTreeModel model);

        /// <summary>
        /// Maps names from the merchandise management system to supplier nodes.
        /// </summary>
        IDictionary<string, ArchiveNodePoco> GetWawiNameToRekoLieferant(ArchiveTreeModel model);

        /// <summary>
        /// Adds new direct suppliers together with their configurations and names; returns the
        /// created nodes.
        /// </summary>
        List<ArchiveNodePoco> ImportAddDirektlieferanten(ICollection<ArchiveNodePoco> newArchiveNodes,
            ICollection<RekoLieferantConfigPoco> newRekoLieferantConfigs, ICollection<RekoLieferantConfigNamePoco> newRekoLieferantConfigNames);
        
        /// <summary>
        /// Testmethode. ersetzt ^ um bessere Übersicht in den Integrationstests zuhaben.
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        List<ArchiveNodePoco> CreateDirektLieferanten(ICollection<string> names);

        /// <summary>
        /// Adds a further supplier name to the given supplier's configuration, so later lookups by
        /// that name find it.
        /// </summary>
        void AddLiefNameToRekoLieferantConfig(string name, ArchiveNodePoco rekoLieferant);

        /// <returns>Returns a dictionary that maps names to rekolieferaten. Unknown names result in null as rekoLieferant.</returns>
        IDictionary<string, ArchiveNodePoco> CheckLieferantenNamesExist(ICollection<string> names);
    }
}
