/*
 * Two record kinds, 0 and 1, each with one alias name.
 */
namespace JALRINIX.Common.Model
{
    public enum ProduktVerknuepfungSatzartEnum
    {
        Vorgaenger = 0,
        Nachfolger = 1,
        Vorkauf = Vorgaenger,
        OhneVorkauf = Nachfolger,
    }
}
