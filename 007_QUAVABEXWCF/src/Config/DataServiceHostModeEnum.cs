namespace QUAVABEX.WCF.Config
{
    /// <summary>
    /// Protokoll, über das ein ServiceHost seinen Dienst anbietet.
    /// </summary>
    public enum DataServiceHostModeEnum
    {
        TCP,
        HTTP,
        PIPE
    }
}
