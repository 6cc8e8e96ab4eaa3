/*
 * Order distribution modes; Nachfrage is set apart at 1000, not 2.
 */
namespace JALRINIX.Common.Services.IAktionenServiceData
{
    public enum MgOrderDistribution
    {
        Absatz = 0,
        Einschreibung = 1,
        Nachfrage = 1000,
    }
}
