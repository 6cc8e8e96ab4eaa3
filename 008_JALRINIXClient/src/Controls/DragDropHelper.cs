namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Payload of a drag and drop: the dragged object (e.g. a DocumentAttached), read by the DataGrid
    /// drop handlers via e.Data.GetData(typeof(DragDropHelper)).
    /// </summary>
    public class DragDropHelper
    {
        public DragDropHelper(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }
}
