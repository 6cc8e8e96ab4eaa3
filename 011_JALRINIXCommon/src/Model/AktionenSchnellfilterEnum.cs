namespace JALRINIX.Common.Model
{
    public enum AktionenSchnellfilterEnum
    {
        Alle,
        NichtFreigegeben,
        Freigegeben,
        MitWarnung,
        Mindestmenge
    }
}
