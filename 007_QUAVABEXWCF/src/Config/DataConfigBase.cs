using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Nicht nach Datentyp typisierter Teil einer <see cref="DataConfig{AddConfigBaseT, AddConfigImplT, DataT}"/>,
    /// damit Konfigurationen verschiedener Datentypen gemeinsam behandelt werden können.
    /// </summary>
    public abstract class DataConfig<AddConfigBaseT>
    {
        /// <summary>
        /// Gibt an, ob die Konfiguration für den lokalen Modus gilt.
        /// </summary>
        public bool IsLocal { get; protected set; }

        /// <summary>
        /// Die Modi, in denen die Konfiguration gilt.
        /// </summary>
        public ReadOnlyCollection<IDataServiceMode> EnabledIn { get; protected set; }

        /// <summary>
        /// Name der Daten, aus dem Datentyp abgeleitet.
        /// </summary>
        public string DataName { get; protected set; }

        /// <summary>
        /// ServiceHosts der schreibenden Dienste zu diesen Daten.
        /// </summary>
        public IList<ServiceHostConfig> Commands { get; } = new List<ServiceHostConfig>();

        /// <summary>
        /// ServiceHosts der lesenden Dienste zu diesen Daten.
        /// </summary>
        public IList<ServiceHostConfig> Queries { get; } = new List<ServiceHostConfig>();

        public abstract object AdditionalConfigObj { get; }

        public abstract AddConfigBaseT AdditionalConfig { get; }

        public abstract void ClearInitialData();

        public abstract void LoadAndStoreData(IDataServiceMode forMode);

        public abstract bool IsLoadingRequired(IDataServiceMode forMode);

        /// <summary>
        /// Liefert null, wenn die Konfiguration stimmig ist, sonst die Fehlermeldungen.
        /// </summary>
        public abstract string CheckAndGetErrorMsg();
    }
}
