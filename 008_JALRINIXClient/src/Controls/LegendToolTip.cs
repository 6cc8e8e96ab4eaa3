using System.Windows.Controls;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Tooltip of the delta filter button whose text says which rows the filter shows.
    /// </summary>
    public class LegendToolTip : ToolTip
    {
        public string ToolTipText
        {
            get => Content as string;
            set => Content = value;
        }
    }
}
