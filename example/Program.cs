/*
 * Runs one report class against a local sample database from the command line and prints every
 * table of the DataSet it returns. Main first maps the configured provider name to the
 * JetProviderFactory instance and builds the database file if it is missing. It then finds the
 * report type by name in the namespace of GainLoss and creates it with a new DataLib. Name=Value
 * arguments become a ProcessParameters bag through Value. The report runs either through a named
 * method of IProcessReportDataEx or through plain ProcessReportData.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;
using JetStandIn;
using Microsoft.Data.Sqlite;

namespace MIReportData.Example
{
    /// <summary>
    /// Plays the report host: runs one report class on the sample database and prints its tables.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <ReportClass>[.<Method>] [Name=Value ...]");
                return 2;
            }
            // Setting the working directory to the build output lets the relative names schema.sql
            // and sample.sql resolve beside the built program.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[DBSettings.DBSourceKey];
            // Maps the provider name of the configured connection string entry to the
            // JetProviderFactory instance, so a DbProviderFactories lookup by that name yields it.
            DbProviderFactories.RegisterFactory(settings.ProviderName, JetProviderFactory.Instance);
            CreateSampleDatabase(settings.ConnectionString);

            // A first argument such as GainLoss.GetGainLossData splits into a class name and a
            // method name; a bare GainLoss gives one element, and only ProcessReportData can then
            // run.
            string[] names = args[0].Split('.');
            // Passing true makes GetType throw when the report assembly has no such class, instead
            // of returning null.
            Type type = typeof(GainLoss).Assembly.GetType(typeof(GainLoss).Namespace + "." + names[0], true);
            // Every report class run this way needs a public constructor taking a DataLib.
            object report = Activator.CreateInstance(type, new DataLib());
            ProcessParameters parameters = new ProcessParameters();
            for (int i = 1; i < args.Length; i++)
            {
                // The name ends at the first '=', so any later '=' characters stay in the value.
                int split = args[i].IndexOf('=');
                string name = args[i].Substring(0, split);
                parameters.Add(name, Value(name, args[i].Substring(split + 1)));
            }
            // A method name is used only when the report implements IProcessReportDataEx;
            // otherwise the cast to IProcessReportData runs ProcessReportData, and a class with
            // neither interface throws InvalidCastException.
            IProcessReportDataEx reportEx = report as IProcessReportDataEx;
            DataSet data = names.Length > 1 && reportEx != null
                ? reportEx.ProcessReportDataEx(parameters, names[1])
                : ((IProcessReportData)report).ProcessReportData(parameters);
            Print(data);
            return 0;
        }

        /// <summary>
        /// Builds the database from schema.sql and sample.sql when its file is missing.
        /// </summary>
        private static void CreateSampleDatabase(string connectionString)
        {
            // Reads the Data Source key of the configured connection string to learn the path of
            // the database file.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            string path = (string)builder["Data Source"];
            // An existing file is kept as it is, so the scripts run only when the file is first
            // built.
            if (File.Exists(path))
            {
                return;
            }
            // Pooling=False leaves no pooled handle on the file once the using block closes the
            // connection.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    // Both scripts go into one command text, schema first so that the inserts find
                    // their tables; ExecuteNonQuery runs every statement in it.
                    command.CommandText = File.ReadAllText("schema.sql") + File.ReadAllText("sample.sql");
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// true/false give a bool and a whole number an int. A Temp... name takes
        /// Col1,Col2:a,b;c,d (rows split by ;), or nothing for an empty view; a column whose
        /// values are all whole numbers is typed int.
        /// </summary>
        private static object Value(string name, string text)
        {
            bool flag;
            int number;
            if (!name.StartsWith("Temp", StringComparison.Ordinal))
            {
                // Checked in this order: "true" becomes a bool, "42" an int, and anything else,
                // such as 2025-12-31, stays a string.
                return bool.TryParse(text, out flag) ? flag : int.TryParse(text, out number) ? (object)number : text;
            }
            DataTable table = new DataTable(name);
            // An empty value gives a view over a table with no columns and no rows.
            if (text.Length == 0)
            {
                return table.DefaultView;
            }
            // Col1,Col2:a,7;b,8 gives the columns Col1 and Col2 and the rows a,7 and b,8; the text
            // needs exactly one ':'.
            string[] parts = text.Split(':');
            string[] columns = parts[0].Split(',');
            string[] rows = parts[1].Split(';');
            for (int c = 0; c < columns.Length; c++)
            {
                // A column is int only if every row's cell parses: in the example above Col1 fails
                // on a and stays string, while Col2 becomes int.
                bool whole = true;
                foreach (string row in rows)
                {
                    whole = whole && int.TryParse(row.Split(',')[c], out number);
                }
                table.Columns.Add(columns[c], whole ? typeof(int) : typeof(string));
            }
            foreach (string row in rows)
            {
                // Rows are added as string arrays, and the DataTable converts each cell to its
                // column's type, so "7" is stored as the int 7.
                table.Rows.Add(row.Split(','));
            }
            return table.DefaultView;
        }

        /// <summary>
        /// Prints each table as a line with its name and row count, a line of column names, then
        /// one line per row with the cells joined by |, using the invariant culture; a null DataSet
        /// prints a single notice.
        /// </summary>
        private static void Print(DataSet data)
        {
            if (data == null)
            {
                Console.WriteLine("(no data set)");
                return;
            }
            foreach (DataTable table in data.Tables)
            {
                Console.WriteLine("== " + table.TableName + " (" + table.Rows.Count + " rows)");
                // One buffer serves the header and every row, since all of them have the table's
                // column count.
                string[] cells = new string[table.Columns.Count];
                for (int c = 0; c < cells.Length; c++)
                {
                    cells[c] = table.Columns[c].ColumnName;
                }
                Console.WriteLine(string.Join(" | ", cells));
                foreach (DataRow row in table.Rows)
                {
                    for (int c = 0; c < cells.Length; c++)
                    {
                        cells[c] = Convert.ToString(row[c], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    Console.WriteLine(string.Join(" | ", cells));
                }
                Console.WriteLine();
            }
        }
    }
}
