namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Prepare is minus one so that it sorts before the active, expired and closed states, which
    /// count up from zero.
    /// </summary>
    public enum RueckstandSessionStatus
    {
        /// <summary>
        /// Vorbereitungsphase
        /// </summary>
        Prepare = -1,
        /// <summary>
        /// Aktive Rückstände werden in aktuellen Sync ausgelesen
        /// </summary>
        Aktiv = 0,
        /// <summary>
        /// Rückstände sind Vorausfertiger und laufen gerade ab
        /// </summary>
        Abgelaufen = 1,
        /// <summary>
        /// Rückstände aus Sync vorher
        /// </summary>
        Geschlossen = 2,
        Prepared = Prepare,
        Active = Aktiv,
        Closed = Geschlossen,
        Abgeschlossen = Geschlossen,
        Bestaetigt = Aktiv,
    }
}
