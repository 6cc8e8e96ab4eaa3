/*
 * Declares a WCF service contract of administrative operations that clients call remotely, mostly
 * returning a string, bool or count; it defines no behavior itself.
 */
using System;
using System.ServiceModel;

namespace JALRINIX.Contracts.SyncService.Service
{
    [ServiceContract]
    public interface IAdminService
    {
        [OperationContract]
        string FindSQL();

        [OperationContract]
        string ListSQL();

        [OperationContract]
        string DoWork();

        [OperationContract]
        string ForceDoWork();

        [OperationContract]
        string UpgradeDB();

        [OperationContract]
        bool ForceGetUpdate();

        [OperationContract]
        bool ForceAutoFreigabeSonstige();

        /// <summary>
        /// Without IsOneWay this void operation is still request and reply, so the caller waits and
        /// receives any fault.
        /// </summary>
        [OperationContract]
        void ChangeReleaseChannelCommand(string channel);

        [OperationContract]
        bool ForceUpdate(int userSessionId);

        [OperationContract]
        bool TryUpdateIgnoring(string hostname);

        [OperationContract]
        bool ForceBackup();

        [OperationContract]
        Tuple<bool, int> TestSicherungsstrecke();

        [OperationContract]
        string ImportUpdateZIP(string filename);

        [OperationContract]
        int ResetUpdFlag();
    }
}
