/*
 * Match states start at 0. Aktiv shares value 1 with Akzeptiert.
 */
namespace JALRINIX.Common.Model
{
    public enum EvidenzMatchStatus
    {
        Vorschlag = 0,
        Akzeptiert = 1,
        Abgelehnt = 2,
        Vollstaendig = 3,
        Aktiv = Akzeptiert,
    }
}
