// Stand-in for the Microsoft Access (Jet) engine: turns the Jet SQL that the reports send into
// SQLite's dialect. General rules only, applied outside '...' literals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace JetStandIn
{
    public static class JetDialect
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex Literal = new Regex("'(?:[^']|'')*'", Options);
        private static readonly Regex Masked = new Regex("\u0001(\\d+)\u0001", Options);
        private static readonly Regex DateLiteral = new Regex("#([^#]*)#", Options);
        private static readonly Regex DerivedTable = new Regex(@"\[\s*(SELECT\b[^\[\]]*)\]\.", Options);
        private static readonly Regex Concatenation = new Regex(@"[&+]", Options);
        private static readonly Regex KeywordCall = new Regex(@"\b(Left|Right|IsNull)\s*\(", Options);
        private static readonly Regex TextCall = new Regex(@"\bCStr\s*\(", Options);
        private static readonly Regex Select = new Regex(@"\bSELECT\b", Options);
        private static readonly Regex From = new Regex(@"\GFROM\b", Options);
        private static readonly Regex AliasedItem = new Regex(@"^(.*\S)\s+AS\s+\[?(\w+)\]?\s*$", Options | RegexOptions.Singleline);
        private static readonly Regex QualifiedColumn = new Regex(@"^(\s*(?:DISTINCT\s+)?\w+\.\[?(\w+)\]?)(\s*)$", Options);
        private static readonly Regex DatabasePath = new Regex(@"\[([^\[\]]*[/\\.][^\[\]]*)\]\.(?=[A-Za-z_])", Options);

        /// <summary>
        /// Returns the SQL in SQLite's dialect: #date# literals become 'yyyy-MM-dd'; [SELECT ...].
        /// derived tables become (SELECT ...); &amp; and + become ||; Left(, Right( and IsNull( call
        /// the functions registered as JetLeft, JetRight and JetIsNull; a CStr(...) call is cast AS
        /// TEXT, so that SQLite compares its text with a number as text, as Jet does by value; a
        /// column alias used again later in the same SELECT list is replaced by its expression; and
        /// a plain T.Column in a SELECT list gets AS Column, so that an ORDER BY closing a UNION
        /// finds the output column by that name. A trailing comma in an IN list is left, so it
        /// fails as in Jet.
        /// </summary>
        public static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }
            List<string> literals = new List<string>();
            string text = Literal.Replace(sql, delegate(Match m)
            {
                literals.Add(m.Value);
                return "\u0001" + (literals.Count - 1).ToString(CultureInfo.InvariantCulture) + "\u0001";
            });
            text = DateLiteral.Replace(text, delegate(Match m) { return "'" + ParseDate(m.Groups[1].Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'"; });
            text = DerivedTable.Replace(text, "($1)");
            text = Concatenation.Replace(text, "||");
            text = KeywordCall.Replace(text, "Jet$1(");
            text = CastTextCalls(text);
            text = RewriteSelectLists(text);
            return Masked.Replace(text, delegate(Match m) { return literals[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]; });
        }

        /// <summary>
        /// The database files that the SQL names as [path].Table, outside literals.
        /// </summary>
        public static IEnumerable<string> DatabasePaths(string sql)
        {
            List<string> paths = new List<string>();
            foreach (Match m in DatabasePath.Matches(Literal.Replace(sql ?? "", "''")))
            {
                if (!paths.Contains(m.Groups[1].Value))
                {
                    paths.Add(m.Groups[1].Value);
                }
            }
            return paths;
        }

        private static DateTime ParseDate(string text)
        {
            DateTime date;
            if (DateTime.TryParseExact(text.Trim(), "dd/MMM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return DateTime.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A function's result has no affinity in SQLite, so CStr(0)=0 compares text with a number
        /// and is never true; wrapped as CAST(CStr(...) AS TEXT) the number is read as text too.
        /// Calls are handled from the last to the first, so inner calls are wrapped first.
        /// </summary>
        private static string CastTextCalls(string text)
        {
            MatchCollection calls = TextCall.Matches(text);
            for (int k = calls.Count - 1; k >= 0; k--)
            {
                int depth = 0;
                for (int i = calls[k].Index + calls[k].Length - 1; i < text.Length; i++)
                {
                    depth += text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0;
                    if (depth == 0)
                    {
                        text = text.Substring(0, calls[k].Index) + "CAST(" + text.Substring(calls[k].Index, i + 1 - calls[k].Index) + " AS TEXT)" + text.Substring(i + 1);
                        break;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Jet lets a SELECT list use an alias defined earlier in the same list; SQLite does not,
        /// so each such use is replaced by the aliased expression. SQLite finds the output column
        /// that a UNION's ORDER BY names only by an AS name, so plain T.Column items get one. Lists
        /// are handled from the last SELECT to the first, so earlier positions stay valid.
        /// </summary>
        private static string RewriteSelectLists(string text)
        {
            MatchCollection selects = Select.Matches(text);
            for (int k = selects.Count - 1; k >= 0; k--)
            {
                int start = selects[k].Index + selects[k].Length;
                List<int> bounds = new List<int>();
                bounds.Add(start);
                int depth = 0;
                int end = text.Length;
                for (int i = start; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c == '(')
                    {
                        depth++;
                    }
                    else if (c == ')' && depth-- == 0)
                    {
                        end = i;
                        break;
                    }
                    else if (depth == 0 && c == ',')
                    {
                        bounds.Add(i + 1);
                    }
                    else if (depth == 0 && !char.IsLetterOrDigit(text[i - 1]) && From.IsMatch(text, i))
                    {
                        end = i;
                        break;
                    }
                }
                bounds.Add(end + 1);
                Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                StringBuilder list = new StringBuilder();
                bool changed = false;
                for (int b = 0; b < bounds.Count - 1; b++)
                {
                    string item = text.Substring(bounds[b], bounds[b + 1] - 1 - bounds[b]);
                    foreach (KeyValuePair<string, string> alias in aliases)
                    {
                        string replaced = Regex.Replace(item, @"(?<![\w.\[]|\bAS\s+)\b" + alias.Key + @"\b(?!\s*\()", "(" + alias.Value + ")", Options);
                        changed = changed || replaced != item;
                        item = replaced;
                    }
                    Match aliased = AliasedItem.Match(item);
                    if (aliased.Success)
                    {
                        aliases[aliased.Groups[2].Value] = aliased.Groups[1].Value;
                    }
                    Match column = QualifiedColumn.Match(item);
                    if (column.Success)
                    {
                        item = column.Groups[1].Value + " AS " + column.Groups[2].Value + column.Groups[3].Value;
                        changed = true;
                    }
                    list.Append(b == 0 ? "" : ",").Append(item);
                }
                if (changed)
                {
                    text = text.Substring(0, start) + list + text.Substring(end);
                }
            }
            return text;
        }
    }
}
