namespace JALRINIX.Common.Model
{
    public enum SuchtgiftKennzeichenEnum
    {
        /// <summary>
        /// keine Suchtgiftlagerbuchpflicht
        /// </summary>
        None = 0,
        /// <summary>
        /// Suchtgiftlagerbuchpflicht
        /// </summary>
        SG = 1,
        B = SG,
    }
}
