namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Legt fest welche Summenfelder von PosPoco ermittelt/gemacht werden.
    /// </summary>
    public enum SummenTyp
    {
        /// <summary>
        /// This picks which total PosPoco works out: value added tax or cash discount.
        /// </summary>
        MWSt = 1,
        Skonto = 2,
        Mwst = MWSt,
    }
}
