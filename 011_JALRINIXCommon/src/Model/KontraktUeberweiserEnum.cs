/*
 * Three codes, 1 to 3, each also reachable through one alias declared below.
 */
namespace JALRINIX.Common.Model
{
    public enum KontraktUeberweiserEnum
    {
        NichtBeruecksichtigten = 1,
        Beruecksichtigen = 2,
        BeruecksichtigenRabatt = 3,
        Keiner = NichtBeruecksichtigten,
        Ignorieren = Beruecksichtigen,
        Pharma = BeruecksichtigenRabatt,
    }
}
