/*
 * Collects every visual ancestor of an element by calling VisualTreeHelper.GetParent repeatedly
 * until it returns null, nearest parent first and without the element itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvriTia
{
    public static class BaseHelper
    {
        public static List<DependencyObject> FindAllVisualParent(DependencyObject sender)
        {
            // For a Hyperlink the result is null rather than a list, so callers that enumerate the
            // result must allow for that.
            if (sender is Hyperlink)
                return null;
            List<DependencyObject> ret = new List<DependencyObject>();
            DependencyObject p = sender;
            while (p != null)
            {
                p = VisualTreeHelper.GetParent(p);
                if(p!=null)
                ret.Add(p);
            }
            return ret;
        }

    }
}
