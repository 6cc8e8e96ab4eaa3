using JALRINIX.Common;

namespace JALRINIX.DataService.Modules.Legacy
{
    /// <summary>
    /// The database index that Fixwerte.GetConnString and GetDBName take.
    /// </summary>
    public enum DBTyp
    {
        Data = Fixwerte.NORM,
        Update = Fixwerte.UPD,
    }
}
