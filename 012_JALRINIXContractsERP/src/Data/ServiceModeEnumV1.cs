/*
 * Names four service modes with explicit underlying values from one to four.
 */
namespace JALRINIX.Contracts.ERP.Data
{
  public enum ServiceModeEnumV1
  {
    AIT1=1,
    AIT2 = 2,
    AVS = 3,
    Apotronik = 4
  }
}
