/*
 * Auftragskontrakt and Sammelkontrakt alias 1 and 2. No member has value 4.
 */
namespace JALRINIX.Common.Model
{
    public enum KontraktPeriodeEnum
    {
        Auftrag = 1,

        Gueltigkeitszeitraum = 2,

        Einschreibung = 3,
        Auftragskontrakt = Auftrag,
        Sammelkontrakt = Gueltigkeitszeitraum,
        Planungsperiode = 5,
        Mengenrahmen = 1003,
        UngerechnetesJahr = 1005,
    }
}
