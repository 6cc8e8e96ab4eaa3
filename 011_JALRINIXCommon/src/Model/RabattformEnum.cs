/*
 * Four discount forms, 1 to 4. Three aliases reuse 1, 2 and 3.
 */
namespace JALRINIX.Common.Model
{
    public enum RabattformEnum
    {
        Barrabatt = 1,
        Sonderpreis = 2,
        Zuschuss = 3,
        Naturalrabatt = 4,
        Brutto = Barrabatt,
        Preis = Sonderpreis,
        PreiszuschussProz = Zuschuss,
    }
}
