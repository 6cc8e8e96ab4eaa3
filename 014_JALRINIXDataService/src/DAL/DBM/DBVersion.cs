namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// The version table of a database; its name is also the name prefix of the upgrade steps
    /// DBVersion001, DBVersion002, ...
    /// </summary>
    public static class DBVersion
    {
    }
}
