using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using JetBrains.Annotations;
using System.Linq;
using System.Collections.Immutable;
using System.Collections;

namespace QUAVABEX.Collections {
	public static class ObservableCollectionTools {
		/// <summary>
		///   Gibt den Erweiterten CollectionChanged Eventhandler zurück.
		///   <para />
		///   collectionChanged erhält zusätzlich zu den normalen args auch noch die Sammlung vor der Änderung.
		/// </summary>
		/// <typeparam name = "T">Der Typ der Items im ObservableArray</typeparam>
		/// <param name = "thiz">Die Sammlung, für die das Event gebaut werden soll.</param>
		/// <param name = "collectionChanged">Ein Event which aufgerufen wird, wenn die Sammlung ein Veränderung erfahren hat.<para/>Es werden args und die Sammlung vor den Updates tupplet (args, immutablelist) mitgegeben.</param>
		/// <exception cref = "System.Exception">Die Sammlung, für die der Event erzeugt wurde, stimmt nicht mit der Sammlung, für die der CollectionChanged aufgerufen wurde überein.</exception>
		public static NotifyCollectionChangedEventHandler GetExtendedChangeHandler<T> (this ObservableCollection<T> thiz, Action<object, NotifyCollectionChangedEventArgs, ImmutableList<T>> collectionChanged) {
			// Snapshot taken when the handler is built; it is the "before" list handed to the
			// first change, so the handler should be attached right away.
			var listAfterLastChange = thiz.ToImmutableList();
			NotifyCollectionChangedEventHandler ret = (sender, e) => {
				// The snapshot only describes thiz, so a handler attached to another collection
				// would report a wrong previous state.
				if (sender != thiz)
					throw new Exception ("The CollectionChanged was added to a collection different from the one which as used to crete it. This is not allowed.");
				// The callback runs before the snapshot is refreshed, so it sees the contents from
				// before this change.
				collectionChanged (sender, e, listAfterLastChange);
				// Refreshed after each change so the next event gets the state that this change
				// produced.
				listAfterLastChange = thiz.ToImmutableList();
			};
			return ret;
		}

		public static PropertyChangeForItemsManager<T> PropertyChangeForItems<T> (this ObservableCollection<T> thiz, PropertyChangedEventHandler propertyOfItemChanged) where T : INotifyPropertyChanged {
			// Assigned after the handler is built; the closure reads it at event time, so events
			// before assignment are ignored.
			PropertyChangeForItemsManager<T> ret = null;
			var collectionChanged = thiz.GetExtendedChangeHandler((sender, args, listAfterLastChange) =>
				{
					// Nothing is rewired until AddHandler has run, and after RemoveHandler events
					// stop touching item subscriptions.
					if (ret == null || !ret.IsAdded) {
						return;
					}
					switch (args.Action) {
						case NotifyCollectionChangedAction.Add:
							foreach (var item in args.NewItems.Cast<T> ())
								item.PropertyChanged += propertyOfItemChanged;
							break;
						case NotifyCollectionChangedAction.Remove:
							foreach (var item in args.OldItems.Cast<T> ())
								item.PropertyChanged -= propertyOfItemChanged;
							break;
						case NotifyCollectionChangedAction.Replace:
							foreach (var item in args.OldItems.Cast<T> ())
								item.PropertyChanged -= propertyOfItemChanged;
							foreach (var item in args.NewItems.Cast<T> ())
								item.PropertyChanged += propertyOfItemChanged;
							break;
						case NotifyCollectionChangedAction.Reset:
							// Reset carries no OldItems, so the previous snapshot is the only
							// record of which items were subscribed.
							foreach (var item in listAfterLastChange)
								item.PropertyChanged -= propertyOfItemChanged;
							foreach (var item in ((ObservableCollection<T>)sender))
								item.PropertyChanged += propertyOfItemChanged;
							break;
						case NotifyCollectionChangedAction.Move:
							// Moving an item does not change membership, so subscriptions stay as
							// they are.
							break;
						default:
							throw new ArgumentOutOfRangeException (nameof(args), args.Action, "args.Action (NotifyCollectionChangedAction) should not have more than 5 possible values.");
					}
				});
			ret = new PropertyChangeForItemsManager<T> (thiz, collectionChanged, propertyOfItemChanged);
			return ret;
		}

		/// <summary>
		/// Attaches the property handler to every current item and keeps it in step with adds,
		/// removes, replaces and resets while IsAdded is true.
		/// </summary>
		public class PropertyChangeForItemsManager<T> where T : INotifyPropertyChanged {
			public bool IsAdded { get; private set; }
			private readonly ObservableCollection<T> _collection;
			private readonly NotifyCollectionChangedEventHandler _collectionChanged;
			private readonly PropertyChangedEventHandler _propertyChanged;

			internal PropertyChangeForItemsManager ([NotNull]ObservableCollection<T> collection, [NotNull]NotifyCollectionChangedEventHandler collectionChanged, [NotNull]PropertyChangedEventHandler propertyChanged) {
				if (collection == null) throw new ArgumentNullException(nameof(collection));
				if (collectionChanged == null) throw new ArgumentNullException(nameof(collectionChanged));
				if (propertyChanged == null) throw new ArgumentNullException(nameof(propertyChanged));
				this._collection = collection;
				this._collectionChanged = collectionChanged;
				this._propertyChanged = propertyChanged;
			}

			public void AddHandler () {
				if (IsAdded)
					return;
				// Brings the handler's snapshot up to date with the current items; while IsAdded
				// is false the handler ignores the event and only refreshes its snapshot.
				_collectionChanged(_collection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				// The flag is set before subscribing so the collection handler treats the
				// collection as active from the first event.
				IsAdded = true;
				_collection.CollectionChanged += _collectionChanged;
				// Items present before AddHandler are subscribed here, since no change event will
				// ever report them.
				foreach (var item in _collection)
					item.PropertyChanged += _propertyChanged;
			}

			/// <summary>
			/// Calling twice or before AddHandler does nothing, so subscriptions are never removed
			/// twice.
			/// </summary>
			public void RemoveHandler () {
				if (!IsAdded)
					return;
				IsAdded = false;
				_collection.CollectionChanged -= _collectionChanged;
				foreach (var item in _collection)
					item.PropertyChanged -= _propertyChanged;
			}
		}

		/// <summary>
		/// Verschiebt die Elemente der order Collection in die corresponded Collection.<para/>
		/// <example>
		/// Die items in der order collection: 0, 1, 2, 3, .., n.
		/// Die Collection collection hat 2, jedoch noch nicht die anderen items.<para/>
		/// Mit der Methode werden alle schon in <paramref name="collection"/> enthaltenen Elemente, gemäß ihrer Reihenfolge in der Collection <paramref name="order"/> ab dem Index <paramref name="newStartingIdx"/>
		/// angeordnet.
		/// <b>Hinweis</b>Sinn dieser Methode ist es schon bestehe Elemente zu ordnen.
		/// <para/>Sie liefert bei Listen in denen sich die Inhalte nicht überschneiden keine gewünschten Ergebnisse.
		/// </example>
		/// </summary>
		public static void MoveInThisOrderedTo<T> (this IEnumerable<T> order, ObservableCollection<T> collection, int newStartingIdx) {
			if (order == null) throw new ArgumentNullException(nameof(order));
			if (collection == null) throw new ArgumentNullException(nameof(collection));
			if (newStartingIdx < 0) throw new ArgumentException($"Der Index ({newStartingIdx}) darf nicht negativ sein.", nameof(newStartingIdx));
			if (newStartingIdx >= collection.Count) throw new ArgumentException($"Der Index ({newStartingIdx}) darf nicht größer gleich sein als die Listenanzahl {collection.Count}.", nameof(newStartingIdx));
			// Next target slot; every element of order that is found in collection is placed there
			// in turn, and elements absent from collection are skipped.
			int curNextWritePos = newStartingIdx;
			foreach (var effected in order) {
				var oldIndex = collection.IndexOf(effected);
				if (oldIndex == -1)
					continue;
				// Already in place; only the write position advances.
				if (oldIndex == curNextWritePos)
					curNextWritePos++;
				else if (oldIndex < curNextWritePos)
					collection.Move(oldIndex, curNextWritePos - 1);
				else if (oldIndex > curNextWritePos) {
					// Pulling the item down shifts everything between the two positions one step
					// up, so earlier placed items are not disturbed.
					collection.Move(oldIndex, curNextWritePos);
					curNextWritePos++;
				}
			}
		}
	}
}
