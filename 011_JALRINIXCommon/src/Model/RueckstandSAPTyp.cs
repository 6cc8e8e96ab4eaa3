/*
 * SAP backlog kinds 0 to 5, with Unbekannt as the default, plus 1000 and 1001.
 */
namespace JALRINIX.Common.Model
{
    public enum RueckstandSAPTyp
    {
        Unbekannt = 0,
        ZKEB = 1,
        ZTAB = 2,
        ZKEH = 3,
        ZTVK = 4,
        Normal = 5,
        Rueckstand = 1000,
        SAP_Freigabe = 1001,
    }
}
