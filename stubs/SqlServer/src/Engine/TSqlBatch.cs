// Stand-in for MS SQL Server (see ../../README.md): runs what SQLite can't run as one statement:
// stored procedures, DDL and T-SQL control flow.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    internal static partial class TSqlBatch
    {
        public static bool IsBareProcedureName(string text)
        {
            var toks = TSqlTokens.Tokenize(text ?? "").Where(t => !t.IsTrivia).ToList();
            if (toks.Count == 0 || toks.Count % 2 == 0) return false;
            for (int i = 0; i < toks.Count; i++)
            {
                if (i % 2 == 0 ? !toks[i].IsIdent : !toks[i].IsSym(".")) return false;
            }
            return toks.Count > 1 || !IsKeyword(toks[0]);
        }

        static bool IsKeyword(Tok t) => t.Kind == TokKind.Word && StatementStarts.Contains(t.Text);

        static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "CREATE", "ALTER", "DROP", "DECLARE", "SET", "IF", "ELSE", "BEGIN",
            "END", "WHILE", "EXEC", "EXECUTE", "PRINT", "RAISERROR", "THROW", "RETURN", "USE", "OPEN", "CLOSE", "DEALLOCATE",
            "FETCH", "WITH", "TRUNCATE", "GRANT", "DENY", "REVOKE", "BREAK", "CONTINUE", "COMMIT", "ROLLBACK", "SAVE", "DBCC",
            "BACKUP", "RESTORE", "GO"
        };
    }
}
