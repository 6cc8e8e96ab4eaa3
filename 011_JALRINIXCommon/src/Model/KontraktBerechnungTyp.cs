/*
 * Calculation kinds run from 0 to 3, with Sammelrabatt as the default, plus 1000 to 1002.
 */
namespace JALRINIX.Common.Model
{
    public enum KontraktBerechnungTyp
    {
        Sammelrabatt = 0,
        Auftragsrabatt = 1,
        Sofortrabatt = 2,
        Einschreiber = 3,
        Abrechnung = 1000,
        EndabrechungKonsumation = 1001,
        Sofortabrechnung = 1002,
    }
}
