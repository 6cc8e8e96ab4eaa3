namespace JALRINIX.DataService.Modules.Global
{
    /// <summary>
    /// Event ids the database management writes to the event log.
    /// </summary>
    public enum Events
    {
        CreateDBStart = 100,
        CreateDBEnd = 101,
        UpdateDBStart = 110,
        UpdateDBEnd = 111,
        UpgradeDBError = 112,
    }
}
