/*
 * Declares a Prism event that hands subscribers one ArchiveNodePoco as its payload.
 */
using JALRINIX.Common.Model.Poco;
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class ReloadTreeCountOffeneEvent : PubSubEvent<ArchiveNodePoco>
    {
    }
}
