// Stand-in for the Microsoft Access (Jet) engine: the Jet functions that the reports call,
// registered on each SQLite connection. Left, Right and IsNull are registered as JetLeft, JetRight
// and JetIsNull, since SQLite reads those words as keywords (JetDialect renames the calls).
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace JetStandIn
{
    /// <summary>
    /// Registers SQLite functions named after the Jet functions that the reports call; a null
    /// argument mostly gives null, while IIf takes its false branch on a null condition.
    /// </summary>
    public static class JetFunctions
    {
        public static void Register(SqliteConnection connection)
        {
            connection.CreateFunction("IIf", delegate(object condition, object whenTrue, object whenFalse) { return IsTrue(condition) ? whenTrue : whenFalse; });
            connection.CreateFunction("JetIsNull", delegate(object value) { return IsNull(value); });
            connection.CreateFunction("CStr", delegate(object value) { return IsNull(value) ? null : Convert.ToString(value, CultureInfo.InvariantCulture); });
            connection.CreateFunction("CDbl", delegate(object value) { return IsNull(value) ? null : (object)Convert.ToDouble(value, CultureInfo.InvariantCulture); });
            connection.CreateFunction("Int", delegate(object value) { return IsNull(value) ? null : (object)(long)Math.Floor(Convert.ToDouble(value, CultureInfo.InvariantCulture)); });
            connection.CreateFunction("JetLeft", delegate(string text, int length) { return text == null ? null : text.Substring(0, Math.Min(length, text.Length)); });
            connection.CreateFunction("JetRight", delegate(string text, int length) { return text == null ? null : text.Substring(text.Length - Math.Min(length, text.Length)); });
            connection.CreateFunction("Len", delegate(string text) { return text == null ? null : (object)text.Length; });
            connection.CreateFunction("DateDiff", delegate(string interval, string from, string to) { return DateDiff(interval, from, to); });
        }

        private static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        private static bool IsTrue(object value)
        {
            double number;
            if (IsNull(value))
            {
                return false;
            }
            if (value is string)
            {
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number != 0 : string.Equals((string)value, "True", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        /// <summary>
        /// DateDiff('yyyy', a, b): the number of year boundaries from a to b, as in Jet.
        /// </summary>
        private static object DateDiff(string interval, string from, string to)
        {
            // Only the yyyy interval is handled in this stub and any other throws, unlike Jet,
            // whose DateDiff also takes intervals such as d, m and q.
            if (!string.Equals(interval, "yyyy", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("DateDiff interval '" + interval + "' is not supported.");
            }
            if (from == null || to == null)
            {
                return null;
            }
            return DateTime.Parse(to, CultureInfo.InvariantCulture).Year - DateTime.Parse(from, CultureInfo.InvariantCulture).Year;
        }
    }
}
