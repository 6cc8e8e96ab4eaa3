/*
 * Builds and runs OleDb SELECT statements whose column lists come from DAO objects, caching the
 * generated list for each call site. CachedSelect receives a cols object whose properties must
 * offer GetAliasedColumns and ShiftColumns, as DaoColumnInfo, created through Columns, does. It
 * joins their aliased columns, passes one running shift through each property in turn, fills the
 * "#columns#" and "#where#" placeholders, and yields one read result per row. The cache key is the
 * caller's file, line and member, filled in by compiler attributes. The read callback gets
 * entities through GetPoco, which uses the ordinals stored during shifting.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using Obleza.DB;
using Obleza.DB.DAO;
using System.Data.OleDb;
using QUAVABEX.Logging;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace JALRINIX.Common
{
    public static class DaoHelper
    {
        /// <summary>
        /// Maps a call site (file, line, member) to its column list, total shift and cols object.
        /// It is concurrent for parallel callers, and entries are never removed.
        /// </summary>
        private static ConcurrentDictionary<(string, int, string), (string, int, object)> _columnCache = new ConcurrentDictionary<(string, int, string), (string, int, object)>();
            
        /// <summary>
        /// This overload has no WHERE clause, so "#where#" is not replaced.
        /// </summary>
        public static IEnumerable<R> CachedSelect<O,R>(this IOleDbCommandFactorySingleDS cmdFactory, O cols, string select, Func<O, OleDbDataReader, int, R> read, [CallerFilePath]string file = null, [CallerLineNumber]int lineNumber = 0, [CallerMemberName]string method = null )
        {
            return CachedSelect<O, R>(cmdFactory, cols, select, null, read, file, lineNumber, method);
        }

        public static IEnumerable<R> CachedSelect<O, R>(this IOleDbCommandFactorySingleDS cmdFactory, O cols, string select, WhereClause where, Func<O, OleDbDataReader, int, R> read, [CallerFilePath]string file = null, [CallerLineNumber]int lineNumber = 0, [CallerMemberName]string method = null)
        {
            // The key depends only on the call site, so a later call from the same place gets the
            // cached columns and cached cols whatever cols it passes.
            var cacheKey = (file, lineNumber, method);
            int currShift = 0;
            string selectColumns;
            if (_columnCache.TryGetValue(cacheKey, out var value))
            {
                selectColumns = value.Item1;
                currShift = value.Item2;
                // Reusing the cached cols matters because its DaoColumnInfo objects hold the
                // ordinals set by ShiftColumns on the first call; a fresh object would have none.
                cols = (O) value.Item3;
            }
            else
            {
                object obj = cols;
                Type objType = obj.GetType();
                int counter = 1;
                bool first = true;
                StringBuilder sb = new StringBuilder();
                // Properties are processed in reflection order. currShift is passed by reference
                // through each one in turn, and its final value is cached and passed to read.
                foreach (var prop in objType.GetProperties())
                {
                    dynamic value2 = prop.GetValue(obj);
                    if (!first)
                    {
                        sb.Append(", ");
                    }
                    else
                    {
                        first = false;
                    }
                    sb.Append(value2.GetAliasedColumns(prop.Name));
                    value2.ShiftColumns(ref currShift);
                    counter++;
                }
                selectColumns = sb.ToString();
                // If two threads race on the same call site, the first entry wins; the losing
                // thread still uses its own freshly built values for this call.
                _columnCache.TryAdd(cacheKey, (selectColumns, currShift, cols));
            }

            // select must contain "#columns#". "#where#" is replaced only when a clause is given,
            // and then its parameters are added to the command.
            string realSelect = select.Replace("#columns#", selectColumns);
            if (where != null)
            {
                realSelect = realSelect.Replace("#where#", where.GenerateSQL());
            }
            // Because the method is an iterator, the cache lookup and the query run only on first
            // enumeration. The command and the reader are disposed when enumeration ends or the
            // enumerator is disposed.
            using (IDbCommand cmd = cmdFactory.CreateOleDbCommand(realSelect))
            {                    
                if (where != null)
                {
                    where.AddParameters(cmd);
                }
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        yield return read(cols, reader, currShift);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one DAO for one property of a cols object and keeps the ordinals that ShiftColumns
        /// assigns to it.
        /// </summary>
        public class DaoColumnInfo<P,O>
        {
            private DaoBase<P, O> _dao;
            private O _ordinals;
            private Func<O, int?> _checkNullOrdinal;

            public DaoColumnInfo(DaoBase<P, O> dao, Func<O, int?> checkNullOrdinal)
            {
                _dao = dao;
                _checkNullOrdinal = checkNullOrdinal;
            }
                

            /// <summary>
            /// If no null-check was supplied, the default uses the shifted Id ordinal. The lambda
            /// ignores its argument and returns the ordinals captured at this shift.
            /// </summary>
            public void ShiftColumns(ref int currShift)
            {
                _ordinals = _dao.GetShiftedOrdinals(ref currShift);
                if (_checkNullOrdinal == null)
                {
                    dynamic ordinals = _ordinals;
                    _checkNullOrdinal = o => (int?)ordinals.Id;
                }                
            }

            public string GetAliasedColumns(string alias)
            {
                return _dao.GetAliasedColumns(alias);
            }

            /// <summary>
            /// This needs ShiftColumns to have run first, because otherwise _ordinals still has its
            /// default value.
            /// </summary>
            public P GetPoco(OleDbDataReader reader)
            {
                return _dao.ReaderToPocoCheckNull(reader, false, _ordinals, _checkNullOrdinal);
            }
        }
        

        /// <summary>
        /// As an extension method, it lets read callbacks write reader.GetPoco(cols.SomeProperty).
        /// </summary>
        public static P GetPoco<P,O>(this OleDbDataReader reader, DaoColumnInfo<P, O> dao)
        {
            return dao.GetPoco(reader);
        }
        
        /// <summary>
        /// A factory method, so the type arguments P and O are inferred from the DAO instead of
        /// being written out.
        /// </summary>
        public static DaoColumnInfo<P, O> Columns<P, O>(DaoBase<P, O> dao, Func<O, int?> checkNullOrdinal = null)
        {
            return new DaoColumnInfo<P, O>(dao, checkNullOrdinal);
        }
    }
}
