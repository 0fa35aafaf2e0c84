using System;
using System.Data.SqlClient;
using System.Linq;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.DataAccess;
using Xunit;

namespace BackEnd.Tests
{
    public class DataAccessTests
    {
        static void Run(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(Hosts.ConnectString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        // The connect client's login helpers, relayed through GarvaRix the way DBHelper calls it.
        [Fact]
        public void LoginHelpersThroughGarvaRix()
        {
            servicesettings.WCFServiceIP = Hosts.GarvaRixBase;
            string login = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int clientId = new Random().Next(1000, 30000);
            Run("INSERT INTO accounts (loginName, pwdHash, fnameLang1, lnameLang1, clientId) VALUES (@p0, @p1, 'Ann', 'Lee', @p2)",
                login, FunctionFactory.GetMD5_32("secret", "ASCII"), clientId);
            Run("INSERT INTO settings (clientId, name, value) VALUES (@p0, 'Language', 'Chinese')", clientId);

            var cm = new CommandsManager();
            Assert.Equal("Valid User", cm.IsValidLogin("", login, "secret").Rows[0]["Status"]);
            Assert.Equal("Invalid User", cm.IsValidLogin("", login, "wrong").Rows[0]["Status"]);
            int userId = cm.UserId("", login, "secret");
            Assert.True(userId > 0);
            Assert.Equal("Ann Lee", cm.UserFullName("", userId));
            Assert.Equal(clientId, cm.UserClientId("", userId));
            Assert.Equal("Chinese", cm.GetLanguage("", clientId));
            // a call whose only parameter is @errorIndex
            Assert.Equal("English", cm.GetLangOnLogin(""));
        }
    }
}
