/*
 * Gives named methods for a fixed set of stored procedures. Methods that return rows pass a
 * caller-owned connection to SqlDataHelper.ExecuteDataReader, whose reader closes that connection
 * when disposed. Methods that write take a connection string and run the procedure through
 * ExecuteProcedure on a fresh connection that is disposed before returning.
 */
namespace CyvaNex.DataAccess
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    public class TelecomHelper
    {       
        /// <summary>
        /// The connection must be closed on entry and stays open until the caller closes the
        /// returned reader.
        /// </summary>
        public SqlDataReader RegisterUserMobileAndKey(SqlConnection connect, List<SqlParameter> parameters)
        {
            SqlDataReader sqlReader = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[usp_RegisterUserMobileAndKey]", CommandType.StoredProcedure, parameters);
            return sqlReader;
        }

        public SqlDataReader LoadSystemInfo(SqlConnection connect, List<SqlParameter> parameters)
        {
           SqlDataReader sqlReader = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[DormeniaX_LoadSystemInfo]", CommandType.StoredProcedure, parameters);
            return sqlReader;
        }

        /// <summary>
        /// Returns nothing, so the caller cannot see affected row counts; SQL errors propagate.
        /// </summary>
        public void UpdateTicketsStatus(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString,"[dbo].[usp_updateTicketsStatus]", parameters);
        }

        public void UpdateTicketStatus(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString,"[dbo].[usp_updateTicketStatus]", parameters);
        }

        public SqlDataReader GetPendingToSendTickets(SqlConnection connect, List<SqlParameter> parameters)
        {
            SqlDataReader sqlReader = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[usp_getPendingToSendTickets]",
                CommandType.StoredProcedure, parameters);

            return sqlReader;
        }

        public void UploadTicketPhoto(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "[dbo].[usp_uploadTicketPhotoes]", parameters);
        }

        public void UnRegisterUserKey(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "[dbo].[usp_UnregisterUserKey]", parameters);
        }

        public void UploadKeyUserPhoto(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "[dbo].[usp_uploadKeyUserPhoto]", parameters);
        }

        /// <summary>
        /// This and the next three names are unqualified, unlike the [dbo] ones above, so they
        /// resolve through the login's default schema.
        /// </summary>
        public void UploadInstanceMessage(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "usp_InsertInstantMessage", parameters);
        }

        public void UploadUserProfile(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "usp_UploadUserProfile", parameters);
        }

        public void UpdateUserGPSInfo(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "usp_UpdateUserGPSInfo", parameters);
        }

        public void UpdateAppRegisterInfo(string connectString, List<SqlParameter> parameters)
        {
            ExecuteProcedure(connectString, "usp_UpdateAppRegisterInfo", parameters);
        }

        #region ExecuteProcedure

        /// <summary>
        /// The parameter list must not be null, because ToArray is called on it directly. Each
        /// SqlParameter can belong to only one command's collection at a time, so a list cannot be
        /// passed to two calls. The default 30-second timeout applies, and the using block closes
        /// the connection even when ExecuteNonQuery throws.
        /// </summary>
        private void ExecuteProcedure(string connectString, string proceName, List<SqlParameter> parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                SqlCommand command = new SqlCommand(proceName);
                command.Parameters.AddRange(parameters.ToArray());
                command.CommandType = CommandType.StoredProcedure;
                command.Connection = conn;
                conn.Open();

                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
