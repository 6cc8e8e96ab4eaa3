namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// Status filter of the start page's agenda, passed to it as the navigation parameter
    /// "AgendaStatusFilter" (as int): all, only open or only done entries.
    /// </summary>
    public enum SearchAgendaStatus
    {
        Alle = 0,
        Offen = 1,
        Erledigt = 2,
    }
}
