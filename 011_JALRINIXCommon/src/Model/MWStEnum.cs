namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Mögliche Mehrwertsteuer-Sätze in Österreich.
    /// </summary>
    public enum MWStEnum
    {
        /// <summary>
        /// Each member's value is the rate in percent, so MWSt13 is 13.
        /// </summary>
        MWSt0 = 0,
        MWSt10 = 10,
        MWSt13 = 13,
        MWSt20 = 20,
        Null = MWSt0,
        Zehn = MWSt10,
        Dreizehn = MWSt13,
    }
}
