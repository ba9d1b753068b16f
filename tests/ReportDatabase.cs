using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using JetStandIn;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIReportData.Tests
{
    /// <summary>
    /// The tests' host: registers the Jet stand-in, points the settings at files of this test run
    /// and builds a fresh database from db/schema.sql plus a test's own rows.
    /// </summary>
    public static class ReportDatabase
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "mi-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string MainPath = Path.Combine(Folder, "MI.db");
        public static readonly string TempPath = Path.Combine(Folder, "Temp.db");

        static ReportDatabase()
        {
            Directory.CreateDirectory(Folder);
            DbProviderFactories.RegisterFactory("System.Data.OleDb", JetProviderFactory.Instance);
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings.Remove("MI");
            config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings("MI", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + MainPath, "System.Data.OleDb"));
            config.AppSettings.Settings.Remove("DBSourceKey");
            config.AppSettings.Settings.Add("DBSourceKey", "MI");
            config.AppSettings.Settings.Remove("TempDBPath");
            config.AppSettings.Settings.Add("TempDBPath", TempPath);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>
        /// Builds the database anew with the given INSERT statements and returns a DataLib on it.
        /// </summary>
        public static DataLib Create(string rows)
        {
            File.Delete(MainPath);
            File.Delete(TempPath);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + MainPath + ";Pooling=False"))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + rows;
                    command.ExecuteNonQuery();
                }
            }
            return new DataLib();
        }

        /// <summary>
        /// The rows that most tests share: the example's sample data (example/sample.sql).
        /// </summary>
        public static string Data
        {
            get { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql")); }
        }

        /// <summary>
        /// A parameter bag from name and value pairs.
        /// </summary>
        public static ProcessParameters Parameters(params object[] namesAndValues)
        {
            ProcessParameters parameters = new ProcessParameters();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters.Add((string)namesAndValues[i], namesAndValues[i + 1]);
            }
            return parameters;
        }

        /// <summary>
        /// Each row's values of the given columns, joined by |, in ordinal order.
        /// </summary>
        public static string[] Cells(DataTable table, params string[] columns)
        {
            return table.Rows.Cast<DataRow>()
                .Select(row => string.Join("|", columns.Select(c => Convert.ToString(row[c], CultureInfo.InvariantCulture))))
                .OrderBy(cells => cells, StringComparer.Ordinal)
                .ToArray();
        }

        /// <summary>
        /// A filter view: the column names, then the values row after row.
        /// </summary>
        public static DataView View(string columns, params object[] values)
        {
            string[] names = columns.Split(',');
            DataTable table = new DataTable();
            for (int i = 0; i < names.Length; i++)
            {
                table.Columns.Add(names[i], values.Length > i ? values[i].GetType() : typeof(int));
            }
            for (int i = 0; i < values.Length; i += names.Length)
            {
                table.Rows.Add(new ArraySegment<object>(values, i, names.Length).ToArray());
            }
            return table.DefaultView;
        }
    }
}
