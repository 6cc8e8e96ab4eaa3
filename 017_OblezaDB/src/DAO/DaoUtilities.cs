using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
namespace Obleza.DB.DAO
{
    /// <summary>
    /// Hält alle von der Query spanned notwendigen Daten (z. B. gecachete Daten) und wird von
    /// den DAOs verwendet, um diese bei den PoCOs wieder anzubinden oder aber Queries abzubrechen
    /// damit der Speicher frei wird! Immer dan verwenden, wenn der MultipleActiveResultSets Modus verwendet
    /// wird.
    /// </summary>
    public class CallSpanningQueryExtInfo<QueryT> : CallSpanningQueryInfo
    {
        /// <summary>
        /// Ziel (POCO, Query, etc.), was die Query speziell spanned.
        /// Damit kann man z. B. explizit eine Query innerhalb einer anderen zuordnen.
        /// </summary>
        public QueryT? Query { get; }

        public CallSpanningQueryExtInfo(int? expectedTotalResults)
            : base(expectedTotalResults)
        {
        }

        public CallSpanningQueryExtInfo(int? expectedTotalResults, QueryT? queryData)
            : base(expectedTotalResults)
        {
            Query = queryData;
        }
    }

    /// <summary>
    /// Hält alle von der Query spanned notwendigen Daten (z. B. gecachete Daten) und wird von
    /// den DAOs verwendet, um diese bei den PoCOs wieder anzubinden oder aber Queries abzubrechen
    /// damit der Speicher frei wird! Immer dan verwenden, wenn der MultipleActiveResultSets Modus verwendet
    /// wird.
    /// </summary>
    public class CallSpanningQueryInfo : IDisposable
    {
        /// <summary>
        /// Die Id der Query, die zur Identifikation der Query zur Query verwendet wird
        /// Insbesondere sollten zwei CallSpanningQueryInfo-Instanzen
        /// nie den gleichen Wert haben.
        /// </summary>
        public Guid QueryId { get; }

        /// <summary>
        /// Die (ungefähr erwartete) Anzahl der Ergebnisse. Auf dieser Basis kann
        /// entgültig entschieden werden, ob eine Query gespanned wird oder nicht.
        /// </summary>
        public int? ExpectedTotalResults { get; }

        /// <summary>
        /// Volatile so a Dispose call on another thread sees the flag. The check-then-set is not
        /// atomic, so two concurrent Dispose calls can both invoke the event.
        /// </summary>
        protected volatile bool _wasDisposed = false;

        public event Action? OnDisposed;

        public CallSpanningQueryInfo(int? expectedTotalResults)
        {
            QueryId = Guid.NewGuid();
            ExpectedTotalResults = expectedTotalResults;
            _wasDisposed = false;
        }

        public void Dispose()
        {
            if (_wasDisposed) return;
            _wasDisposed = true;
            OnDisposed?.Invoke();
        }
    }


    public abstract class DaoBase<P, O> : IReadDataAccess<P>
    {
        /// <summary>
        /// Gibt die Haupttabelle zurück.
        /// Wird u. a. für Rahmenquotenverarbeitung benötigt...
        /// </summary>
        public abstract string Table { get; }

        /// <summary>
        /// Gibt die Abkürzung der Haupttabelle in der Query zurück.
        /// Wird für Rahmenquotenverarbeitung benötigt...
        /// </summary>
        public abstract string TableQualifier { get; }

        /// <summary>
        /// Gibt die komplette Verjoinung für den SELECT zurück, OHNE das FROM.
        /// Im seltensten Falls sollte hier ein 'WHERE' verwendet werden.
        /// </summary>
        public abstract string JoinedSelectTables { get; }

        /// <summary>
        /// Wird für normal selektierte Spalten verwendet, ohne Relationen
        /// </summary>
        public abstract string DefaultSelectColumns { get; }

        /// <summary>
        /// Wird für selectierte Spalten mit Relationen verwendet
        /// </summary>
        public abstract string JoinedSelectColumns { get; }

        /// <summary>
        /// Wird verwendet, um mit Hilfe des Datenreaders die PoCOs zu reanimieren!
        /// </summary>
        public abstract O DefaultSelectOrdinals { get; }

        /// <summary>
        /// Die maximale Anzahl an Spalten, die von <see cref="JoinedSelectColumns"/> selektiert werden,
        /// ohne Relationen und custom-Columns (abhängig vom Aufrufer!)
        /// </summary>
        public abstract int DefaultSelectMaxOrdinal { get; }

        /// <summary>
        /// Die maximale Anzahl an Spalten, die von <see cref="JoinedSelectColumns"/> selektiert werden.
        /// ohne custom-Columns (abhängig vom Aufrufer!)
        /// </summary>
        public abstract int DefaultJoinedSelectMaxOrdinal { get; }

        /// <summary>
        /// Wandelt den aktuellen Datensatz im Leser in die zugehörigen Felder des PoCOs um.
        /// Es dürfen keine Felder gesetzt werden, die von Relationen abhängig sind.
        /// </summary>
        /// <param name="reader">der Datenleser, der auf dem entsprechenden Datensatz steht</param>
        /// <param name="ordinals">die Spaltenangaben, die im Datenleser gültig sind.</param>
        /// <returns>eine Instanz vom PoCO vom Datensatz</returns>
        protected abstract P ReaderToPoco(OleDbDataReader reader, O ordinals);

        /// <summary>
        /// Liest alle Datensätze von der Query
        /// </summary>
        /// <param name="cmd">Das Datenbankkommando, welches die Query/Suche enthält</param>
        /// <param name="includeRelations">Enthält das Ergenis nur das PoCO oder auch
        /// dessen Relationen?</param>
        /// <param name="ordinals">Spaltenangaben, die im Reader des Kommandos gültig sind</param>
        /// <param name="readCustomColumns">Spezielle Spalten, die auch gelesen werden sollen. Dieser
        /// Parameter wird verwendet, um mittels <typeparamref name="P"/> (nicht mit <paramref name="O"/>(!)
        /// auch noch die Spalten zu lesen, die nicht zum DAO gehören!</param>
        /// <returns></returns>
        protected abstract List<P> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, O ordinals,
            Action<OleDbDataReader, P, int>? readCustomColumns = null);

        /// <summary>
        /// Liest alle vorkommenden Datensätze aus dem Datenlesegerät.
        /// </summary>
        /// <param name="includeRelations">Mit Relationen? (oder nur ohne)</param>
        /// <returns>alle Datensätze aus dem Leser</returns>
        protected abstract ICollection<P> DoReadAll(bool includeRelations);

        /// <summary>
        /// Füllt die Liste der Verbindungstabellen.
        /// </summary>
        /// <param name="poco">der PoCO, für den die Verbindungstabellen gelesen werden</param>
        /// <param name="ordinals">Spaltenangaben vom Datenleser.</param>
        protected virtual void ReadRelations(P poco, O ordinals)
        {
            // the default implementation assumes we have no relations at all...
        }

        /// <summary>
        /// Without relations, every "[" in DefaultSelectColumns is prefixed with the qualifier. For
        /// example, "[ID], [NAME]" with qualifier "t" becomes "t.[ID], t.[NAME]". Any "[" outside a
        /// column name is rewritten too.
        /// </summary>
        public string SelectColumns(bool includeRelations)
        {
            if (!includeRelations)
            {
                // replace '[' with 'TableQualifier'.[ to extend the table column with the table qualifier
                return DefaultSelectColumns.Replace("[", TableQualifier + ".[");
            }
            else
            {
                return JoinedSelectColumns;
            }
        }

        /// <summary>
        /// maxOrdinal reports how many columns the chosen select list covers, so callers can place
        /// custom columns after it.
        /// </summary>
        public string SelectColumns(bool includeRelations, out int maxOrdinal)
        {
            if (includeRelations)
            {
                maxOrdinal = DefaultJoinedSelectMaxOrdinal;
            }
            else
            {
                maxOrdinal = DefaultSelectMaxOrdinal;
            }

            return SelectColumns(includeRelations);
        }

        public string SelectTables(bool includeRelations)
        {
            if (!includeRelations)
            {
                // Without relations the FROM part is just the main table with its alias, which
                // matches the qualified columns from SelectColumns.
                return Table + " " + TableQualifier;
            }
            else
            {
                return JoinedSelectTables;
            }
        }

        /// <summary>
        /// Liest die Datensatzspalten, die gleich sein sollten wie in <see cref="DefaultSelectOrdinals"/>
        /// Achtung! Shift hat nur einen Effekt auf DefaultSelectOrdinals - denn diese werden durch diese Methode
        /// manipuliert.
        /// </summary>
        /// <param name="shift">Verschiebung der Ordinalen</param>
        /// <returns>Die Spaltenangaben.</returns>
        public O GetOrdinals(int shift = 0)
        {
            // need reflection here, but it is not too expensive since there are not many ordinals...
            // note that boxing/unboxing the value influces the performance, too!
            object ordinals = DefaultSelectOrdinals!;

            foreach (var field in typeof(O).GetFields())
            {
                // Each public field of O is expected to be an int or an int?; other field types
                // make this cast throw. Null fields stay null.
                int? ordinalField = ((int?)field.GetValue(ordinals));
                if (ordinalField != null)
                {
                    // For example, a shift of 3 turns ordinal 0 into 3, for a select list that
                    // starts with three extra columns.
                    field.SetValue(ordinals, ordinalField + shift);
                }
            }

            return (O)ordinals;
        }

        protected P ReaderToPoco(OleDbDataReader reader, bool includeRelations)
        {
            return ReaderToPoco(reader, includeRelations, DefaultSelectOrdinals);
        }

        /// <summary>
        /// Wandelt den aktuellen Datensatz im Leser in die zugehörigen Felder des PoCOs um.
        /// dies umfasst auch etwaige Relationen!
        /// </summary>
        /// <param name="reader">der Datenleser</param>
        /// <param name="includeRelations">mit Relationen?</param>
        /// <param name="ordinals">die Spaltenangaben des Lesers</param>
        /// <returns>Eine Instanz des resultierenden PoCO</returns>
        public P ReaderToPoco(OleDbDataReader reader, bool includeRelations, O ordinals)
        {
            // Plain columns are read first; relation fields are filled only afterwards and only
            // when asked for.
            P poco = ReaderToPoco(reader, ordinals);

            if (includeRelations)
            {
                ReadRelations(poco, ordinals);
            }

            return poco;
        }

        /// <summary>
        /// Liest alle Datensätze von der Query unter Berücksichtigung, dass auch Relationen gelesen 
        /// werden sollen
        /// </summary>
        /// <param name="cmd">Das Datenbankkommando, welches die Query/Suche enthält</param>
        /// <param name="includeRelations">Enthält das Ergenis nur das PoCO oder auch
        /// dessen Relationen?</param>
        /// <param name="readCustomColumns">Spezielle Spalten, die auch gelesen werden sollen. Dieser
        /// Parameter wird verwendet, um mittels <typeparamref name="P"/> (nicht mit <paramref name="O"/>(!)
        /// auch noch die Spalten zu lesen, die nicht zum DAO gehören!</param>
        /// <returns></returns>
        protected List<P> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, 
            Action<OleDbDataReader, P, int>? readCustomColumns = null)
        {
            return ReadAllFromCmd(cmd, includeRelations, DefaultSelectOrdinals, readCustomColumns);
        }

        /// <summary>
        /// Liest alle Datensätze.
        /// </summary>
        /// <param name="includeRelations">Mit Relationen? (oder nur ohne)</param>
        /// <returns>alle Datensätze</returns>
        public virtual ICollection<P> ReadAll(bool includeRelations)
        {
            return DoReadAll(includeRelations);
        }
    }

    public abstract class DaoBaseRange<P, O> : DaoBase<P, O>, IQueryRangeDataAccess<P>
    {
        public abstract P? FindOneByKey(P poco, bool includeRelations = true);

        protected abstract ICollection<P> DoFindByKey(IEnumerable<P> primaryKeys, bool includeRelations);

        /// <summary>
        /// A sequence with no keys returns an empty list without querying. Exactly one key goes to
        /// FindOneByKey, and a missing row yields an empty list. The sequence may be enumerated
        /// several times.
        /// </summary>
        public virtual ICollection<P> FindByKey(IEnumerable<P> primaryKeys, bool includeRelations = true)
        {
            if (!primaryKeys.Any())
            {
                return new List<P>();
            }
            // if we have only one item lets use the single key implementation...
            if (!primaryKeys.Skip(1).Any())
            {
                var list = new[] { FindOneByKey(primaryKeys.First(), includeRelations) };
                return list.Where(e => e != null).ToList();
            }
            return DoFindByKey(primaryKeys, includeRelations);
        }
    }

    /// <summary>
    /// Für DAOs, die mit Relationen lesen, die nicht in der Tabelle gefüllt sind, benötigt
    /// man diese Klasse um im Lesezugriff asymmetrische Relationen trotzdem zufüllen.
    /// Diese werden dann mittels Datenstore von einem schmutzigen DataAccess Hack
    /// an die PoCO gebunden. neue Patterns? :/
    /// </summary>
    /// <typeparam name="P">der Datentyp der zu lesenden Pocos</typeparam>
    /// <typeparam name="D">der Datentyp der zu bindenden Daten</typeparam>
    /// <typeparam name="O">die Spaltennamen/Ordinalen.</typeparam>
    public abstract class DaoBaseRelation<P, D, O> : DaoBase<P, O>
        where D : class
    {
        /// <summary>
        /// The relation data is held per thread so that concurrent reads on different threads do
        /// not see each other's store.
        /// </summary>
        protected readonly System.Threading.ThreadLocal<D?> relationsDataStore;

        public DaoBaseRelation()
        {
            relationsDataStore = new System.Threading.ThreadLocal<D?>(() => null, trackAllValues: false);
        }

        /// <summary>
        /// Füllt die Relationen des PoCOs mittels Hack
        /// </summary>
        /// <param name="poco">der PoCO</param>
        /// <param name="ordinals">die Daten des Datenlesers, damit andere Spalten gelesen werden können</param>
        protected override abstract void ReadRelations(P poco, O ordinals);

        /// <summary>
        /// Liest die nicht in der Tabelle enthaltenen Realations aus einer externen Quelle
        /// </summary>
        /// <param name="primaryKeys">Wenn null, dann kann das komplette Set ausgelesen werden</param>
        /// <returns></returns>
        protected abstract D? GetRelationData(IEnumerable<P>? primaryKeys = null);

        /// <summary>
        /// A store that is already set, for example by an outer call, is reused and left in place.
        /// Only a store loaded here is cleared afterwards.
        /// </summary>
        public override ICollection<P> ReadAll(bool includeRelations)
        {
            bool createdRelationsDataStore = false;
            if (relationsDataStore.Value is null)
            {
                var daoRelationsStore = GetRelationData();
                if(daoRelationsStore != null)
                {
                    relationsDataStore.Value = daoRelationsStore;
                    createdRelationsDataStore = true;
                }
            }

            // A store created here is reset afterwards, even if DoReadAll throws.
            try
            {
                return DoReadAll(includeRelations);
            }
            finally
            {
                if (createdRelationsDataStore)
                {
                    relationsDataStore.Value = null;
                }
            }
        }
    }

    public abstract class DaoBaseRangeRelation<P, D, O> : DaoBaseRelation<P, D, O>, IQueryRangeDataAccess<P>
        where D : class
    {
        public abstract P? FindOneByKey(P poco, bool includeRelations);

        protected abstract ICollection<P> DoFindByKey(IEnumerable<P> primaryKeys, bool includeRelations);

        public ICollection<P> FindByKey(IEnumerable<P> primaryKeys, bool includeRelations)
        {
            if (!primaryKeys.Any())
            {
                return new List<P>();
            }
            // if we have only one item lets use the single key implementation...
            if (!primaryKeys.Skip(1).Any())
            {
                var list = new[] { FindOneByKey(primaryKeys.First(), includeRelations) };
                return list.Where(e => e != null).ToList();
            }

            // Relation data is loaded only for the requested keys, and only when no outer call on
            // this thread has already set a store.
            bool createdRelationsDataStore = false;
            if (relationsDataStore.Value is null)
            {
                var daoRelationsStore = GetRelationData(primaryKeys);
                if (daoRelationsStore != null)
                {
                    relationsDataStore.Value = daoRelationsStore;
                    createdRelationsDataStore = true;
                }
            }

            // A store created here is reset afterwards, even if DoFindByKey throws.
            try
            {
                return DoFindByKey(primaryKeys, includeRelations);
            }
            finally
            {
                if (createdRelationsDataStore)
                {
                    relationsDataStore.Value = null;
                }
            }
        }
    }

    /// <summary>
    /// Helper, um die Daten-DCs von den DAOs wieder anderen PoCOs angehängt werden können, um immer und immer wieder
    /// Queries abzubrechen. Und dann nochmal zu starten, um diese in weiteren PoCOs zu nutzen. Dann hängt die Methode
    /// selbst sehr eng mit den Daten zusammen, die bei setzen der Member aufgrund der Queries bekommen werden... Und das
    /// ist schon leicht schmutzig...
    /// </summary>
    /// <typeparam name="DataT"></typeparam>
    public class DaoCallSpanningHelper<DataT>
    {
        /// <summary>
        /// The key is held weakly, so a query info that is no longer referenced elsewhere lets its
        /// cache entry be pruned.
        /// </summary>
        private struct NodeData
        {
            public WeakReference<CallSpanningQueryInfo> key;
            public DataT data;
        }

        /// <summary>
        /// The list is not synchronized, so concurrent use from several threads needs outside
        /// locking.
        /// </summary>
        private readonly LinkedList<NodeData> _entries;

        private readonly Func<DataT> _loadDataCache;
        /// <summary>
        /// Minimale erwartenete Zeilen, die benötigt werden, ab wann eine Query 
        /// als übergreifend und damit cache-würdig genutzt wird.
        /// </summary>
        private readonly int _threshold;

        public DaoCallSpanningHelper(Func<DataT> loadDataCache, int threshold)
        {
            _entries = new LinkedList<NodeData>();
            _loadDataCache = loadDataCache ?? throw new ArgumentNullException(nameof(loadDataCache));
            _threshold = threshold;
        }

        /// <summary>
        /// No query info means no caching. An unknown expected count, or one at or above the
        /// threshold, loads the data or reuses the cached data for that query.
        /// </summary>
        public DataT? GetCachedData(CallSpanningQueryInfo? queryInfo)
        {
            if (queryInfo == null)
            {
                return default;
            }
            else if (queryInfo.ExpectedTotalResults == null || queryInfo.ExpectedTotalResults >= _threshold)
            {
                return EnsureDataLoaded(queryInfo).Value.data; // force value load!
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// Löscht alle eingetragenen Cache-Daten
        /// </summary>
        public void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// Löscht alle Einträge, deren Schlüssel nicht gespeichert ist
        /// </summary>
        public void CleanupNoLongerUsed()
        {
            // A fresh query info never matches an entry, so the search walks the whole list and
            // only removes the dead entries.
            FindListNode(new CallSpanningQueryInfo(1));
        }

        private LinkedListNode<NodeData>? FindListNode(CallSpanningQueryInfo queryInfo)
        {
            var current = _entries.First;
            while (current != null)
            {
                CallSpanningQueryInfo? key = null;
                // Dead nodes are removed while walking, so each search also prunes the list.
                while((current != null) && !current.Value.key.TryGetTarget(out key))
                {
                    // Ziel kann nicht aufgelöst werden... also löschen, es wird nicht mehr
                    // benötigt
                    var prev = current;
                    current = current.Next;
                    _entries.Remove(prev);
                }

                if (current == null)
                {
                    break;
                }
                else if (key == queryInfo)
                {
                    return current;
                }

                current = current.Next;
            }

            return null;
        }

        private LinkedListNode<NodeData> EnsureDataLoaded(CallSpanningQueryInfo queryInfo) {
            var current = FindListNode(queryInfo);
            if (current != null) {
                return current;
            }
            else {
                var newNode = new NodeData()
                {
                    key = new WeakReference<CallSpanningQueryInfo>(queryInfo),
                    data = _loadDataCache.Invoke()
                };
                return _entries.AddLast(newNode);
            }
        }
    }
}
