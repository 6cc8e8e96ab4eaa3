/*
 * Feature switches; OffeneLieferungen is an alias sharing Rueckstaende's value 0.
 */
namespace JALRINIX.Common
{
    public enum FeatureFlag
    {
        Rueckstaende,
        Rueckrufe,
        FibuExport,
        Aktionen,
        DocArchive,
        OffeneLieferungen = Rueckstaende,
    }
}
