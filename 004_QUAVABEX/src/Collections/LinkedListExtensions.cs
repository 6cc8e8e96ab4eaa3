using System;
using System.Collections.Generic;

namespace QUAVABEX.Collections {

    public static class LinkedListExtensions {

        /// <summary>
        ///   Durchsucht eine Liste nach einem Wert
        /// </summary>
        /// <typeparam name = "T">Der Typ der Values der verlinkten Liste.</typeparam>
        /// <param name = "list">Die Liste, die durchsucht wird</param>
        /// <param name = "predicate">Die Bedingung, bei der die Suche beendet werden soll.</param>
        /// <returns>Der erste Knoten, bei dem die Predicate true liefert, sonst null</returns>
        public static LinkedListNode<T> FirstNodeOrDefault<T> (this LinkedList<T> list, Predicate<T> predicate) {
            // Walks from First towards Last, so with several matches the node nearest the head is
            // returned; an empty list returns null without calling the predicate.
            for (var current = list.First; current != null; current = current.Next) {
                if (predicate (current.Value))
                    return current;
            }
            // Null rather than an exception when no value matches, including for an empty list.
            return null;
        }
    }
}
