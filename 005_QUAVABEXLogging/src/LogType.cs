namespace QUAVABEX.Logging
{
    /// <summary>
    /// Art bzw. Schwere eines Log-Eintrags, aufsteigend geordnet.
    /// </summary>
    public enum LogType
    {
        Trace,
        Debug,
        Info,
        Success,
        Warning,
        Error
    }
}
