// SQL Server stand-in: rewrites the T-SQL that the project's inline SQL uses into MariaDB's dialect
// (names in brackets or with dbo., WITH (NOLOCK), TOP n, GETDATE/SYSDATETIME, ISNULL, CONVERT(type, x),
// `alias = expr` in a select list, `select count(1) from` (an int), IF ... ELSE, OBJECT_ID, the
// sys.parameters lookup, the table named keys, a reserved word in MariaDB, and a table-valued
// function: `FROM f(args)` becomes `CALL f(args); ... FROM f`, f being a procedure that fills the
// temporary table of its own name).
// Anything else goes to MariaDB as it is.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class TSql
    {
        const RegexOptions I = RegexOptions.IgnoreCase;

        public static string ProcedureName(string name)
        {
            return Regex.Replace(name.Replace("[", "").Replace("]", ""), @"^(\w+\.)*", "");
        }

        public static string Rewrite(string sql)
        {
            if (Regex.IsMatch(sql, @"^\s*select\s+para\.name\s+from\s+sys\.parameters\s+para\s*,\s*sys\.procedures\s+proce\s+where\s+proce\.name\s*=\s*@procedureName\s+and\s+proce\.object_id\s*=\s*para\.object_id\s*$", I))
                return "SELECT CONCAT('@', PARAMETER_NAME) AS name FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                       "AND SPECIFIC_NAME = @procedureName AND PARAMETER_NAME IS NOT NULL AND PARAMETER_NAME <> 'return_value' ORDER BY ORDINAL_POSITION";
            sql = Regex.Replace(sql, @"\[([^\]]+)\]", "`$1`");
            sql = Regex.Replace(sql, @"(\bdbo|`dbo`)\.", "", I);
            sql = Regex.Replace(sql, @"\s+with\s*\(\s*nolock\s*\)", "", I);
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "NOW(3)", I);
            sql = Regex.Replace(sql, @"\bsysdatetime\s*\(\s*\)", "NOW(6)", I);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "IFNULL(", I);
            // COUNT is int in SQL Server, BIGINT in MariaDB: the inline SQL's count(1) goes in the
            // column named int:, which Program.Results sends as int
            sql = Regex.Replace(sql, @"^\s*select\s+count\s*\(\s*1\s*\)\s+from\b", "SELECT count(1) AS `int:` FROM", I);
            sql = Regex.Replace(sql, @"\b(from|update|join|into)\s+keys\b", "$1 `keys`", I);
            var tvf = Regex.Match(sql, @"\bfrom\s+(\w+)\s*\(([^()]*)\)", I);
            if (tvf.Success)
                sql = "CALL " + tvf.Groups[1].Value + "(" + tvf.Groups[2].Value + "); " +
                      sql.Substring(0, tvf.Index) + "FROM " + tvf.Groups[1].Value + sql.Substring(tvf.Index + tvf.Length);
            sql = Convert(sql);
            sql = Regex.Replace(sql, @"^(\s*use\s+\w+)\s*$", "$1;", I | RegexOptions.Multiline);
            sql = Regex.Replace(sql, @"\bif\s+(.+?)\s+(select\b.+?)\s+else\s+(select\b.+?)\s*;?\s*$", "IF $1 THEN $2; ELSE $3; END IF", I | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"\bobject_id\s*\(\s*N?'([^']*)'\s*\)", m =>
                "(SELECT 1 FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '" + m.Groups[1].Value +
                "' UNION SELECT 1 FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = '" + m.Groups[1].Value + "' LIMIT 1)", I);
            sql = Regex.Replace(sql, @"^\s*select\s+top\s*\(?\s*(\d+)\s*\)?\s+(.+?)\s*;?\s*$", "SELECT $2 LIMIT $1", I | RegexOptions.Singleline);
            return Regex.Replace(sql, @"\bselect\s+((?:(?!\b(?:from|where|else|end)\b)[^;])+)", m => "SELECT " + Aliases(m.Groups[1].Value), I);
        }

        /// <summary>`name = expr` items of a select list become `expr AS name`.</summary>
        static string Aliases(string list)
        {
            var items = Split(list, ',');
            for (int i = 0; i < items.Length; i++)
            {
                var m = Regex.Match(items[i], @"^(\s*)(\w+)\s*=(?!=)\s*(.+?)(\s*)$", RegexOptions.Singleline);
                if (m.Success) items[i] = m.Groups[1].Value + m.Groups[3].Value + " AS " + m.Groups[2].Value + m.Groups[4].Value;
            }
            return string.Join(",", items);
        }

        /// <summary>CONVERT(type, expr[, style]) becomes CAST(expr AS type) with MariaDB's type names.</summary>
        static string Convert(string sql)
        {
            var m = Regex.Match(sql, @"\bconvert\s*\(\s*(\w+)\s*(\(\s*[\d,\s]+\))?\s*,", I);
            while (m.Success)
            {
                int depth = 1, i = m.Index + m.Length, end = i, comma = -1;
                for (; end < sql.Length && depth > 0; end++)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')') depth--;
                    else if (sql[end] == ',' && depth == 1 && comma < 0) comma = end;
                }
                string expr = sql.Substring(i, (comma >= 0 ? comma : end - 1) - i);
                string type = m.Groups[1].Value.ToLowerInvariant();
                string size = m.Groups[2].Value;
                type = type.Contains("char") ? "CHAR" + size : type.Contains("binary") ? "BINARY" + size
                     : type.Contains("int") ? "SIGNED" : type.Contains("datetime") ? "DATETIME" : type.ToUpperInvariant() + size;
                string cast = "CAST(" + expr.Trim() + " AS " + type + ")";
                sql = sql.Substring(0, m.Index) + cast + sql.Substring(end);
                m = Regex.Match(sql, @"\bconvert\s*\(\s*(\w+)\s*(\(\s*[\d,\s]+\))?\s*,", I);
            }
            return sql;
        }

        static string[] Split(string s, char separator)
        {
            var parts = new System.Collections.Generic.List<string>();
            var cur = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in s)
            {
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                if (c == separator && depth == 0 && !quoted) { parts.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(c);
            }
            parts.Add(cur.ToString());
            return parts.ToArray();
        }
    }
}
