/*
 * Builds a WHERE clause from conditions joined with AND, each with an optional callback that adds
 * the OleDb parameters for its '?' placeholders. GenerateSQL and AddParameters both walk the list
 * in insertion order, so the parameters line up with the positional markers in the text. The
 * date-range helpers add up to two such conditions for an interval overlap test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace Obleza.DB
{
    public class WhereClause
    {
        private readonly List<Tuple<string, Action<OleDbParameterCollection>?>> _whereClauses;
        public IReadOnlyList<Tuple<string, Action<OleDbParameterCollection>?>> WhereClauses { get => _whereClauses; }

        public WhereClause()
        {
            _whereClauses = new List<Tuple<string, Action<OleDbParameterCollection>?>>();
        }

        public void AddCNFClause(string @where, Action<OleDbParameterCollection>? action = null)
        {
            _whereClauses.Add(new Tuple<string, Action<OleDbParameterCollection>?>(@where, action));
        }

        public string GenerateSQL()
        {
            string result = "";
            if (_whereClauses.Any())
            {
                // Parentheses keep an OR inside one condition from binding across the AND: 'a = ?
                // OR a IS NULL' and 'b > ?' give WHERE (a = ? OR a IS NULL) AND (b > ?); no
                // conditions give an empty string.
                result = "WHERE (" + string.Join(") AND (", _whereClauses.Select(x => x.Item1)) + ")";
            }
            return result;
        }

        public void AddParameters(IDbCommand cmd)
        {
            foreach(var action in _whereClauses.Select(x => x.Item2).Where(x => x != null))
            {
                action!.Invoke((OleDbParameterCollection)cmd.Parameters);
            }
        }

        public void AddCNFClauseDateTimeRangeOverlap(string sqlColumn, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            AddCNFClauseDateTimeRangeOverlap(sqlColumn, true, from, fromInclusive, to, toInclusive);
        }

        public void AddCNFClauseDateTimeRangeOverlap(string sqlColumn, bool isNullableColumn, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            AddCNFClauseDateTimeRangeOverlap(
                sqlColumn, isNullableColumn,
                sqlColumn, isNullableColumn,
                from, fromInclusive, to, toInclusive
            );
        }

        public void AddCNFClauseDateTimeRangeOverlap(string fromSqlColumn, string toSqlColumn, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            AddCNFClauseDateTimeRangeOverlap(fromSqlColumn, true, toSqlColumn, true, from, fromInclusive, to, toInclusive);
        }

        /// <summary>
        /// The stored range overlaps the requested one when it starts before the requested end and
        /// ends after the requested start; a null bound drops that test, and on nullable columns
        /// NULL counts as open-ended.
        /// </summary>
        public void AddCNFClauseDateTimeRangeOverlap(string fromSqlColumn, bool fromIsNullableColumn, string toSqlColumn, bool toIsNullableColumn, DateTime? from, bool fromInclusive, DateTime? to, bool toInclusive)
        {
            if (from != null && to != null && from > to) {
                throw new ArgumentException($"from darf nicht nach to liegen");
            }
            // The 'to' condition goes in first, so its parameter is also added first, in step with
            // the order of the markers in the generated SQL.
            if(to != null)
            {
                AddCNFClause(
                    $"{fromSqlColumn} {(toInclusive ? "<=" : "<")} ?" +
                    (fromIsNullableColumn ? " OR " + fromSqlColumn + " IS NULL" : ""),
                    paras =>
                    {
                        paras.Add("To", OleDbType.Date).Value = (object)to;
                    });
            }
            if (from != null)
            {
                AddCNFClause(
                    $"{toSqlColumn} {(fromInclusive ? ">=" : ">")} ?" +
                    (toIsNullableColumn ? " OR " + toSqlColumn + " IS NULL" : ""),
                    paras =>
                    {
                        paras.Add("From", OleDbType.Date).Value = (object)from;
                    });
            }
        }

    }
}
