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

        /// <summary>
        /// "proc @a, 1": a batch that starts with a name that is no keyword, followed by arguments. SQL Server runs
        /// a procedure named first in a batch without EXEC.
        /// </summary>
        public static bool StartsWithProcedureCall(string text)
        {
            var toks = TSqlTokens.Tokenize(text ?? "").Where(t => !t.IsTrivia).ToList();
            if (toks.Count < 2 || !toks[0].IsIdent || IsKeyword(toks[0])) return false;
            int i = 1;
            while (i + 1 < toks.Count && toks[i].IsSym(".") && toks[i + 1].IsIdent) i += 2;
            return i < toks.Count && (toks[i].Kind == TokKind.Variable || toks[i].Kind == TokKind.String || toks[i].Kind == TokKind.Number || toks[i].IsSym("?")) && !(i + 1 < toks.Count && toks[i + 1].IsSym("="));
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
