/*
 * Declares a Prism event whose payload is a single string, passed to each subscriber.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class StatusbarChangedEvent : PubSubEvent<string>
    {
    }
}
