/*
 * Result of the ERP _IsSupported checks. Yes is zero, and the No_ values distinguish why an
 * operation is unavailable.
 */
namespace JALRINIX.DataService.Modules.ERP
{
    public enum OperationSupportedEnum
    {
        Yes = 0,
        No_NotByThisKind = 1,
        No_NotByThisVersion = 2,
        No_NoOpInThisErpType = 3
    }
}
