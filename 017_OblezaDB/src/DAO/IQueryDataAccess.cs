/*
 * Defines data-access contracts for reading all items, finding one or several items by key, and
 * batchable key lookups, with writing and delete-all kept in separate interfaces. Keys are passed
 * as P values.
 */
using System.Collections.Generic;

namespace Obleza.DB.DAO
{
    public interface IQueryDataAccess<P>
        : IReadDataAccess<P>
    {
        P FindOneByKey(P poco, bool includeRelations = true);
    }

    public interface IQueryRangeDataAccess<P>
        : IQueryDataAccess<P>
        , IReadDataAccess<P>
    {
        /// <summary>
        /// FaultTolerantFindByKey calls this once per batch of keys and wraps each returned item in
        /// a KeyQueryResult.
        /// </summary>
        ICollection<P> FindByKey(IEnumerable<P> primaryKeys, bool includeRelations = true);
    }

    public interface IQueryRangeBatchableDataAccess<P>
        : IQueryRangeDataAccess<P>
        , IQueryDataAccess<P>
        , IReadDataAccess<P>
    {
        /// <summary>
        /// The batchable FaultTolerantFindByKey overload creates one CallSpanningQueryInfo sized to
        /// the total key count and passes that same instance to every batch call.
        /// </summary>
        ICollection<P> FindByKey(CallSpanningQueryInfo enclosingQueryInfo, IEnumerable<P> primaryKeys, bool includeRelations = true);
        P FindOneByKey(CallSpanningQueryInfo enclosingQueryInfo, P poco, bool includeRelations = true);
    }

    public interface IReadDataAccess<P>
    {
        ICollection<P> ReadAll(bool includeRelations = true);
    }

    public interface IWriteDataAccess<P>
        : IResetData
    {
        void Insert(P poco);
        int Insert(IEnumerable<P> pocos);

        bool Update(P poco);
        int Update(IEnumerable<P> pocos);

        void Delete(P poco);
        int Delete(IEnumerable<P> pocos);
    }

    public interface IResetData
    {
        void DeleteAll();
    }
}
