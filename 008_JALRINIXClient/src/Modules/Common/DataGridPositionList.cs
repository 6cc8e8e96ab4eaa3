/*
 * Wraps a sequence in an observable collection that also answers IBindingList capability queries.
 * New items may be requested, while editing, removal, searching and sorting are reported as
 * unsupported. The sort, index and search members leave the list as it is.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JALRINIX.Client.Modules.Common
{
    public class DataGridPositionList<I, T> : ObservableCollection<I>, IBindingList
    {
        /// <summary>
        /// Copies the given items into the collection in enumeration order; the source sequence is
        /// not observed afterwards.
        /// </summary>
        public DataGridPositionList(System.Collections.Generic.IEnumerable<I> p) : base(p)
        { }

        public bool AllowNew { get { return true; } }
        public bool AllowEdit { get { return false; } }
        public bool AllowRemove { get { return false; } }
        public bool SupportsChangeNotification { get { return true; } }
        public bool SupportsSearching { get { return false; } }
        public bool SupportsSorting { get { return false; } }
        public bool IsSorted { get { return false; } }
        public PropertyDescriptor SortProperty { get { throw new System.NotImplementedException(); } }
        public ListSortDirection SortDirection { get { throw new System.NotImplementedException(); } }

        public event ListChangedEventHandler ListChanged;

        public void AddIndex(PropertyDescriptor property)
        {
           
        }

        public object AddNew()
        {
            return default(T);
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
           
        }

        public int Find(PropertyDescriptor property, object key)
        {
            return 0;
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            
        }

        public void RemoveSort()
        {
            
        }
    }
}
