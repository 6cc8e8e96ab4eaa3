using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Holds a data set's configuration for the modes it is enabled in, plus a per-mode loader for
    /// its initial data and a check for inconsistent mode setups.
    /// </summary>
    public class DataConfig<AddConfigBaseT, AddConfigImplT, DataT> : DataConfig<AddConfigBaseT>
        where AddConfigImplT : AddConfigBaseT, IAdditionalConfig<AddConfigBaseT, AddConfigImplT, DataT>
    {
        public AddConfigImplT AdditionalConfigTyped { get; private set; }

        public override object AdditionalConfigObj { get { return AdditionalConfigTyped; } }

        public override AddConfigBaseT AdditionalConfig
        {
            get
            {
                return AdditionalConfigTyped;
            }
        }

        public IDictionary<IDataServiceMode, Func<IEnumerable<DataT>>> LoadingData { get; private set; }

        /// <summary>
        /// Die Daten die aus der Datenbank geladen wurden.
        /// 
        /// WICHTIG: Das Feld wird auf null gesetzt nachdem die Daten nach dem Messages-Erzeugen
        /// geprüft wurden. Das ist dann der Fall su Beginn der Initialisierung. Wenn man diese
        /// Daten anderweitig verwenden möchte, muss dies nach dem Messages-Erzeugen erfolgen.
        /// 
        /// Die Daten sind auf keinen Fall während der Initialisierung verfügkar da dann das
        /// Loaden noch nicht aufgerufen wurde.
        /// </summary>
        public IEnumerable<DataT> InitialData { get; internal set; }
        /// <summary>
        /// Konstruktor für Configuration im lokalen Modus
        /// und für Config für Test und Produktiv bei denen
        /// die Daten in der DB erzeugt werden.
        /// </summary>
        /// <param name="enabledIn">Für welche Modi soll die Config gelten.
        /// Es sollten min. 2 Config-Objekte erstellt und mit UseAddidionalConfig bzw.
        /// den ExtensionMethods benutzt werden.</param>
        public DataConfig(AddConfigImplT addConfig, params IDataServiceMode[] enabledIn) : this(false, addConfig, enabledIn) { }

        /// <inheritdoc cref="DataConfig(AddConfigImplT, IDataServiceMode[])"/>
        public DataConfig(bool isLocal, params IDataServiceMode[] enabledIn) : this(isLocal, default(AddConfigImplT), enabledIn) { }

        /// <inheritdoc cref="DataConfig(AddConfigImplT, IDataServiceMode[])"/>
        public DataConfig(bool isLocal, AddConfigImplT addConfig, params IDataServiceMode[] enabledIn)
        {
            IsLocal = isLocal;
            this.AdditionalConfigTyped = addConfig;
            if (addConfig != null)
            {
                addConfig.SetBaseConfig(this);
            }
            // Going through a HashSet drops duplicate modes, so passing the same mode twice
            // enables it once; the resulting order is not guaranteed to match the arguments.
            EnabledIn = new ReadOnlyCollection<IDataServiceMode>(new HashSet<IDataServiceMode>(enabledIn).ToList());
            LoadingData = new Dictionary<IDataServiceMode, Func<IEnumerable<DataT>>>();

            DataName = typeof(DataT).Name;
            // Example: a type named "AIT2OrderPoco" becomes "2Order" after both trims, since only
            // three characters are removed here.
            if (DataName.StartsWith("AIT2"))
            {
                DataName = DataName.Substring(3);
            }
            const string pocoEnding = "Poco";
            if (DataName.EndsWith(pocoEnding))
            {
                DataName = DataName.Substring(0, DataName.Length - pocoEnding.Length);
            }
        }

        public override void ClearInitialData()
        {
            InitialData = null;
        }
        public override void LoadAndStoreData(IDataServiceMode forMode)
        {
            // Modes without a registered loader leave InitialData unchanged instead of throwing.
            if(IsLoadingRequired(forMode))
            {
                InitialData = LoadingData[forMode].Invoke();
            }
        }

        public override bool IsLoadingRequired(IDataServiceMode forMode)
        {
            return LoadingData.ContainsKey(forMode);
        }


        /// <summary>
        /// Returns null when the setup is consistent; otherwise the messages of all failed checks
        /// are joined without separators.
        /// </summary>
        public override string CheckAndGetErrorMsg()
        {
            string errorMsg = null;
            //Wenn das loading von daten vorgesehen ist dann sollte es auch für alle Modi eine solche Funktion geben
            if (LoadingData.Count > 0 && EnabledIn.Any((e) => !LoadingData.ContainsKey(e)))
            {
                errorMsg += "Für mindestens einen Modus gibt es keine Funktion zum Laden der Daten obwohl es für mindestens einen anderen Modus diese Funktion gibt.";
            }

            //Daten sollten nur für die Modi in denen auch eine Config vorgesehen ist ladebar sein.
            if (LoadingData.Keys.Any((loadMode) => !this.EnabledIn.Contains(loadMode)))
            {
                errorMsg += "Für mindestens einen Modus gibt es eine Funktion zum Laden der Daten obwohl die Konfiguration dafür nicht aktiviert ist.";
            }


            // Every mode used by any command or query host config must also be enabled for this
            // data config; an empty set of host modes always passes.
            var allModes = new HashSet<IDataServiceMode>(Commands.Concat(Queries).SelectMany((shc) => shc.EnabledIn));
            //Alle aktivierten Modi müssen auch in der Daten-Konfig mit angegeben sein
            if (!allModes.IsSubsetOf(this.EnabledIn))
            {
                errorMsg += "Für mindestens einen Modus gibt es eine ServiceHostConfig obwohl die Konfiguration dafür nicht aktiviert ist.";
            }
            return errorMsg;
        }
    }
}
