// Stand-in for the Windows Service Control Manager (see ServiceFolder.cs): the members of
// System.ServiceProcess.ServiceController the data service calls, on the services of ServiceFolder.
using System;
using System.Linq;
using System.Threading;
using ServiceControlStandIn;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        private ServiceControllerStatus? _status;

        public ServiceController(string name)
        {
            if (!ServiceFolder.ServiceNames().Contains(name, StringComparer.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Der Dienst {name} wurde auf dem Computer {Environment.MachineName} nicht gefunden.");
            ServiceName = name;
        }

        public string ServiceName { get; }

        public string DisplayName => ServiceFolder.Read(ServiceName).TryGetValue("DisplayName", out string name) ? name : ServiceName;

        /// <summary>As the framework's: read once, then kept until Refresh.</summary>
        public ServiceControllerStatus Status => (_status ?? (_status = ServiceFolder.Status(ServiceName))).Value;

        public bool CanStop => Status == ServiceControllerStatus.Running;

        public static ServiceController[] GetServices() => ServiceFolder.ServiceNames().Select(n => new ServiceController(n)).ToArray();

        public void Refresh() => _status = null;

        public void Start()
        {
            ServiceFolder.Start(ServiceName);
            Refresh();
        }

        public void Stop()
        {
            ServiceFolder.Stop(ServiceName);
            Refresh();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus) => WaitForStatus(desiredStatus, TimeSpan.MaxValue);

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (timeout != TimeSpan.MaxValue && DateTime.UtcNow - start > timeout) throw new System.ServiceProcess.TimeoutException("Timeout beim Warten auf den Dienststatus " + desiredStatus + ".");
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }
    }
}
