/*
 * Ways of computing target quantities, numbered from 1: Verbindlich is 1 and Positionsgenau is 6.
 */
namespace JALRINIX.Common.Model
{
    public enum AbruferZielmengenBerechnungEnum
    {
        Verbindlich = 1,
        VerbindlichDeckelung,
        Geplant,
        P_Kontrakt,
        P_Kontrakt_Position,
        Positionsgenau,
    }
}
