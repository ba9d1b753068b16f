using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Bralerio.Shared.VMGold;

namespace Bralerio.Shared.DataAccess
{
    /// <summary>
    /// Runs SQL on the database that a connectionStrings entry of the host's config names. The
    /// entry's providerName is looked up with DbProviderFactories, so the host registers the
    /// provider under that name.
    /// </summary>
    public class DataLib
    {
        private string dataSourceKey;
        private string connectionKey;
        private IDbConnection connection;

        /// <summary>
        /// Starts on the entry that the DBSourceKey setting names.
        /// </summary>
        public DataLib()
        {
            dataSourceKey = DBSettings.DBSourceKey;
        }

        /// <summary>
        /// Name of the connectionStrings entry that the next connection is opened on.
        /// </summary>
        public string DataSourceKey
        {
            get { return dataSourceKey; }
            set { dataSourceKey = value; }
        }

        /// <summary>
        /// Returns an open connection for the current key. It is kept and handed out again until
        /// the key changes, and opened again if a report has closed it.
        /// </summary>
        public IDbConnection GetConnection()
        {
            if (connection == null || connectionKey != dataSourceKey)
            {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[dataSourceKey];
                DbConnection newConnection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
                newConnection.ConnectionString = settings.ConnectionString;
                newConnection.Open();
                connection = newConnection;
                connectionKey = dataSourceKey;
            }
            else if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection;
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            using (IDbCommand command = CreateCommand(GetConnection(), commandType, commandText))
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            using (IDbCommand command = CreateCommand(GetConnection(), commandType, commandText))
            {
                return command.ExecuteScalar();
            }
        }

        public DataTable GetDataTable(string commandText, string tableName)
        {
            return GetDataTable(GetConnection(), commandText, tableName);
        }

        /// <summary>
        /// Returns a table of the given name with the reader's columns and rows. No key or unique
        /// constraint is taken from the reader, so rows that repeat a key across a join load. A
        /// column whose values are of one type gets that type; whole and decimal numbers mixed
        /// give Double, other mixes String.
        /// </summary>
        public DataTable GetDataTable(IDbConnection dbConnection, string commandText, string tableName)
        {
            DataTable table = new DataTable(tableName);
            List<object[]> rows = new List<object[]>();
            using (IDbCommand command = CreateCommand(dbConnection, CommandType.Text, commandText))
            using (IDataReader reader = command.ExecuteReader())
            {
                Type[] types = new Type[reader.FieldCount];
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    for (int i = 0; i < values.Length; i++)
                    {
                        types[i] = CommonType(types[i], values[i]);
                    }
                    rows.Add(values);
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    for (int n = 1; table.Columns.Contains(name); n++)
                    {
                        name = reader.GetName(i) + n.ToString(CultureInfo.InvariantCulture);
                    }
                    table.Columns.Add(name, types[i] ?? typeof(string));
                }
            }
            foreach (object[] values in rows)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] != DBNull.Value && table.Columns[i].DataType == typeof(string))
                    {
                        values[i] = Convert.ToString(values[i], CultureInfo.InvariantCulture);
                    }
                }
                table.Rows.Add(values);
            }
            return table;
        }

        private static Type CommonType(Type current, object value)
        {
            if (value == null || value == DBNull.Value || value.GetType() == current)
            {
                return current;
            }
            if (current == null)
            {
                return value.GetType();
            }
            bool numbers = (current == typeof(long) || current == typeof(double)) && (value is long || value is double);
            return numbers ? typeof(double) : typeof(string);
        }

        private static IDbCommand CreateCommand(IDbConnection dbConnection, CommandType commandType, string commandText)
        {
            IDbCommand command = dbConnection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }
    }
}
