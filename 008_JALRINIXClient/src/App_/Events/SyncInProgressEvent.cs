using System.Runtime.CompilerServices;
using System.Timers;
using JetBrains.Annotations;
using Unity;
using QUAVABEX.Logging;
using JALRINIX.Common.Model;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using JALRINIX.Common.Model.Poco;
using Unity.Resolution;

namespace JALRINIX.Client.App_.Events
{
    /// <summary>
    /// Sends an push event with an argument true when synchronization begins and an event with attribute false"
    /// </summary>
    public class SyncInProgressEvent : PubSubEvent<bool>
    {
    }
}
