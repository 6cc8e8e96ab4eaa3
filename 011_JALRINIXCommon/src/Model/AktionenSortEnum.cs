/*
 * Sort orders for Aktionen; the first four take 0 to 3, and each later name has its own value from
 * 1000 to 1011.
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenSortEnum
    {
        Ekf,
        Ende,
        Aktion,
        Alphabetisch,
        Default = 1000,
        Kein = 1001,
        Laufzeit = 1002,
        Name = 1003,
        PLANMENGE = 1004,
        PZN = 1005,
        Produkt = 1006,
        Rabatt = 1007,
        SortArtikelName = 1008,
        SortEndeName = 1009,
        SortName = 1010,
        SortNameAsc = 1011,
    }
}
