namespace BackEnd.Tests
{
    /// <summary>The addresses of the servers the test command starts (README, Ports).</summary>
    static class Hosts
    {
        public const string GarvaRixBase = "http://127.0.0.1:8085";
        public const int SmtpPort = 2525;
        public const string ConnectString = "Data Source=127.0.0.1,14330;Initial Catalog=dormenia_db;User ID=sa;Password=dormenia";
    }
}
