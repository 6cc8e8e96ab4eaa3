namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Ein Betriebsmodus des Datendienstes. Modi werden nur über die Objektidentität unterschieden,
    /// die Anwendung legt ihre Modi als feste Instanzen an.
    /// </summary>
    public interface IDataServiceMode
    {
    }
}
