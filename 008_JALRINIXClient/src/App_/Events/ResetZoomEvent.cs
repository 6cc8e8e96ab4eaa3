/*
 * Declares a Prism event with no payload; publishing it only notifies subscribers.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class ResetZoomEvent : PubSubEvent
    {
    }
}
