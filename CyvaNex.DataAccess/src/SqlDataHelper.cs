/*
 * Runs commands against one SQL Server database whose connection string comes from the
 * ConnectString app setting. Most methods read DsConnString, build a SqlCommand as a stored
 * procedure or as text, and run it on a fresh connection inside a using block, so no connection is
 * shared between calls. The overloads that take a SqlConnection use the caller's connection
 * instead. Dictionary parameters become SqlParameters through SetParameters, while List parameters
 * are added as given. SMO's ServerConnection runs whole scripts and the object-existence check.
 */
namespace CyvaNex.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Microsoft.SqlServer.Management.Common;
    using Microsoft.SqlServer.Management.Smo;

    public static class SqlDataHelper
    {
        #region Public Properties

        /// <summary>
        /// Reads and trims the setting on every access, so a value of only whitespace becomes empty
        /// and fails the IsNullOrEmpty checks below. A missing key makes AppSettings return null,
        /// and ToString then throws, so callers get an exception rather than an empty string.
        /// </summary>
        public static string DsConnString
        {
            get
            {
                try
                {
                    return ConfigurationManager.AppSettings["ConnectString"].ToString().Trim();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns true when a connection with a 10-second connect timeout opens and a trivial
        /// query then runs through ValidDatabaseConnection on a second connection. That second
        /// connection is built from the unmodified setting. Any exception in either step is caught
        /// and gives false.
        /// </summary>
        public static bool ConfirmSqlConnection()
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return false;
            }

            var blConnect = false;

            //Connection Timeout = 10 seconds
            using (SqlConnection conn = new SqlConnection(DsConnString + ";Connection Timeout=10"))
            {
                try
                {
                    var validSql = "SELECT GETDATE();";
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        var t = ValidDatabaseConnection(DsConnString, validSql);
                        conn.Dispose();
                    }

                    blConnect = true;
                }
                catch
                {
                    blConnect = false;
                }
            }

            return blConnect;
        }

        /// <summary>
        /// Returns the first column of the first row, null for an empty result and DBNull.Value for
        /// a SQL NULL. It returns null without touching the database when the setting is empty. SQL
        /// errors propagate, and the using block closes the connection. No CommandTimeout is set,
        /// so the 30-second SqlCommand default applies.
        /// </summary>
        public static object ExecuteScalar(string cmdText, Dictionary<string, object> parameters = null, bool isProc = true)
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return null;
            }

            object result = null;

            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = CommandType.StoredProcedure;
                if (!isProc)
                {
                    command.CommandType = CommandType.Text;
                }
                if (parameters != null)
                {
                    SetParameters(command, parameters);
                }

                command.Connection = conn;
                conn.Open();
                result = command.ExecuteScalar();
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Execute query can read database content only.
        /// Depends on parameters.
        /// cmdText - Stored Procedure name or T-SQL Text
        /// cmdType - type of Stored Procedure or T-SQL Text
        /// </summary>
        public static SqlDataReader ExecuteDataReader(SqlConnection connect, string cmdText, CommandType cmdType, List<SqlParameter> parameters = null)
        {
            // The connection must arrive closed, because Open throws on an open one.
            // CommandBehavior.CloseConnection ties the connection to the returned reader, so the
            // caller must close or dispose the reader to release it. A SqlParameter can belong to
            // only one command's collection at a time, so a list cannot be reused for a second
            // call.
            SqlDataReader sqlReader = null;
            SqlCommand Command = new SqlCommand(cmdText);
            Command.CommandType = cmdType;
            Command.CommandTimeout = 120;
            Command.Connection = connect;
            if (parameters != null)
            {
                Command.Parameters.AddRange(parameters.ToArray());
            }

            // Execute the command
            connect.Open();
            sqlReader = Command.ExecuteReader(CommandBehavior.CloseConnection);

            return sqlReader;
        }

        /// <summary>
        /// Each result set becomes its own DataTable, which the adapter names Table, Table1 and so
        /// on. It returns null only when the setting is empty. Other errors propagate.
        /// </summary>
        public static DataSet GetDataSet(string cmdText, Dictionary<string, object> parameters = null, bool isProc = true)
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return null;
            }

            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = CommandType.StoredProcedure;
                if (!isProc)
                {
                    command.CommandType = CommandType.Text;
                }
                if (parameters != null)
                {
                    SetParameters(command, parameters);
                }

                command.Connection = conn;
                SqlDataAdapter da = new SqlDataAdapter(command);
                var ds = new DataSet();
                conn.Open();
                da.Fill(ds);
                conn.Close();
                if (ds != null)
                {
                    return ds;
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes the caller's connection through the using block, so callers must not count on
        /// reusing it afterwards. The connection must be closed on entry. A null list is accepted
        /// because SetParameters checks for it.
        /// </summary>
        public static DataSet GetDataSet(SqlConnection connect, string cmdText, List<SqlParameter> parameters = null, bool isProc = true)
        {
            var conn = connect;
            using (conn)
            {
                var needWriteLog = true;
                SqlCommand cmd = new SqlCommand(cmdText);
                cmd.CommandType = isProc ? CommandType.StoredProcedure : CommandType.Text;
                cmd.CommandTimeout = 120000;
                SetParameters(cmd, parameters, needWriteLog);
                cmd.Connection = conn;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                var ds = new DataSet();
                conn.Open();
                da.Fill(ds);
                conn.Close();
                if (ds != null)
                {
                    return ds;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the given SqlParameter objects themselves to the command, in list order. A null
        /// list adds nothing.
        /// </summary>
        private static void SetParameters(SqlCommand command, List<SqlParameter> parameters, bool needWriteLog)
        {
            if (parameters == null) return;
            foreach (var pair in parameters)
            {
                command.Parameters.Add(pair);

                if (!needWriteLog)
                {
                    continue;
                }

                string strV;
                if (pair.Value != null)
                {
                    if (pair.Value.GetType() == typeof(byte[]))
                        strV = "HexString";
                    else
                        strV = pair.Value.ToString();
                }
                else
                    continue;
            }
        }

        /// <summary>
        /// Returns true once ExecuteNonQuery returns and false only when the setting is empty. SQL
        /// errors propagate. Both overloads default their second argument to null, so a call must
        /// pass a typed dictionary or list to pick one: omitting the argument or passing a bare
        /// null is ambiguous and does not compile.
        /// </summary>
        public static bool ExecuteCommand(string cmdText, Dictionary<string, object> parameters = null, bool isProc = true)
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return false;
            }

            var result = false;

            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = CommandType.StoredProcedure;
                if (!isProc)
                {
                    command.CommandType = CommandType.Text;
                }
                if (parameters != null)
                {
                    SetParameters(command, parameters);
                }

                command.Connection = conn;
                command.CommandTimeout = 120;
                conn.Open();
                command.ExecuteNonQuery();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Runs the command in a local transaction. A failing statement is rolled back and
        /// swallowed, which leaves the count at 0 and the result false.
        /// </summary>
        public static bool ExecuteCommand(string cmdText, List<SqlParameter> parameters = null, bool isProc = true)
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return false;
            }

            var result = false;

            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = CommandType.StoredProcedure;
                if (!isProc)
                {
                    command.CommandType = CommandType.Text;
                }
                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        command.Parameters.Add(param);
                    }
                }

                command.Connection = conn;
                conn.Open();

                var rowChgCount = 0;
                var trans = conn.BeginTransaction();
                command.Transaction = trans;
                try
                {
                    rowChgCount = command.ExecuteNonQuery();
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                }

                // For example, an UPDATE touching 3 rows gives 3 and true, and a procedure using
                // SET NOCOUNT ON gives -1 and true. A statement matching no rows gives 0 and false
                // even though it committed.
                result = rowChgCount == 0 ? false : true;
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// SMO's ExecuteNonQuery splits the script on GO lines, so multi-batch scripts such as the
        /// SqlProcedureText constants run in one call, where a plain SqlCommand would reject GO.
        /// Any failure returns false, and batches that already ran stay applied.
        /// </summary>
        public static bool ExecuteBulkSqlScripts(string sqlScript)
        {
            var result = false;
            if (string.IsNullOrEmpty(DsConnString))
            {
                return false;
            }

            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                try
                {
                    Server server = new Server(new ServerConnection(conn));
                    server.ConnectionContext.ExecuteNonQuery(sqlScript);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when OBJECT_ID finds the name in dormenia_db. Empty input, a missing
        /// connection string or any error returns false.
        /// </summary>
        public static bool IsExistSqlObject(string sqlObjectName)
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return false;
            }

            if (string.IsNullOrEmpty(sqlObjectName))
            {
                return false;
            }

            // Doubling single quotes keeps the name inside the N'...' literal, so
            // dbo.usp_Cgs2CheckUserPin becomes OBJECT_ID(N'dbo.usp_Cgs2CheckUserPin'). USE makes
            // the lookup resolve in that database whatever the connection string names.
            var sqlValid = string.Format(@"
                                USE dormenia_db
                                IF OBJECT_ID(N'{0}') IS NOT NULL
                                   SELECT Result=1
                                ELSE
                                   SELECT Result=0
                              ", sqlObjectName.Replace("'", "''"));
            object objResult = null;
            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                try
                {
                    Server server = new Server(new ServerConnection(conn));
                    objResult = server.ConnectionContext.ExecuteScalar(sqlValid);
                }
                catch
                {

                    objResult = null;

                }
            }

            if (objResult != null)
            {
                if (Convert.ToInt16(objResult) == 1)
                {
                    return true;
                }
            }

            return false;
        }

        private static void SetParameters(SqlCommand command, Dictionary<string, object> parameters)
        {
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                SqlParameter parameter = new SqlParameter();
                parameter.ParameterName = pair.Key.Trim();
                parameter.Value = pair.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// The parameter hides the property of the same name. Failures other than an empty string
        /// throw to the caller.
        /// </summary>
        private static object ValidDatabaseConnection(string DsConnString, string validSql)
        {
            if (string.IsNullOrEmpty(DsConnString))
            {
                return null;
            }

            object result = null;

            using (SqlConnection conn = new SqlConnection(DsConnString))
            {
                SqlCommand command = new SqlCommand(validSql);
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                conn.Open();
                result = command.ExecuteScalar();
                conn.Close();
            }

            return result;
        }
    }
}
