namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Zusätzliche, anwendungsspezifische Konfiguration einer <see cref="DataConfig{AddConfigBaseT, AddConfigImplT, DataT}"/>.
    /// Sie erhält bei deren Erstellung die zugehörige Daten-Konfiguration.
    /// </summary>
    public interface IAdditionalConfig<AddConfigBaseT, AddConfigImplT, DataT>
        where AddConfigImplT : AddConfigBaseT, IAdditionalConfig<AddConfigBaseT, AddConfigImplT, DataT>
    {
        void SetBaseConfig(DataConfig<AddConfigBaseT, AddConfigImplT, DataT> baseConfig);
    }
}
