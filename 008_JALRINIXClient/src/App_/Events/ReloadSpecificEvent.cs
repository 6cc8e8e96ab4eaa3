/*
 * Declares a Prism event with an untyped object payload that subscribers must cast themselves.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class ReloadSpecificEvent : PubSubEvent<object>
    {
    }
}
