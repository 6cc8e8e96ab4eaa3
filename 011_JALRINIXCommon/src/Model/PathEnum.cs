/*
 * Result of a path check: valid, not found, or user not permitted.
 */
namespace JALRINIX.Common.Model
{
    public enum PathEnum
    {
        ValidPath = 1,
        PathNotFound = 2,
        UnauthorizedUserForPath = 3
    }
}
