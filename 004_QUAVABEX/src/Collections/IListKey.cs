/*
 * Declares key-based index lookup, membership test and removal for items of T.
 */
namespace QUAVABEX.Collections {
	public interface IListKey<T> {
		int IndexOfKey (T item);
		bool ContainsKey (T item);
		bool RemoveWithKey (T item);
	}
}
