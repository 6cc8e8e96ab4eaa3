/*
 * Session states 1 to 4; the later names are aliases, for example Active equals Aktiv (2).
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenSessionStatus
    {
        Prepare = 1,
        Aktiv = 2,
        Closed = 3,
        Abgelaufen = 4,
        Prepared = Prepare,
        Active = Aktiv,
        Geschlossen = Closed,
        SAPGestartet = Prepare,
    }
}
