namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Bestimmt Art der Auszahlung von Sammelrabatten Auszahlung ist Immer am Kontraktende. Art der Auszahlung ist
    /// Auftrag oder Endabrechnung
    /// </summary>
    public enum KontraktAuszahlungEnum
    {
        /// <summary>
        /// Payout always happens at contract end; this picks order or final settlement.
        /// </summary>
        Auftrag = 1,

        Endabrechnung = 2,
        Abscannung = 3,
        Einlösung = 4,
    }
}
