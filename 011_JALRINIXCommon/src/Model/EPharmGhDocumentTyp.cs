/*
 * Codes 100 to 103 name the four ePharmGH document kinds.
 */
namespace JALRINIX.Common.Model
{
    public enum EPharmGhDocumentTyp
    {
        DeliveryNote = 100,
        NarcoticNote = 101,
        AlcoholNote = 102,
        PoisonNote = 103
    }
}
