using Infragistics.Controls.Editors;
using System.Collections.ObjectModel;


namespace QUAVABEX.UI.Controls
{
    /// <summary>筛选条件集合</summary>
    public class ComboItemFilterOC : ObservableCollection<ComboItemFilter>
    {
    }
}
