using Infragistics.Windows.DataPresenter;
using System;
using System.Threading.Tasks;
using JALRINIX.Common;

using System.Collections.Generic;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// wrapper um die Infragistics Excel Exports zu verwenden
    /// das Interface IDataGridExporter ist die Basisklasse für alle spezielleren Ableitungen welche unterschiedlich DataGrids exportieren
    /// </summary>
    public interface IDataGridExporter
    {

        /// <summary>
        /// toExport is a List&lt;object&gt;, so item types are not checked at compile time.
        /// getCellValuelText must return both the value and its display text for each cell.
        /// </summary>
        Task Export(XamDataGrid dataGrid, List<object> toExport, Func<Object, (object ValueRaw, string Text)> getCellValuelText);


    }
}
