/*
 * Lists the two fallback methods, Absatz and Uniform, as enum values.
 */
namespace JALRINIX.Common.Services.IAktionenServiceData
{
    public enum MgFallbackMethod
    {
        Absatz = 0,
        Uniform = 1,
    }
}
