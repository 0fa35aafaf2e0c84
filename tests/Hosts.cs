// One test at a time: the servers are shared, and so is the stand-in encoder's one key slot.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>The addresses of the servers the test command starts (README, Ports).</summary>
    static class Hosts
    {
        public const string GarvaRixBase = "http://127.0.0.1:8085";
        public const int SmtpPort = 2525;
        public const string MineRia = "net.tcp://127.0.0.1:8701/MineRia";
        public const string MineRiaControl = "net.tcp://127.0.0.1:8702/AcsysconnectControlService";
        /// <summary>The stand-in encoder's key slot as scripts/mineria.sh sets it (run/mineria).</summary>
        public static readonly string EncoderKeyFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(
            System.AppDomain.CurrentDomain.BaseDirectory, "../../../../run/mineria/encoder-key.xml"));
        /// <summary>
        /// Enlist=false: Mono leaves an ambient transaction on a thread that opened a service host or
        /// a duplex channel, and a test's rows written inside it would stay uncommitted and locked.
        /// </summary>
        public const string ConnectString = "Data Source=127.0.0.1,14330;Initial Catalog=dormenia_db;User ID=sa;Password=dormenia;Enlist=false";
    }
}
