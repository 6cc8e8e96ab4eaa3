namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Die ersten Status (open, closed) dürfen nicht von außen manipuliert werden. Diese werden im Archvierung
    /// Link SP verwendet. Weitere Werte dürfen darunter hinzugefügt werden.
    /// </summary>
    public enum FibuExportStatusEnum
    {
        /// <summary>
        /// Open and Closed are used by a stored procedure, so keep their values as they are and add
        /// new statuses after them.
        /// </summary>
        Open = 1,
        Closed = 2,
        Deleted = 3,
        Importiert = 1000,
    }
}
