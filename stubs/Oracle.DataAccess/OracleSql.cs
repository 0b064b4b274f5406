// Stand-in for the Oracle client (Oracle.DataAccess.Client): turns the Oracle SQL that the project
// sends into SQL that PostgreSQL 15 with orafce runs, rule by rule. String literals are left as
// they are.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static class OracleSql
    {
        private static readonly Regex Literal = new Regex(@"'(?:[^']|'')*'", RegexOptions.Compiled);
        private static readonly Regex Masked = new Regex("\u0001(\\d+)\u0001", RegexOptions.Compiled);

        private static readonly (Regex, string)[] Rules =
        {
            // SEQ_X.NEXTVAL / SEQ_X.CURRVAL
            (new Regex(@"\b(\w+)\s*\.\s*NEXTVAL\b", RegexOptions.IgnoreCase), "nextval('$1')"),
            (new Regex(@"\b(\w+)\s*\.\s*CURRVAL\b", RegexOptions.IgnoreCase), "currval('$1')"),
            // SYSDATE and SYSTIMESTAMP are written without parentheses in Oracle.
            (new Regex(@"\bSYSDATE\b(?!\s*\()", RegexOptions.IgnoreCase), "sysdate()"),
            (new Regex(@"\bSYSTIMESTAMP\b(?!\s*\()", RegexOptions.IgnoreCase), "LOCALTIMESTAMP"),
            (new Regex(@"\bMINUS\b", RegexOptions.IgnoreCase), "EXCEPT"),
            // Oracle takes a full-width comma between list items like a comma.
            (new Regex("\uFF0C"), ","),
            // DELETE table ... (FROM is optional in Oracle)
            (new Regex(@"^\s*DELETE\s+(?!FROM\b)", RegexOptions.IgnoreCase), "DELETE FROM "),
            // LISTAGG(x, sep) WITHIN GROUP (ORDER BY y)
            (new Regex(@"\bLISTAGG\s*\(((?:[^()]|\((?:[^()]|\([^()]*\))*\))*?),\s*(\S+?)\s*\)\s*WITHIN\s+GROUP\s*\(\s*(ORDER\s+BY[^()]*)\)", RegexOptions.IgnoreCase),
                "string_agg(($1)::text, $2 $3)"),
        };

        private static readonly Regex ReturningInto = new Regex(@"\bRETURNING\s+(.+?)\s+INTO\s+(:\w+(?:\s*,\s*:\w+)*)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex RowNum = new Regex(@"\b(WHERE|AND)\s+ROWNUM\s*(<=|=|<)\s*(\d+)\s*(AND\b)?", RegexOptions.IgnoreCase);

        // SELECT cols FROM (source) START WITH start CONNECT BY [NOCYCLE] child = PRIOR parent
        private static readonly Regex ConnectBy = new Regex(
            @"SELECT\s+(?<cols>.+?)\s+FROM\s*\((?<src>(?:[^()]|\((?:[^()]|\([^()]*\))*\))*)\)\s*START\s+WITH\s+(?<start>.+?)\s+CONNECT\s+BY\s+(?:NOCYCLE\s+)?(?<child>\w+)\s*=\s*PRIOR\s+(?<parent>\w+)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex ConnectByPath = new Regex(@"\bSYS_CONNECT_BY_PATH\s*\(\s*(\w+)\s*,\s*([^)]+?)\s*\)", RegexOptions.IgnoreCase);

        private static readonly Regex ForUpdateOuterJoin = new Regex(@"^(?=.*\b(?:LEFT|RIGHT|FULL)\s+(?:OUTER\s+)?JOIN\b).*?\bFROM\s+(\w+)(?:\s+(\w+))?.*\bFOR\s+UPDATE(?=\s*$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex UpdateAlias = new Regex(@"^\s*UPDATE\s+\w+\s+(?!SET\b)(\w+)\s+SET\b", RegexOptions.IgnoreCase);

        private static readonly HashSet<string> NotAnAlias = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "GROUP", "ORDER", "UNION", "EXCEPT", "MINUS", "INTERSECT", "JOIN", "LEFT", "RIGHT", "INNER",
            "FULL", "CROSS", "ON", "CONNECT", "START", "HAVING", "LIMIT", "FETCH", "OFFSET"
        };

        public static string Translate(string sql, out List<string> into)
        {
            List<string> literals = new List<string>();
            string text = Literal.Replace(sql, m =>
            {
                literals.Add(m.Value);
                return "\u0001" + (literals.Count - 1) + "\u0001";
            });
            foreach ((Regex rule, string replacement) in Rules)
            {
                text = rule.Replace(text, replacement);
            }
            into = new List<string>();
            Match returning = ReturningInto.Match(text);
            if (returning.Success)
            {
                foreach (string name in returning.Groups[2].Value.Split(','))
                {
                    into.Add(name.Trim().TrimStart(':'));
                }
                text = text.Substring(0, returning.Index) + "RETURNING " + returning.Groups[1].Value;
            }
            text = UpdateSetTargets(text);
            text = ConnectBy.Replace(text, HierarchicalQuery);
            text = LimitRowNum(text);
            text = AliasSubqueries(text);
            text = LockOuterJoin(text);
            return Masked.Replace(text, m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// "UPDATE table t SET t.col = ..." or "SET (t.a, t.b) = (SELECT ...)": PostgreSQL takes the SET
        /// targets without the alias.
        /// </summary>
        private static string UpdateSetTargets(string text)
        {
            Match m = UpdateAlias.Match(text);
            if (!m.Success)
            {
                return text;
            }
            text = new Regex(@"\bSET\s*\([^()]*\)", RegexOptions.IgnoreCase).Replace(text,
                list => Regex.Replace(list.Value, @"\b" + m.Groups[1].Value + @"\s*\.\s*", "", RegexOptions.IgnoreCase), 1);
            Regex target = new Regex(@"(\bSET\s+|,\s*)" + m.Groups[1].Value + @"\s*\.\s*(\w+\s*=)", RegexOptions.IgnoreCase);
            Match where = Regex.Match(text, @"\bWHERE\b", RegexOptions.IgnoreCase);
            int end = where.Success ? where.Index : text.Length;
            return target.Replace(text.Substring(0, end), "$1$2") + text.Substring(end);
        }

        /// <summary>
        /// A hierarchical query as a recursive one: each row joins the rows whose child column equals
        /// its parent column, a node is not visited twice on one path (NOCYCLE), and
        /// SYS_CONNECT_BY_PATH is the path of the rows from the start.
        /// </summary>
        private static string HierarchicalQuery(Match m)
        {
            Match path = ConnectByPath.Match(m.Groups["cols"].Value);
            string pathColumn = path.Success ? path.Groups[1].Value : m.Groups["child"].Value;
            string separator = path.Success ? path.Groups[2].Value : "'/'";
            string child = m.Groups["child"].Value, parent = m.Groups["parent"].Value, source = m.Groups["src"].Value;
            return "WITH RECURSIVE connect_by AS (SELECT connect_by_source.*, " + separator + " || connect_by_source." + pathColumn
                + " AS connect_by_path, ARRAY[connect_by_source." + child + "] AS connect_by_seen FROM (" + source + ") connect_by_source WHERE " + m.Groups["start"].Value
                + " UNION ALL SELECT connect_by_source.*, connect_by.connect_by_path || " + separator + " || connect_by_source." + pathColumn
                + ", connect_by.connect_by_seen || connect_by_source." + child + " FROM (" + source + ") connect_by_source JOIN connect_by ON connect_by_source." + child
                + " = connect_by." + parent + " WHERE NOT connect_by_source." + child + " = ANY (connect_by.connect_by_seen)) SELECT "
                + ConnectByPath.Replace(m.Groups["cols"].Value, "connect_by_path") + " FROM connect_by";
        }

        /// <summary>
        /// "WHERE/AND ROWNUM &lt;= n" becomes a LIMIT at the end of the same query level.
        /// </summary>
        private static string LimitRowNum(string text)
        {
            for (Match m = RowNum.Match(text); m.Success; m = RowNum.Match(text))
            {
                int limit = int.Parse(m.Groups[3].Value) - (m.Groups[2].Value == "<" ? 1 : 0);
                bool where = m.Groups[1].Value.Equals("WHERE", StringComparison.OrdinalIgnoreCase);
                string keep = where && m.Groups[4].Success ? "WHERE " : (!where && m.Groups[4].Success ? "AND " : " ");
                int end = m.Index + m.Length, depth = 0;
                while (end < text.Length && !(text[end] == ')' && depth == 0))
                {
                    depth += text[end] == '(' ? 1 : text[end] == ')' ? -1 : 0;
                    end++;
                }
                text = text.Substring(0, m.Index) + keep + text.Substring(m.Index + m.Length, end - m.Index - m.Length) + " LIMIT " + limit + text.Substring(end);
            }
            return text;
        }

        /// <summary>
        /// "... LEFT JOIN ... FOR UPDATE": PostgreSQL does not lock the nullable side of an outer join,
        /// so the rows of the first table in FROM are locked.
        /// </summary>
        private static string LockOuterJoin(string text)
        {
            Match m = ForUpdateOuterJoin.Match(text);
            if (!m.Success)
            {
                return text;
            }
            string table = m.Groups[2].Success && !NotAnAlias.Contains(m.Groups[2].Value) ? m.Groups[2].Value : m.Groups[1].Value;
            return text.Substring(0, m.Index + m.Length) + " OF " + table + text.Substring(m.Index + m.Length);
        }

        /// <summary>Oracle allows a subquery in FROM without an alias; PostgreSQL 15 does not.</summary>
        private static string AliasSubqueries(string text)
        {
            StringBuilder sb = new StringBuilder(text);
            Regex from = new Regex(@"\b(FROM|JOIN)\s*\(\s*(SELECT|WITH)\b", RegexOptions.IgnoreCase);
            int n = 0;
            for (Match m = from.Match(sb.ToString()); m.Success; m = from.Match(sb.ToString(), m.Index + m.Length))
            {
                int open = sb.ToString().IndexOf('(', m.Index);
                int depth = 0, close = -1;
                for (int i = open; i < sb.Length; i++)
                {
                    if (sb[i] == '(') depth++;
                    else if (sb[i] == ')' && --depth == 0) { close = i; break; }
                }
                if (close < 0)
                {
                    break;
                }
                Match next = Regex.Match(sb.ToString(close + 1, sb.Length - close - 1), @"^\s*(\w+)");
                if (!next.Success || NotAnAlias.Contains(next.Groups[1].Value))
                {
                    sb.Insert(close + 1, " subquery_" + (++n));
                }
            }
            return sb.ToString();
        }
    }
}
