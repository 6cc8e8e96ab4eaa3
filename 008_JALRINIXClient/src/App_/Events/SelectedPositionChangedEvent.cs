/*
 * Declares a generic Prism event; each closed type argument T yields a distinct event type with a
 * T payload.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class SelectedPositionChangedEvent<T> : PubSubEvent<T>
    {
    }
}
