using System;
using System.Data.SqlClient;

namespace BackEnd.Tests
{
    /// <summary>The tests' own rows, through the SQL Server stand-in.</summary>
    static class Db
    {
        /// <summary>Runs the SQL with the values as parameters @p0, @p1, ...; gives the first column of the first row.</summary>
        public static object Sql(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(Hosts.ConnectString))
            {
                var command = new SqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
