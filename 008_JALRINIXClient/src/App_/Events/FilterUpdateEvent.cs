using JALRINIX.Common.Model.Poco;
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    /// <summary>
    /// The tuple names the source, so subscribers can tell publishers apart.
    /// </summary>
    public class FilterUpdateEvent : PubSubEvent<(string source, FilterPoco filter)>
    {

    }


    /// <summary>
    /// Filter wird dauerhaft erfüllt
    /// </summary>
    public class FilterCheckedEvent : PubSubEvent<string>
    {

    }


    /// <summary>
    /// Filter muß nicht mehr dauerhaft erfüllt werden
    /// </summary>
    public class FilterUncheckedEvent : PubSubEvent<string>
    {

    }

}
