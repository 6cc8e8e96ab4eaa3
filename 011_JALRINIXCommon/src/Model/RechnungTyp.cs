/*
 * Einzelrechnung, Sammelrechnung and StationaerExport take 4 to 6 implicitly after Rechnung = 3.
 * Lieferschein aliases Expected, which is 0.
 */
namespace JALRINIX.Common.Model
{
    public enum RechnungTyp
    {
        Expected = 0,
        Invoiced = 1,
        Manual = 2,
        Rechnung = 3,
        Einzelrechnung,
        Sammelrechnung,
        StationaerExport,
        GutschriftRechnungRekla = 1000,
        Kreditor = 1001,
        Lieferschein = Expected,
        ManuelleRechnung = 1003,
        NachberechnungRabatt = 1004,
        NormaleRechnung = 1005,
        Rueckfuehrung = 1006,
    }
}
