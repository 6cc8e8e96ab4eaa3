using Prism.Regions;

namespace QUAVABEX.UI.Base.Regions
{
    /// <summary>
    /// Dummy journal um an die History vom Navigieren im Screen heranzukommen
    /// </summary>
    public class DummyJournal: IRegionNavigationJournal
    {
       /// <summary>
       /// These properties are never assigned, so CanGoBack and CanGoForward stay false and
       /// CurrentEntry stays null.
       /// </summary>
       public bool CanGoBack { get; }
       public bool CanGoForward { get; }
       public IRegionNavigationJournalEntry CurrentEntry { get; }
       public INavigateAsync NavigationTarget { get; set; }
       
       public void Clear()
       {
       }

       public void GoBack()
       {
       }

       public void GoForward()
       {
       }

       /// <summary>
       /// Ignores every entry, so no navigation history is ever recorded.
       /// </summary>
       public void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory)
       {
       }

    }
}
