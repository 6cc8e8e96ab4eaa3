/*
 * Rounds decimal amounts; the implementation sets the rounding rule.
 */
namespace JALRINIX.Common.Services
{
    public interface ICurrencyService
    {
        decimal Round(decimal value);
    }
}
