// Stand-in for the Microsoft Access (Jet) engine: a SQLite connection on the file that the
// connection string's Data Source names, with the Jet functions registered. A database named in
// the SQL as [path].Table is attached under that name the first time a statement names it.
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace JetStandIn
{
    public class JetConnection : SqliteConnection
    {
        private readonly HashSet<string> attached = new HashSet<string>();

        public JetConnection()
        {
            JetFunctions.Register(this);
        }

        /// <summary>
        /// Takes a Jet-style connection string and keeps its Data Source.
        /// </summary>
        public override string ConnectionString
        {
            get { return base.ConnectionString; }
            set
            {
                DbConnectionStringBuilder given = new DbConnectionStringBuilder();
                given.ConnectionString = value;
                object dataSource;
                SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
                // Not pooled, so that a closed connection lets go of the file and of the databases
                // attached to it, and an opened one starts with none attached.
                builder.Pooling = false;
                if (given.TryGetValue("Data Source", out dataSource))
                {
                    builder.DataSource = (string)dataSource;
                }
                base.ConnectionString = builder.ToString();
            }
        }

        public override void Open()
        {
            base.Open();
            attached.Clear();
        }

        public override SqliteCommand CreateCommand()
        {
            JetCommand command = new JetCommand();
            command.Connection = this;
            command.CommandTimeout = DefaultTimeout;
            command.Transaction = Transaction;
            return command;
        }

        /// <summary>
        /// Attaches each database file not attached yet, under its path as the schema name.
        /// </summary>
        internal void Attach(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                if (attached.Contains(path))
                {
                    continue;
                }
                using (SqliteCommand command = new SqliteCommand("ATTACH DATABASE @file AS \"" + path.Replace("\"", "\"\"") + "\"", this))
                {
                    command.Parameters.AddWithValue("@file", path);
                    command.ExecuteNonQuery();
                }
                attached.Add(path);
            }
        }
    }
}
