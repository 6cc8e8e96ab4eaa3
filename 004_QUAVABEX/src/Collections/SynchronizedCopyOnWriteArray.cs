using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace QUAVABEX.Collections {
    /// <summary>
    /// Writers are serialised by a lock and replace Data with a new immutable array, so readers
    /// never lock and each read sees one consistent snapshot.
    /// </summary>
    public class SynchronizedCopyOnWriteArray<T> {
        /// <summary>
        /// Read Data once into a local when several reads must agree, since a writer can swap it
        /// between reads.
        /// </summary>
        public ImmutableArray<T> Data { get; private set; }

        private readonly Object _writeLock = new Object ();

        public SynchronizedCopyOnWriteArray () : this (ImmutableArray.Create<T> ()) { }

        public SynchronizedCopyOnWriteArray (ImmutableArray<T> data) {
            Data = data;
        }

        public void Add (T item) {
            // The lock only stops concurrent writers from losing each other's updates; reads do
            // not take it.
            lock (_writeLock) {
                Data = Data.Add (item);
            }
        }

        public void AddRange (IEnumerable<T> items) {
            lock (_writeLock) {
                Data = Data.AddRange (items);
            }
        }

        public void Clear () {
            lock (_writeLock) {
                Data = ImmutableArray.Create<T> ();
            }
        }

        public void Insert (int index, T item) {
            lock (_writeLock) {
                Data = Data.Insert (index, item);
            }
        }

        public void InsertRange (int index, IEnumerable<T> items) {
            lock (_writeLock) {
                Data = Data.InsertRange (index, items);
            }
        }

        public void Remove (T item) {
            lock (_writeLock) {
                // Removes only the first equal element; an absent item leaves the contents
                // unchanged.
                Data = Data.Remove (item);
            }
        }

        public void RemoveAll (Predicate<T> match) {
            lock (_writeLock) {
                Data = Data.RemoveAll (match);
            }
        }

        public void RemoveAt (int index) {
            lock (_writeLock) {
                Data = Data.RemoveAt (index);
            }
        }

        public void RemoveRange (IEnumerable<T> items) {
            lock (_writeLock) {
                Data = Data.RemoveRange (items);
            }
        }

        public void RemoveRange (int index, int length) {
            lock (_writeLock) {
                Data = Data.RemoveRange (index, length);
            }
        }

        public void Replace (T oldValue, T newValue) {
            lock (_writeLock) {
                // Unlike Remove, ImmutableArray.Replace throws when oldValue is absent.
                Data = Data.Replace (oldValue, newValue);
            }
        }

        public void SetItem (int index, T item) {
            lock (_writeLock) {
                Data = Data.SetItem (index, item);
            }
        }

        /// <summary>
        /// Sortiert die Elemente in diesem ImmutableArray mithilfe des Standardvergleichs.
        /// </summary>
        public void Sort () {
            lock (_writeLock) {
                Data = Data.Sort ();
            }
        }

        /// <summary>
        /// Sortiert die Elemente in diesem Array mithilfe eines angegebenen Comparison.
        /// </summary>
        /// <param name="comparison">Die Comparison, die beim Sortieren verwendet werden soll.</param>
        public void Sort (Comparison<T> comparison) {
            lock (_writeLock) {
                Data = Data.Sort (comparison);
            }
        }

        /// <summary>
        /// Sortiert die Elemente in diesem Array mithilfe eines angegebenen Comparer.
        /// </summary>
        /// <param name="index">Der nullbasierte Index des zu sortierenden Bereichs.</param>
        /// <param name="count">Anzahl der zu sortierenden Elemente.</param>
        /// <param name="comparer">Der Comparer, der beim Sortieren verwendet werden soll.</param>
        public void Sort (int index, int count, IComparer<T> comparer) {
            lock (_writeLock) {
                Data = Data.Sort (index, count, comparer);
            }
        }

        /// <summary>
        /// Sortiert die Elemente in diesem Array mithilfe eines angegebenen Comparer.
        /// </summary>
        /// <param name="comparer">Der Comparer, der beim Sortieren verwendet werden soll.</param>
        public void Sort (IComparer<T> comparer) {
            lock (_writeLock) {
                Data = Data.Sort (comparer);
            }
        }
    }
}
