/*
 * Recall kinds are implicitly 0 to 2, with Unbekannt as the default.
 */
namespace JALRINIX.Common.Model
{
    public enum RueckrufTyp
    {
        Unbekannt = 0,
        Charge,
        Produkt
    }
}
