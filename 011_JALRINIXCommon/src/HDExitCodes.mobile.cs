/*
 * Process exit codes: 1 for unknown failures, 2 for unhandled exceptions.
 */
namespace JALRINIX.Common
{
    public enum HDExitCodes : int
    {
        Unkown = 1,
        UnhandledException = 2,
    }
}
