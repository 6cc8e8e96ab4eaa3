// Stand-in for MS SQL Server (see ../../README.md): one result set read from SQLite, its values
// already converted to the CLR types of the declared T-SQL column types (TypeMap).
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    internal sealed class ResultSet
    {
        public string[] Names;
        public Type[] Types;
        public string[] DataTypeNames;
        public readonly List<object[]> Rows = new List<object[]>();

        public Type FieldType(int i)
        {
            if (Types[i] != null) return Types[i];
            foreach (var row in Rows) if (!(row[i] is DBNull)) return row[i].GetType();
            return typeof(string);
        }

        /// <summary>Reads all rows of the reader's current result.</summary>
        public static ResultSet Read(SqliteDataReader reader, Dictionary<int, Type> hints)
        {
            int n = reader.FieldCount;
            var rs = new ResultSet { Names = new string[n], Types = new Type[n], DataTypeNames = new string[n] };
            bool[] known = new bool[n];
            for (int i = 0; i < n; i++) rs.Names[i] = reader.GetName(i);
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    if (!known[i])
                    {
                        // the declared type; without one (an expression) SQLite names the storage class
                        string decl = reader.GetDataTypeName(i);
                        bool storage = decl == "INTEGER" || decl == "REAL" || decl == "TEXT" || decl == "BLOB";
                        Type t = storage ? null : TypeMap.ClrTypeOf(decl);
                        if (t == null && hints != null && hints.TryGetValue(i, out Type h)) t = h;
                        rs.Types[i] = t;
                        rs.DataTypeNames[i] = storage ? null : decl;
                        known[i] = true;
                    }
                    object raw = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                    row[i] = TypeMap.FromSqlite(raw, rs.Types[i]);
                }
                rs.Rows.Add(row);
            }
            if (rs.Rows.Count == 0)
            {
                for (int i = 0; i < n; i++)
                {
                    string decl = null;
                    try { decl = reader.GetDataTypeName(i); } catch (InvalidOperationException) { }
                    Type t = TypeMap.ClrTypeOf(decl);
                    if (t == null && hints != null && hints.TryGetValue(i, out Type h)) t = h;
                    rs.Types[i] = t;
                    rs.DataTypeNames[i] = decl;
                }
            }
            return rs;
        }

        /// <summary>Reads every result of a reader; affected rows summed.</summary>
        public static List<ResultSet> ReadAll(SqliteDataReader reader, Dictionary<int, Type> hints, out int affected)
        {
            var sets = new List<ResultSet>();
            using (reader)
            {
                do
                {
                    if (reader.FieldCount > 0) sets.Add(Read(reader, sets.Count == 0 ? hints : null));
                } while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            return sets;
        }
    }
}
