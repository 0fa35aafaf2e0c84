/*
 * Wraps three stored procedures for lock operations on SQL Server. SwapLock and DeleteLockSync
 * pass their arguments to SqlDataHelper.ExecuteDataReader and read the returned rows, closing the
 * reader in a finally block. isUserEnabled instead opens its own connection, built from the given
 * connection's connection string, and fills a DataSet through a SqlDataAdapter. Nothing is kept
 * between calls, so each method builds its own parameters and reads its own results.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace CyvaNex.DataAccess
{
    public class BleLockHelper
    {
        /// <summary>
        ///Swap lock
        ///</summary>
        ///<returns>List<string></returns>
        public List<string> SwapLock(SqlConnection connect, string imei, string sourceSiteId, string sourceAssetName, string sourceLockId, string destSiteId, string destAssetName, string destLockId, string pin, int ReferenceId)
        {
            // Results are stored as flat pairs, Result then ResDesc for each returned row. Two
            // rows give four entries in the order r1, d1, r2, d2, and no rows give an empty list.
            List<string> swaplock = new List<string>();
            string result = string.Empty;
            string resDesc = string.Empty;
            SqlDataReader reader = null;
            string spName = string.Empty;
            List<SqlParameter> objParm = new List<SqlParameter>();

            spName = "DormeniaX_SwapLock";
            objParm.Add(new SqlParameter("@IMEI", imei));
            objParm.Add(new SqlParameter("@sourceSiteId", sourceSiteId));
            objParm.Add(new SqlParameter("@sourceAssetName", sourceAssetName));
            objParm.Add(new SqlParameter("@sourceLockId", sourceLockId));
            objParm.Add(new SqlParameter("@destSiteId", destSiteId));
            objParm.Add(new SqlParameter("@destAssetName", destAssetName));
            objParm.Add(new SqlParameter("@destLockId", destLockId));
            objParm.Add(new SqlParameter("@pin", pin));
            objParm.Add(new SqlParameter("@ReferenceId", ReferenceId));
            if (!String.IsNullOrEmpty(spName))
            {
                reader = SqlDataHelper.ExecuteDataReader(connect, spName, CommandType.StoredProcedure, objParm);
            }
            try
            {
                while (reader.Read())
                {
                    result = Convert.ToString(reader["Result"]);
                    resDesc = Convert.ToString(reader["ResDesc"]);
                    swaplock.Add(result);
                    swaplock.Add(resDesc);
                }
            }
            finally
            {
                // Closing the reader in finally releases it even when a column lookup throws, for
                // example when the result set has no Result or ResDesc column.
                if (reader != null)
                    reader.Close();
            }
            return swaplock;
        }

        /// deleteLockSync
        /// </summary>
        /// <returns>string</returns>
        public string DeleteLockSync(SqlConnection connect, string imei, string LockId, string pin, int status)
        {
            // Each Read overwrites result, so only the last row's Result is returned. When no rows
            // come back, the method returns the empty string.
            string result = string.Empty;
            SqlDataReader reader = null;
            string spName = string.Empty;
            List<SqlParameter> objParm = new List<SqlParameter>();

            spName = "Dormenia_deleteBleLock";
            objParm.Add(new SqlParameter("@IMEI", imei));
            objParm.Add(new SqlParameter("@lockId", LockId));
            objParm.Add(new SqlParameter("@pin", pin));
            objParm.Add(new SqlParameter("@DelStatus", status));
            if (!String.IsNullOrEmpty(spName))
            {
                reader = SqlDataHelper.ExecuteDataReader(connect, spName, CommandType.StoredProcedure, objParm);
            }
            try
            {
                while (reader.Read())
                {
                    result = Convert.ToString(reader["Result"]);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return result;
        }

        /// IsUserEnabled
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet isUserEnabled(SqlConnection connect, string imei, string LockId = "", int UserId = 0, string SiteID = "")
        {
            DataSet ds = new DataSet();
            // A separate connection is created from connect's connection string, so the caller's
            // connection is neither opened nor closed here. The using block disposes the new
            // connection on every path.
            using (SqlConnection ConnectToXref = new SqlConnection(connect.ConnectionString))
            {
                //Open the connection
                ConnectToXref.Open();
                // The connection is opened before this try, so a failure to open it propagates to
                // the caller instead of returning a DataSet.
                try
                {
                    //Set the procedure
                    SqlCommand cmd = new SqlCommand("Acsysx_isAppUserEnabledByImei", ConnectToXref);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@IMEI", imei));
                    cmd.Parameters.Add(new SqlParameter("@LockId", LockId));
                    cmd.Parameters.Add(new SqlParameter("@UserId", UserId));
                    cmd.Parameters.Add(new SqlParameter("@SiteID", SiteID));

                    SqlDataAdapter dat = new SqlDataAdapter(cmd);
                    // Fill adds one DataTable to ds for each result set the procedure returns.
                    dat.Fill(ds);
                    return ds;

                }
                catch
                {
                    // On any exception from building the command or from Fill, ds is returned as
                    // it stands, which may be empty.
                    ConnectToXref.Close();
                    return ds;
                }
                finally
                {
                    if (ConnectToXref != null)
                        ConnectToXref.Close();
                }
            }//using
        }
    }
}
