/*
 * Watcher lifecycle with Init, StartWatcher, StopWatcher and an IsInitialized flag.
 */
namespace JALRINIX.Common.Services
{
    public interface IPrintToHDService
    {
        void Init();

        void StartWatcher();

        void StopWatcher();

        bool IsInitialized { get; }
    }
}
