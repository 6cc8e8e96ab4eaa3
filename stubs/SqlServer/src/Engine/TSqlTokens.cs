// Stand-in for MS SQL Server (see ../../README.md): splits T-SQL text into tokens, so that the
// rewriter can change what SQLite lacks without touching string literals and comments.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn.Engine
{
    internal enum TokKind { Space, Comment, Word, Bracketed, Quoted, String, Number, Symbol, Variable }

    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;
        public Tok(TokKind kind, string text) { Kind = kind; Text = text; }

        /// <summary>Identifier or keyword without brackets/quotes.</summary>
        public string Name => Kind == TokKind.Bracketed ? Text.Substring(1, Text.Length - 2).Replace("]]", "]")
                            : Kind == TokKind.Quoted ? Text.Substring(1, Text.Length - 2) : Text;
        public bool IsWord(string w) => Kind == TokKind.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
        public bool IsIdent => Kind == TokKind.Word || Kind == TokKind.Bracketed || Kind == TokKind.Quoted;
        public bool IsSym(string s) => Kind == TokKind.Symbol && Text == s;
        public bool IsTrivia => Kind == TokKind.Space || Kind == TokKind.Comment;
        public override string ToString() => Text;
    }

    internal static class TSqlTokens
    {
        public static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    list.Add(new Tok(TokKind.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    list.Add(new Tok(TokKind.Comment, sql.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (i < n && depth > 0);
                    list.Add(new Tok(TokKind.Comment, sql.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    i++;
                    var sb = new StringBuilder("'");
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append("''"); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    sb.Append('\'');
                    list.Add(new Tok(TokKind.String, sb.ToString()));   // N prefix dropped: SQLite text is Unicode
                }
                else if (c == '[')
                {
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == ']') { if (i + 1 < n && sql[i + 1] == ']') { i += 2; continue; } i++; break; }
                        i++;
                    }
                    // SQL Server drops the trailing blanks of a delimited identifier ([EinkaufRabatt ] is EinkaufRabatt)
                    list.Add(new Tok(TokKind.Bracketed, sql.Substring(start, i - start - 1).TrimEnd(' ') + "]"));
                }
                else if (c == '"')
                {
                    i++;
                    while (i < n && sql[i] != '"') i++;
                    i++;
                    list.Add(new Tok(TokKind.Quoted, sql.Substring(start, Math.Min(i, n) - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                    {
                        i += 2;
                        while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    }
                    else
                    {
                        while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                        if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                        {
                            i += 2;
                            while (i < n && char.IsDigit(sql[i])) i++;
                        }
                    }
                    list.Add(new Tok(TokKind.Number, sql.Substring(start, i - start)));
                }
                else if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    list.Add(new Tok(c == '@' ? TokKind.Variable : TokKind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "||" || two == "+=" || two == "-=")
                    {
                        list.Add(new Tok(TokKind.Symbol, two));
                        i += 2;
                    }
                    else
                    {
                        list.Add(new Tok(TokKind.Symbol, c.ToString()));
                        i++;
                    }
                }
            }
            return list;
        }

        public static string Join(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            foreach (var t in toks) sb.Append(t.Text);
            return sb.ToString();
        }

        /// <summary>Index of the next non-trivia token at or after i, or -1.</summary>
        public static int Next(List<Tok> t, int i)
        {
            for (; i < t.Count; i++) if (!t[i].IsTrivia) return i;
            return -1;
        }

        public static int Prev(List<Tok> t, int i)
        {
            for (; i >= 0; i--) if (!t[i].IsTrivia) return i;
            return -1;
        }

        /// <summary>Index of the ')' matching the '(' at open, or -1.</summary>
        public static int MatchParen(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsSym("(")) depth++;
                else if (t[i].IsSym(")")) { depth--; if (depth == 0) return i; }
            }
            return -1;
        }
    }
}
