// Stand-in for the Microsoft Access (Jet) engine: the provider factory that a host registers under
// the providerName of its config. Its connections run Jet SQL on SQLite.
using System.Data.Common;

namespace JetStandIn
{
    public class JetProviderFactory : DbProviderFactory
    {
        public static readonly JetProviderFactory Instance = new JetProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new JetConnection();
        }
    }
}
