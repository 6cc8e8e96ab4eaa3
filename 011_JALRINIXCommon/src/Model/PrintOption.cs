namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Privater Report druckt alle Produkte, nicht privater Report nur die vom Typ "Giftig", "Gift" oder "Alkohol"
    /// </summary>
    public enum PrintOption
    {
        /// <summary>
        /// All prints every product, while NotAll prints only the poison and alcohol types named
        /// above.
        /// </summary>
        All = 1,
        NotAll = 2
    }
}
