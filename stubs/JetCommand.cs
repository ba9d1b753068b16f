// Stand-in for the Microsoft Access (Jet) engine: a SQLite command whose text is turned from Jet's
// dialect into SQLite's when it is set, and which attaches the [path] databases it names.
using System.Data;
using Microsoft.Data.Sqlite;

namespace JetStandIn
{
    public class JetCommand : SqliteCommand
    {
        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = JetDialect.Translate(value); }
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            ((JetConnection)Connection).Attach(JetDialect.DatabasePaths(CommandText));
            return base.ExecuteReader(behavior);
        }
    }
}
