/*
 * Wraps database stored procedures, plus one fixed SELECT, behind typed methods that return a
 * DataTable, a DataSet or an int status. The command-building methods bind parameters by name and
 * run the command through SqlDataAdapter.Fill or ExecuteNonQuery. Where the procedure has an
 * @Result output, they read it once execution has finished. The dictionary-based methods hand a
 * procedure name and parameters to SqlDataHelper.GetDataSet and never touch the connection they
 * receive, so it stays as the caller left it. The class has no fields, so calls share no state and
 * need no order, apart from the connection each command-building call consumes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

#region usings (Custom usings will be added under)
#endregion

namespace CyvaNex.DataAccess
{
    /// <summary>
    /// Each method either builds its own command on the passed connection or calls
    /// SqlDataHelper.GetDataSet with a procedure name and a parameter dictionary.
    /// </summary>
    public class EnterpriseHelper
    {
        #region Public Methods (Write custom code between Begin/End Custom code tags)
        // Begin Custom code: Namespaces
        // End Custom code: Namespaces

        /// <summary>
        /// This stored Procedure will update the watchlist
        /// </summary>
        public DataTable UpdateWatchList(SqlConnection connect, string imei, string siteId, int userId, int StatusId)
        {
            // Fill adds columns and rows to this table; if the procedure returns no result set,
            // the caller gets an empty table with no columns rather than null.
            DataTable dt = new DataTable();
            string strSQL = "iams_updatewatchlist";
            // The using block disposes the caller's connection on return. A disposed connection
            // loses its connection string and cannot be reopened, so each call needs its own
            // SqlConnection.
            using (SqlConnection dormeniaConnection = connect)
            {
                // The command is bound to the connection that the using block disposes, so it has
                // to run before the block ends.
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                // AddWithValue treats a null string as an unsupplied parameter, so the procedure's
                // default applies or it reports the parameter as missing. Only DBNull.Value sends
                // SQL NULL.
                cmd.Parameters.AddWithValue("@IMEI", imei);
                // siteId is a string, so AddWithValue sends it as nvarchar whatever type the
                // procedure declares, and SQL Server does any conversion.
                cmd.Parameters.AddWithValue("@SiteId", siteId);
                // userId and StatusId are ints and go out as SQL int.
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@StatusId", StatusId);
                // CommandType only has to be set before Fill executes the command; with
                // StoredProcedure the parameters are matched by name, so the order of the Add
                // calls does not matter.
                cmd.CommandType = CommandType.StoredProcedure;
                // The adapter uses cmd as its SelectCommand and has no insert, update or delete
                // commands, so it only reads.
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // Fill opens a closed connection and closes it again afterwards, and keeps only
                // the first result set the procedure returns.
                sda.Fill(dt);

            }
            // The table is a disconnected in-memory copy, so it stays usable after the connection
            // has been disposed.
            return dt;
        }

        /// <summary>
        /// Leaves connect untouched and returns whatever SqlDataHelper.GetDataSet gives back for
        /// iams_getWatchListStatus.
        /// </summary>
        public DataSet GetWatchList(SqlConnection connect, string imei)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            // Dictionary.Add throws ArgumentException on a repeated key, so each parameter name
            // can be added only once.
            sp_Params.Add("@IMEI", imei);
            // The result is returned unchecked; GetDeviceIdForUser is the only method here that
            // tests the DataSet for null or zero tables.
            DataSet dset = SqlDataHelper.GetDataSet("iams_getWatchListStatus", sp_Params, true);

            return dset;
        }


        /// <summary>
        /// Same shape as GetWatchList, calling iams_getFieldActivity; the connection argument is
        /// not used.
        /// </summary>
        public DataSet GetFieldActivity(SqlConnection connect, string imei)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", imei);
            DataSet dset = SqlDataHelper.GetDataSet("iams_getFieldActivity", sp_Params, true);

            return dset;
        }

        public DataTable GetSiteList(SqlConnection connect, string imei)
        {
            DataTable dt = new DataTable();
            string strSQL = "iams_getSiteList";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@imei", imei);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);

            }
            return dt;
        }

        /// <summary>
        /// referenceId defaults to 0, which is sent as a value rather than omitted.
        /// </summary>
        public DataTable GetUnblockCode(SqlConnection connect, string imei, string keySno, string pin, int referenceId = 0)
        {
            DataTable dt = new DataTable();
            string strSQL = "iams_getUnblockKeyDetails";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                // Parameters are added in a different order from the method signature; named
                // binding for stored procedures makes that order irrelevant.
                cmd.Parameters.AddWithValue("@keySno", keySno);
                cmd.Parameters.AddWithValue("@imei", imei);
                cmd.Parameters.AddWithValue("@pin", pin);
                cmd.Parameters.AddWithValue("@referenceId", referenceId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Takes no filter, so the result holds every row of DormeniaX_TicketType.
        /// </summary>
        public DataTable GetTicketType(SqlConnection connect)
        {
            DataTable dt = new DataTable();
            using (SqlConnection dormeniaConnection = connect)
            {
                // Callers read the columns TicketTypeid and TicketTypeName from the returned
                // table.
                SqlCommand cmd = new SqlCommand("select TicketTypeid,TicketTypeName from DormeniaX_TicketType", dormeniaConnection);
                // Text runs the statement as written; it is a fixed literal with no parameters.
                cmd.CommandType = CommandType.Text;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Passes IMEI to iams_getticketList through SqlDataHelper; connect is not used.
        /// </summary>
        public DataSet GetTicketList(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_getticketList", sp_Params, true);

            return dset;
        }

        public DataSet GetMaintenanceList(SqlConnection connect, string IMEI, string Tickettype)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            // A null Tickettype is still added to the dictionary under @ticketType, as a null
            // value.
            sp_Params.Add("@ticketType", Tickettype);
            DataSet dset = SqlDataHelper.GetDataSet("iams_getMaintenanceList", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// Builds one iams_AssignTicket call from six values and returns the procedure's first
        /// result set.
        /// </summary>
        public DataTable AssignTicket(SqlConnection connect, string IMEI, string TicketType, string MaintenanceIds,int UserId,DateTime StartDate, DateTime EndDate)
        {
            DataTable dt = new DataTable();
            string strSQL = "iams_AssignTicket";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@TicketType", TicketType);
                cmd.Parameters.AddWithValue("@IMEI", IMEI);
                // MaintenanceIds is passed as one string value, not as a list of ids.
                cmd.Parameters.AddWithValue("@MaintenanceIds", MaintenanceIds);
                // AddWithValue maps DateTime to SQL datetime, which cannot hold years before 1753,
                // so DateTime.MinValue fails with an overflow when the command runs.
                cmd.Parameters.AddWithValue("@StartDate", StartDate);
                cmd.Parameters.AddWithValue("@EndDate", EndDate);
                cmd.Parameters.AddWithValue("@UserId", UserId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
            }
            return dt;
        }

        public DataTable CloseReopenTicket(SqlConnection connect, string IMEI, string TicketId, int userId = 0, string CloseReopen = "close")
        {
            DataTable dt = new DataTable();
            // Both branches below overwrite this empty value before it is used.
            string strSQL = string.Empty; ;
            // Only the exact, case-sensitive "close" picks iams_CloseTicket. "Close", null or any
            // other value picks iams_ReopenTicket.
            if (CloseReopen == "close")
                strSQL = "iams_CloseTicket";
            else
                strSQL = "iams_ReopenTicket";




            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@imei", IMEI);
                // TicketId is a string and goes out as nvarchar; it is not parsed into a number
                // here.
                cmd.Parameters.AddWithValue("@ticketId", TicketId);
                // Both procedures receive the same three parameters. With the default userId, 0 is
                // sent as @userAssigned.
                cmd.Parameters.AddWithValue("@userAssigned", userId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Runs iams_getSitesNearby with the caller's site, PIN and position.
        /// </summary>
        public DataSet GetPanicAccessNotifyUsers(SqlConnection connect, string IMEI, string SiteId, string PIN, string Latitude, string Longitude)
        {
            // Each call builds a fresh dictionary, so parameter sets never carry over between
            // calls.
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            sp_Params.Add("@PIN", PIN);
            // Coordinates are sent as strings, unlike the doubles in Location, and the longitude
            // parameter is named @longi.
            sp_Params.Add("@latitude", Latitude);
            sp_Params.Add("@longi", Longitude);
            sp_Params.Add("@siteId", SiteId);
            // connect is not used; the returned DataSet comes straight from
            // SqlDataHelper.GetDataSet.
            DataSet dset = SqlDataHelper.GetDataSet("iams_getSitesNearby", sp_Params, true);


            return dset;
        }

        /// <summary>
        /// The method name and the procedure name differ: this calls iams_getTicketStatus.
        /// </summary>
        public DataSet GetTicketAccessActivity(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_getTicketStatus", sp_Params, true);


            return dset;
        }


        public DataSet GetTicketEffort(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_GetTicketEffort", sp_Params, true);


            return dset;
        }

        public DataSet GetUserListDash(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_GetUserAccessActivity", sp_Params, true);


            return dset;
        }

        /// <summary>
        /// Same IMEI-only pattern, calling iams_GetAccessActivity.
        /// </summary>
        public DataSet GetAccessActivity(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_GetAccessActivity", sp_Params, true);


            return dset;
        }

        /// <summary>
        /// Sends the site and position to iams_checkSiteLeftOpen, with coordinates as strings, as
        /// in GetPanicAccessNotifyUsers.
        /// </summary>
        public DataSet SiteLeftlopen(SqlConnection connect, string IMEI, string SiteId, string Latitude, string Longitude)
        {

            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            // The names here are @imei, @SiteId, @Latitude and @Longitude, not the @latitude and
            // @longi of GetPanicAccessNotifyUsers, so one method's parameter set cannot be reused
            // for the other procedure.
            sp_Params.Add("@imei", IMEI);
            sp_Params.Add("@SiteId", SiteId);
            sp_Params.Add("@Latitude", Latitude);
            sp_Params.Add("@Longitude", Longitude);
            DataSet dset = SqlDataHelper.GetDataSet("iams_checkSiteLeftOpen", sp_Params, true);
            return dset;
        }

        public DataTable GetNotifyMgrList(SqlConnection connect, string imei, string siteId, int mgrnotified, string LockId)
        {
            DataTable dt = new DataTable();
            string strSQL = "iams_getMangerNotifyWatch";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@siteId", siteId);
                cmd.Parameters.AddWithValue("@mgrNotified", mgrnotified);
                cmd.Parameters.AddWithValue("@imei", imei);
                cmd.Parameters.AddWithValue("@LockId", LockId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);

            }
            return dt;
        }

        /// <summary>
        /// Sends six values; TicketId, LockId and waypoint are passed as strings exactly as
        /// received.
        /// </summary>
        public DataSet GetUserIdsDetails(SqlConnection connect, string IMEI, string SiteId,long UserId, string TicketId, string LockId, string waypoint)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@imei", IMEI);
            sp_Params.Add("@SiteId", SiteId);
            // A long UserId is sent as a bigint value.
            sp_Params.Add("@UserId", UserId);
            sp_Params.Add("@TicketId", TicketId);
            sp_Params.Add("@LockId", LockId);
            sp_Params.Add("@waypoint", waypoint);
            DataSet dset = SqlDataHelper.GetDataSet("iams_GetUserIdsDetails", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// Returns only the first result set of the policy procedure and disposes the caller's
        /// connection.
        /// </summary>
        public DataTable GetAccessPolicyInfoForUserId(SqlConnection connect, string IMEI, long UserId)
        {
            DataTable dt = new DataTable();
            // Unlike the other procedures here, this name has no iams_ prefix and is sent exactly
            // as written.
            string strSQL = "GetAccessPolicyInfoForUserId";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@IMEI", IMEI);
                // AddWithValue infers bigint from the long UserId.
                cmd.Parameters.AddWithValue("@UserId", UserId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);

            }
            return dt;
        }

        /// <summary>
        /// ClientId is the only input, sent as an int; the procedure's first result set is
        /// returned.
        /// </summary>
        public DataTable GetDateTimeformat(SqlConnection connect, int ClientId)
        {
            DataTable dt = new DataTable();
            string strSQL = "iams_GetDateTimeformat";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@ClientId", ClientId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);

            }
            return dt;
        }

        /// <summary>
        /// Opens its own connection through SqlDataHelper, so no connection is passed in.
        /// </summary>
        public DataSet PushNotifyDetailByKeyId(int UserKeyId)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            // UserKeyId goes out as an int.
            sp_Params.Add("@UserKeyId", UserKeyId);
            DataSet dset = SqlDataHelper.GetDataSet("iams_PushNotifyDetailByKeyId", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// Result takes the procedure's @Result output, read after Fill has closed the reader.
        /// </summary>
        public DataSet GetSiteAssetForUserId(SqlConnection connect, string IMEI, long UserId, out int Result)
        {
            // Filling a DataSet, unlike a DataTable, adds one table per result set the procedure
            // returns.
            DataSet dset = new DataSet();
            string strSQL = "iams_GetSiteAssetForUserId";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@IMEI", IMEI);
                cmd.Parameters.AddWithValue("@UserId", UserId);
                // For SqlDbType.Int the size argument of 0 has no effect, since int has a fixed
                // width.
                SqlParameter paramOut = new SqlParameter("@Result", SqlDbType.Int, 0);
                // As an output parameter its Value is filled only once the command has completed.
                paramOut.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(paramOut);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dset);
                // If the procedure leaves @Result NULL, Value is DBNull.Value and Convert.ToInt32
                // throws InvalidCastException. If Fill throws, Result is never assigned and the
                // exception reaches the caller.
                Result = Convert.ToInt32(paramOut.Value);
            }
            return dset;
        }

        /// <summary>
        /// Returns the procedure's @Result output.
        /// </summary>
        public int AssignAccessRightsForUserId(SqlConnection connect, string IMEI, long UserId, string SiteId, string AssetId)
        {
            // This 0 is always replaced by the output value below, because any failure before that
            // throws instead of returning.
            int result = 0;
            string strSQL = "iams_AssignAccessRightsForUserId";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@IMEI", IMEI);
                cmd.Parameters.AddWithValue("@UserId", UserId);
                cmd.Parameters.AddWithValue("@SiteId", SiteId);
                cmd.Parameters.AddWithValue("@AssetId", AssetId);
                SqlParameter paramOut = new SqlParameter("@Result", SqlDbType.Int, 0);
                paramOut.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(paramOut);
                cmd.CommandType = CommandType.StoredProcedure;
                // Unlike Fill, ExecuteNonQuery needs an open connection; Open throws
                // InvalidOperationException if the caller passed one that is already open.
                dormeniaConnection.Open();
                // The affected-row count is discarded; only @Result reaches the caller.
                cmd.ExecuteNonQuery();
                // Same DBNull rule as GetSiteAssetForUserId: a NULL @Result throws
                // InvalidCastException rather than returning 0.
                result = Convert.ToInt32(paramOut.Value);
            }
            return result;
        }

        /// <summary>
        /// Opens its own connection through SqlDataHelper and returns the first result set.
        /// </summary>
        public DataTable GetDeviceIdForUser(int UserId, string AssetId, string SiteId = "")
        {
            // Starts empty, so the method returns a table with no columns or rows, never null,
            // when SqlDataHelper returns nothing usable.
            DataTable dt = new DataTable();
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@UserId", UserId);
            sp_Params.Add("@AssetId", AssetId);
            // The default SiteId of "" is put into the dictionary as a value; the parameter is not
            // left out.
            sp_Params.Add("@SiteId", SiteId);
            DataSet dset = SqlDataHelper.GetDataSet("iams_GetDeviceIdForUser", sp_Params, true);
            // Example: a null DataSet, or one with zero tables, skips the branch and returns the
            // empty table created above.
            if (dset != null && dset.Tables.Count > 0)
            {
                // Any result sets after the first are dropped; the returned table remains a member
                // of dset.Tables.
                dt = dset.Tables[0];
            }

            return dt;
        }

        /// <summary>
        /// IMEI-only call to iams_GetDashboard through SqlDataHelper; connect is not used.
        /// </summary>
        public DataSet GetDashboard(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_GetDashboard", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// Sends the swap to the manager for approval, with the parameters of BleLockHelper.SwapLock.
        /// </summary>
        public DataSet SwapLockAuthtoMgr(SqlConnection connect, string IMEI, string sourceSiteId, string sourceAssetName, string sourceLockId, string destSiteId,
                                       string destAssetName, string destLockId, string pin)
        {
            // Eight entries go into the dictionary: the IMEI, the source and destination site,
            // asset name and lock, and the PIN.
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            sp_Params.Add("@sourceSiteId", sourceSiteId);
            sp_Params.Add("@sourceAssetName", sourceAssetName);
            sp_Params.Add("@sourceLockId", sourceLockId);
            sp_Params.Add("@destSiteId", destSiteId);
            sp_Params.Add("@destAssetName", destAssetName);
            sp_Params.Add("@destLockId", destLockId);
            sp_Params.Add("@pin", pin);
            DataSet dset = SqlDataHelper.GetDataSet("iams_SwapLockAuthtoMgr", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// ReferenceId and Status pass through unchanged as strings.
        /// </summary>
        public DataSet SwapLockAuthoriseResponse(SqlConnection connect, string IMEI, string ReferenceId, string Status)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            sp_Params.Add("@ReferenceId", ReferenceId);
            sp_Params.Add("@Status", Status);
            DataSet dset = SqlDataHelper.GetDataSet("iams_SwapLockAuthoriseResponse", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// Returns any result sets iams_ResetUnAuthCount produces, as one DataSet.
        /// </summary>
        public DataSet ResetUnAuthCount(SqlConnection connect, string IMEI)
        {
            Dictionary<string, object> sp_Params = new Dictionary<string, object>();
            sp_Params.Add("@IMEI", IMEI);
            DataSet dset = SqlDataHelper.GetDataSet("iams_ResetUnAuthCount", sp_Params, true);

            return dset;
        }

        /// <summary>
        /// CPIN is the current PIN and NPIN the new one. Returns the procedure's @Result output.
        /// </summary>
        public int ChangeUserKeyPin(SqlConnection connect, string IMEI, string KeySerialNumber, string CPIN, string NPIN)
        {
            // Same shape as AssignAccessRightsForUserId: explicit Open, ExecuteNonQuery, then the
            // @Result output.
            int result = 0;
            string strSQL = "iams_ChangeUserKeyPin";
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(strSQL, dormeniaConnection);
                cmd.Parameters.AddWithValue("@IMEI", IMEI);
                cmd.Parameters.AddWithValue("@KeySerialNumber", KeySerialNumber);
                cmd.Parameters.AddWithValue("@CPIN", CPIN);
                // Both PINs travel as nvarchar strings; CPIN and NPIN are not compared here.
                cmd.Parameters.AddWithValue("@NPIN", NPIN);
                SqlParameter paramOut = new SqlParameter("@Result", SqlDbType.Int, 0);
                paramOut.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(paramOut);
                cmd.CommandType = CommandType.StoredProcedure;
                // The caller's connection has to be closed on entry, because Open throws on one
                // that is already open.
                dormeniaConnection.Open();
                cmd.ExecuteNonQuery();
                // A NULL @Result throws InvalidCastException, as in AssignAccessRightsForUserId.
                result = Convert.ToInt32(paramOut.Value);
            }
            return result;
        }

        #endregion

    }
}
