/*
 * Exposes a readable service status, setters for initialized or failed, and an event for status
 * changes.
 */
using JALRINIX.Contracts.SyncService.Data;
using System;
using System.CodeDom.Compiler;

namespace JALRINIX.DataService.Modules.Status
{
    public interface IStatusHolder
    {
        event Action<ServiceStatusEnum> OnStatusChanged;
        ServiceStatusEnum GetStatus();
        void SetInitializingFinished();
        void SetFailed();
    }
}
