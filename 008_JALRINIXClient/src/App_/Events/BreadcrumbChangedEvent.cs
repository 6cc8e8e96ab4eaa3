/*
 * Declares a Prism event carrying BreadcrumbStatus: breadcrumb segments, a disabled flag, an icon,
 * and ShowHome, which defaults to true.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class BreadcrumbChangedEvent : PubSubEvent<BreadcrumbStatus>
    {
    }

    public class BreadcrumbStatus
    {
        public string[] Breadcrumb { get; set; }

        public bool IsDisabled { get; set; }

        public bool ShowHome { get; set; } = true;

        public string Icon { get; set; }
    }
}
