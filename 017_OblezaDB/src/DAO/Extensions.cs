using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB.DAO;

namespace Obleza.DB.DAO
{
    public static class DaoExtensions
    {
        /// <summary>
        /// Queries the given primary keys in batches. If a batch fails and stopTrying doesn't end the query, the batch is retried with the next smaller batch size.
        /// Batch sizes are tried in descending order, so the largest batch size that succeeds is preferred.
        /// </summary>
        public static QueryResult<KeyQueryResult<P>> FaultTolerantFindByKey<P>(this IQueryRangeDataAccess<P> thiz, bool includeRelations, IEnumerable<P> primaryKeys, Func<Exception, bool> stopTrying)
        {
            // int.MaxValue first tries all keys in one query; size 1 as the last step isolates the
            // individual keys that fail.
            return thiz.FaultTolerantFindByKey(includeRelations, primaryKeys, stopTrying, int.MaxValue, 1);
        }

        /// <summary>
        /// Queries the given primary keys in batches. If a batch fails and stopTrying doesn't end the query, the batch is retried with the next smaller batch size.
        /// Batch sizes are tried in descending order, so the largest batch size that succeeds is preferred.
        /// </summary>
        public static QueryResult<KeyQueryResult<P>> FaultTolerantFindByKey<P>(this IQueryRangeBatchableDataAccess<P> thiz, bool includeRelations, IEnumerable<P> primaryKeys, Func<Exception, bool> stopTrying)
        {
            return thiz.FaultTolerantFindByKey(includeRelations, primaryKeys, stopTrying, int.MaxValue, 1);
        }

        /// <summary>
        /// Queries the given primary keys in batches. If a batch fails and stopTrying doesn't end the query, the batch is retried with the next smaller batch size.
        /// Batch sizes are tried in descending order, so the largest batch size that succeeds is preferred.
        /// </summary>
        public static QueryResult<KeyQueryResult<P>> FaultTolerantFindByKey<P>(this IQueryRangeDataAccess<P> thiz, bool includeRelations, IEnumerable<P> primaryKeys, Func<Exception, bool> stopTrying, params int[] batchSizes)
        {
            return FaultTolerantFindByKey(pkData => thiz.FindByKey(pkData, includeRelations), primaryKeys, stopTrying, batchSizes);
        }

        /// <summary>
        /// Queries the given primary keys in batches. If a batch fails and stopTrying doesn't end the query, the batch is retried with the next smaller batch size.
        /// Batch sizes are tried in descending order, so the largest batch size that succeeds is preferred.
        /// </summary>
        public static QueryResult<KeyQueryResult<P>> FaultTolerantFindByKey<P>(this IQueryRangeBatchableDataAccess<P> thiz, bool includeRelations, IEnumerable<P> primaryKeys, Func<Exception, bool> stopTrying, params int[] batchSizes)
        {
            // One query info object spans all batch calls of this query and is disposed only after
            // every batch and retry has finished.
            using (var queryMetaData = new CallSpanningQueryInfo(primaryKeys.Count()))
            {
                return FaultTolerantFindByKey(pkData => thiz.FindByKey(queryMetaData, pkData, includeRelations), primaryKeys, stopTrying, batchSizes);
            }
        }

        /// <summary>
        /// Queries the given primary keys in batches. If a batch fails and stopTrying doesn't end the query, the batch is retried with the next smaller batch size.
        /// Batch sizes are tried in descending order, so the largest batch size that succeeds is preferred.
        /// </summary>
        public static QueryResult<KeyQueryResult<P>> FaultTolerantFindByKey<P>(this Func<IEnumerable<P>, ICollection<P>> findByKey, IEnumerable<P> primaryKeys, Func<Exception, bool> stopTrying, params int[] batchSizes)
        {
            // Checked before sorting so that an empty or non-positive size can neither break the
            // size selection nor cause batching by zero.
            if (!batchSizes.Any())
            {
                throw new ArgumentException("Es muss mindestens eine Batchgröße angegeben werden.", nameof(batchSizes));
            }

            if (batchSizes.Any(x => x <= 0))
            {
                throw new ArgumentException("Eine Batchgröße <= 0 ist nicht erlaubt.", nameof(batchSizes));
            }

            // With no keys, findByKey is never called and the result holds an empty list and no
            // exception.
            if (primaryKeys.Any())
            {
                // batch sizes sorted descending, highest batch size first
                var descBatchSizes = batchSizes.OrderByDescending(x => x).ToList();

                var (results, e) = _FaultTolerantFindByKey(findByKey, primaryKeys, stopTrying, descBatchSizes);

                return new QueryResult<KeyQueryResult<P>>(results.ToList(), e);
            }

            return new QueryResult<KeyQueryResult<P>>(new List<KeyQueryResult<P>>());
        }

        private static (IEnumerable<KeyQueryResult<P>>, Exception) _FaultTolerantFindByKey<P>(Func<IEnumerable<P>, ICollection<P>> findByKey, IEnumerable<P> primaryKeys, Func<Exception, bool> stopTrying, IReadOnlyList<int> batchSizes)
        {
            if (!batchSizes.Any())
            {
                throw new ArgumentException("Es muss mindestens eine Batchgröße angegeben werden.", nameof(batchSizes));
            }

            // primaryKeys is counted here and enumerated again when batching, so it should be a
            // sequence that can be read more than once.
            var pkCount = primaryKeys.Count();

            if (!batchSizes.Any())
            {
                throw new ArgumentException("Es muss mindestens eine Batchgröße angegeben werden.", nameof(batchSizes));
            }

            // Picks the smallest configured size that still covers all keys in one batch, falling
            // back to the largest size. Example: sizes 1000, 100, 10, 1 with 50 keys give 100, so
            // the first pass runs one batch of 50.
            var batchSize = batchSizes.Skip(1).TakeWhile(x => x >= pkCount).Select(x => (int?)x).LastOrDefault()
                ?? batchSizes.First();
            // Only sizes strictly smaller than the chosen one are left for retries, so each
            // recursion level uses a smaller size and the recursion ends.
            var remainingBatches = batchSizes.SkipWhile(x => x >= batchSize).ToList();

            var intermediateResults = new LinkedList<IEnumerable<KeyQueryResult<P>>>();

            // Batches run in key order and results are appended in that order, so the output
            // follows the input keys, whatever order findByKey returns rows in.
            foreach (var batch in primaryKeys.Batch(batchSize))
            {
                try
                {
                    intermediateResults.AddLast(findByKey(batch).Select(db => new KeyQueryResult<P>(db)));
                }
                catch (Exception e)
                {
                    // Once stopTrying returns true, later batches are never queried and the caller
                    // gets only the results gathered so far plus this exception.
                    if (stopTrying(e))
                    {
                        // Results are concatenated lazily here; the public overload turns them
                        // into a list.
                        return (intermediateResults.SelectMany(x => x), e);
                    }

                    // A failed batch is split into the next smaller size and retried; a failure
                    // that stops the inner query also stops this level.
                    if (remainingBatches.Any())
                    {
                        var (subResult, innerE) = _FaultTolerantFindByKey(findByKey, batch, stopTrying, remainingBatches);

                        if (subResult.Any())
                        {
                            intermediateResults.AddLast(subResult);
                        }

                        if (innerE != null)
                        {
                            return (intermediateResults.SelectMany(x => x), innerE);
                        }
                    }
                    else
                    {
                        // With no smaller size left, each key of the failed batch gets its own
                        // entry carrying the exception, so no key is silently dropped.
                        intermediateResults.AddLast(batch.Select(pk => new KeyQueryResult<P>(e, pk)));
                    }
                }
            }

            return (intermediateResults.SelectMany(x => x), null);
        }

        /// <summary>
        /// With the introduction of JOINs overwriting DefaultSelectColumns isn't so user friendly anymore.
        /// 
        /// With this we can easily add an alias to the escaped select columns, e.g. when joining the select columns of two daos.
        /// </summary>
        public static string GetAliasedColumns<P, O>(this DaoBase<P, O> dao, string alias)
        {
            return dao.DefaultSelectColumns.GetAliasedColumns(alias);
        }

        /// <summary>
        /// With the introduction of JOINs overwriting DefaultSelectColumns isn't so user friendly anymore.
        ///
        /// With this we can easily add an alias to escaped columns: every "[" is prefixed with the alias.
        /// </summary>
        public static string GetAliasedColumns(this string escapedColumns, string alias)
        {
            // Every "[" is prefixed, so this assumes each column is escaped with brackets and has
            // no table prefix yet.
            return escapedColumns.Replace("[", alias + ".[");
        }

        /// <summary>
        /// With the introduction of JOINs combining O's may yield multiple of the same ordinals.
        /// Unfortunately, they are defined as individual ints in each 'Obleza.DB.DAO.&lt;O&gt;.Fields' struct.
        /// To resolve this issue you can call this extension method to adjust the ordinals accordingly.
        /// </summary>
        public static O GetShiftedOrdinals<P, O>(this DaoBase<P, O> dao, ref int currentShift)
        {
            // MaxOrdinal is read through dynamic at run time, so O must expose it or a runtime
            // binder exception is thrown.
            dynamic dynamicOrdinals = dao.DefaultSelectOrdinals;
            int defaultMaxOrdinal = dynamicOrdinals.MaxOrdinal;
            var result = dao.GetOrdinals(currentShift);
            // Advances the shift past this dao's columns so the next joined dao starts right after
            // them. Example: shift 0 and MaxOrdinal 4 give ordinals 0 to 4 and a new shift of 5.
            currentShift += defaultMaxOrdinal + 1;

            return result;
        }

        /// <summary>
        /// In combination with JOINs nullable references are likely to occur.
        /// In combination with ORMs it can be a pain to call IsDbNull on each getter if JOINed columns.
        /// 
        /// This extension method assumes all columns of a specific alias uses a null-able type and uses the provided getter to lookup the Ordinal.
        /// 
        /// As a second layer of security you should set intermediate POCOs to null on higher levels of your DOM, if the 'reference' is null, by convention.
        /// </summary>
        [System.Obsolete("The extension method with the same name for the dao should be used.")]
        public static P ReaderToPocoCheckNull<P, O>(this OleDbDataReader reader, bool includeRelations, DaoBase<P, O> dao, O ordinals)
        {
            return dao.ReaderToPocoCheckNull(reader, includeRelations, ordinals);
        }

        /// <summary>
        /// In combination with JOINs nullable references are likely to occur.
        /// In combination with ORMs it can be a pain to call IsDbNull on each getter if JOINed columns.
        /// 
        /// This extension method assumes all columns of a specific alias uses a null-able type and uses the provided getter to lookup the Ordinal.
        /// 
        /// As a second layer of security you should set intermediate POCOs to null on higher levels of your DOM, if the 'reference' is null, by convention.
        /// </summary>
        [System.Obsolete("The extension method with the same name for the dao should be used.")]
        public static P ReaderToPocoCheckNull<P, O>(this OleDbDataReader reader, bool includeRelations, DaoBase<P, O> dao, O ordinals, Func<O, int?> getOrdinal)
        {
            return dao.ReaderToPocoCheckNull(reader, includeRelations, ordinals, getOrdinal);
        }

        /// <summary>
        /// In combination with JOINs nullable references are likely to occur.
        /// In combination with ORMs it can be a pain to call IsDbNull on each getter if JOINed columns.
        /// 
        /// This extension method assumes all columns of a specific alias uses a null-able type and uses the Id ordinal to check for null.
        /// 
        /// As a second layer of security you should set intermediate POCOs to null on higher levels of your DOM, if the 'reference' is null, by convention.
        /// </summary>
        public static P ReaderToPocoCheckNull<P, O>(this DaoBase<P, O> dao, OleDbDataReader reader, bool includeRelations, O ordinals)
        {
            // O must expose an Id member that converts to int?, or the dynamic access fails at run
            // time.
            dynamic dynamicOrdinals = ordinals;
            int? id = dynamicOrdinals.Id;

            // A missing Id ordinal or a null Id value means the joined row is absent, and default
            // is returned instead of a poco.
            if (id.HasValue)
            {
                var val = reader.GetValue(id.Value);
                if (val != null && val != DBNull.Value)
                {
                    return dao.ReaderToPoco(reader, includeRelations, ordinals);
                }
            }

            return default;
        }

        /// <summary>
        /// In combination with JOINs nullable references are likely to occur.
        /// In combination with ORMs it can be a pain to call IsDbNull on each getter if JOINed columns.
        /// 
        /// This extension method assumes all columns of a specific alias uses a null-able type and uses the provided getter to lookup the Ordinal.
        /// 
        /// As a second layer of security you should set intermediate POCOs to null on higher levels of your DOM, if the 'reference' is null, by convention.
        /// </summary>
        public static P ReaderToPocoCheckNull<P, O>(this DaoBase<P, O> dao, OleDbDataReader reader, bool includeRelations, O ordinals, Func<O, int?> getOrdinal)
        {
            var id = getOrdinal(ordinals);

            if (id.HasValue)
            {
                var val = reader.GetValue(id.Value);
                if (val != null && val != DBNull.Value)
                {
                    return dao.ReaderToPoco(reader, includeRelations, ordinals);
                }
            }

            return default;
        }
    }

    /// <summary>
    /// We delegate the decision what to do with Exceptions occuring when querying larger ranges of Poco's, so we need more information.
    ///
    /// This tuple like Type holds either the queried value or the failure of its query.
    ///
    /// If the query where to fail only fill <see cref="QueryException"/> and <see cref="QueryExceptionQueriedKey"/>.
    /// </summary>
    public struct KeyQueryResult<T>
    {
        /// <summary>
        /// Result is filled only on success; on failure it holds default(T).
        /// </summary>
        public readonly T Result;
        public readonly Exception QueryException;
        /// <summary>
        /// The key whose query failed; it holds default(T) when the query succeeded.
        /// </summary>
        public readonly T QueryExceptionQueriedKey;

        public KeyQueryResult(T result) : this(result, null, default) { }
        public KeyQueryResult(Exception queryException, T queryExceptionQueriedKey) : this(default, queryException, queryExceptionQueriedKey) { }

        private KeyQueryResult(T result, Exception queryException, T queryExceptionQueriedKey)
        {
            this.Result = result;
            this.QueryException = queryException;
            this.QueryExceptionQueriedKey = queryExceptionQueriedKey;
        }
    }

    /// <summary>
    /// This tuple like Type holds the (partial) result of a query.
    ///
    /// If the query where to stop early <see cref="QueryException"/> holds the exception that stopped it.
    /// </summary>
    public struct QueryResult<T>
    {
        /// <summary>
        /// On an early stop this holds only the part that was read before the failure.
        /// </summary>
        public readonly ICollection<T> Result;
        public readonly Exception QueryException;

        public QueryResult(ICollection<T> result) : this(result, null) { }
        public QueryResult(ICollection<T> partialResult, Exception queryException)
        {
            this.Result = partialResult;
            this.QueryException = queryException;
        }
    }
}
