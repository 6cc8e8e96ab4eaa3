namespace JALRINIX.Client.Modules.Aktionen
{
    public enum AfterCloseAction
    {
        /// <summary>
        /// None is 0, so it is the value of an unset field.
        /// </summary>
        None,
        CloseSession,
        FilterSammelrabattWarnung,
        FilterAuftragsWarnung,
        FilterAbruferWarnung,
        FilterNextWarnung,
        ZeigeAbruferEnde,
        FilterFreigegeben
    }
}
