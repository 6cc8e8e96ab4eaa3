using System.Collections.Generic;
using System.Linq;

namespace QUAVABEX.Collections {
	public static class ListTools {
		/// <summary>
		/// Wenn der Index außerhalb des erlaubten Bereich liegt, wird das Objekt hinten angefügt.
		/// </summary>
		public static void InsertOrAdd<T> (this IList<T> list, int index, T item) {
			// Negative indices are clamped to 0, so they insert at the front rather than throwing;
			// e.g. index -3 on [a,b] gives [item,a,b].
			if (index < 0)
				index = 0;
			// Any index at or beyond Count appends, so index 10 on a two-item list adds at
			// position 2.
			if (index < list.Count)
				list.Insert (index, item);
			else
				list.Add (item);
		}

		public static void ReplaceOrAdd<T> (this IList<T> list, int index, T item) {
			// Only a valid index removes an item first; out-of-range indices fall through to
			// InsertOrAdd and so insert or append without replacing anything.
			if (index < list.Count && index >= 0)
				list.RemoveAt (index);
			list.InsertOrAdd (index: index, item: item);
		}

		/// <summary>
		/// Die Liste newList muss auf die Liste oldList aufgebaut werden. Die Unterschiede werden in die folgenden Listen gespeichert:
		/// <para />
		/// addedItems:   Die neu hinzugekommenen Items
		/// <para />
		/// removedItems: Die nicht mehr vorhanden Items
		/// </summary>
		public static void Delta<T> (this IList<T> oldList, IList<T> newList, out List<T> addedItems, out List<T> removedItems, IEqualityComparer<T> comparer) {
			addedItems = new List<T> ();
			removedItems = new List<T> ();
			// Equal sequences skip the scans and leave both outputs empty; a pure reorder also
			// yields two empty lists, because membership rather than position is compared.
			if (!newList.SequenceEqual (oldList, comparer)) {
				foreach (T item in oldList) {
					// Contains is linear, so the two loops cost old count times new count
					// comparisons; duplicates in oldList are each reported if absent from newList.
					if (!newList.Contains (item, comparer))
						removedItems.Add (item);
				}
				foreach (T item in newList) {
					if (!oldList.Contains (item, comparer))
						addedItems.Add (item);
				}
			}
		}
	}
}
