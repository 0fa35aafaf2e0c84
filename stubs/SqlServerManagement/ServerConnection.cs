// Stand-in for SMO's ServerConnection (Microsoft.SqlServer.Management.Common), written from the
// calls in 005's SqlDataHelper: it wraps the SqlConnection it is given, runs a script batch by
// batch (batches split at lines holding only GO) and answers a scalar query.
namespace Microsoft.SqlServer.Management.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    public class ServerConnection
    {
        private readonly SqlConnection sqlConnection;

        public ServerConnection(SqlConnection sqlConnection)
        {
            this.sqlConnection = sqlConnection;
        }

        /// <summary>
        /// Runs every batch of the script in order and returns the rows they changed.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            var rows = 0;
            foreach (var batch in SplitBatches(sqlCommand))
            {
                var result = CreateCommand(batch).ExecuteNonQuery();
                if (result > 0)
                {
                    rows += result;
                }
            }

            return rows;
        }

        /// <summary>
        /// Runs the query and returns the first column of the first row.
        /// </summary>
        public object ExecuteScalar(string sqlCommand)
        {
            return CreateCommand(sqlCommand).ExecuteScalar();
        }

        private SqlCommand CreateCommand(string text)
        {
            if (sqlConnection.State != ConnectionState.Open)
            {
                sqlConnection.Open();
            }

            var command = new SqlCommand(text, sqlConnection);
            command.CommandType = CommandType.Text;
            return command;
        }

        private static List<string> SplitBatches(string script)
        {
            var batches = new List<string>();
            var batch = new StringBuilder();
            foreach (var line in script.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                if (string.Equals(line.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                {
                    AddBatch(batches, batch);
                    continue;
                }

                batch.AppendLine(line);
            }

            AddBatch(batches, batch);
            return batches;
        }

        private static void AddBatch(List<string> batches, StringBuilder batch)
        {
            if (batch.ToString().Trim().Length > 0)
            {
                batches.Add(batch.ToString());
            }

            batch.Clear();
        }
    }
}
