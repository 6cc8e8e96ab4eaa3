namespace QUAVABEX.Logging
{
    /// <summary>
    /// Ziel, an das fertige Log-Einträge übergeben werden.
    /// </summary>
    public interface ILogBase
    {
        void AddToLog(LogOutputBufferItem logItem);
    }
}
