/*
 * Declares a Prism event with no payload, so subscribers receive only the notification.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class ReloadEvent : PubSubEvent
    {
    }
}
