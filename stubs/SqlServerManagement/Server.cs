// Stand-in for SMO's Server (Microsoft.SqlServer.Management.Smo), written from the calls in 005's
// SqlDataHelper: it holds the ServerConnection that runs the scripts and queries.
namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
        }

        public ServerConnection ConnectionContext { get; private set; }
    }
}
