/*
 * After TypeS = 6, Sonstiges through HndlerInterneBeigabe take 7 to 10 implicitly. Logistik then
 * starts at 1000.
 */
namespace JALRINIX.Common.Model
{
    public enum ZuschlagTyp
    {
        Unknown = 0,

        // Werte siehe Tabelle t685a, B_000200
        Import = 1,

        Mindermenge = 2,

        Blitzservice = 3,

        ImportDeckel = 4,

        Beschaffungsspesen = 5,
        Mindermengenzuschlag = Mindermenge,
        Spesen = Beschaffungsspesen,
        TypeS = 6,
        Sonstiges,
        BTM,
        Wegegeld,
        HndlerInterneBeigabe,
        Logistik = 1000,
        Rabatt = 1001,
        Skonto = 1002,
    }
}
