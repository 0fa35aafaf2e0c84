namespace CyvaNex.DataAccess
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using Dormenia.Common.Entities;
    using Dormenia.Common.Entities.AssetSynchronization;
    using Microsoft.SqlServer.Management.Smo;

    #endregion usings

    /// <summary>
    /// This is the ADO layer for CGS operations.
    /// </summary>
    public class CgsUserKeyHelper
    {
        /// <summary>
        /// Get User's information by mobile in CGS.
        /// </summary>
        /// <param name="mobileNumber">User's mobile number.</param>
        /// <returns>User key information.</returns>
        public DataTable GetCgsCodeConditionsByMobile(string mobileNumber)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@MobileNumber", mobileNumber);
            DataTable tbl = new DataTable();
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[usp_Cgs2GetUserKeyByMobile]", parameters, true))
            {
                tbl = ds.Tables[0];
            }

            return tbl;
        }

        /// <summary>
        /// Get CGS+ key id by imei.
        /// </summary>
        /// <param name="imei">the specified imei.</param>
        /// <returns>key id.</returns>
        public int GetCGSPlusKeyIdByImei(string imei)
        {
            int keyId = 0;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@imei", imei);
            object result = SqlDataHelper.ExecuteScalar("[dbo].[usp_GetCGSPlusKeyIdByImei]", parameters, true);
            if (result != null && !string.IsNullOrEmpty(result.ToString()))
            {
                keyId = int.Parse(result.ToString());
            }

            return keyId;
        }

        /// <summary>
        /// Get CGS+ key id by mobile.
        /// </summary>
        /// <param name="mobileNumber">the specified mobile number.</param>
        /// <returns>key id.</returns>
        public int GetCGSPlusKeyIdByMobile(string mobileNumber)
        {
            int keyId = 0;
            var tbl = this.GetCGSPlusKeyInfoByMobile(mobileNumber);
            if (tbl == null || tbl.Rows == null || tbl.Rows.Count <= 0)
            {
                return keyId;
            }

            keyId = int.Parse(tbl.Rows[0]["KeyId"].ToString());
            return keyId;
        }

        /// <summary>
        /// Get CGS+ key information by mobile.
        /// </summary>
        /// <param name="mobileNumber">the specified mobile number.</param>
        /// <returns>key information.</returns>
        public DataTable GetCGSPlusKeyInfoByMobile(string mobileNumber)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@MobileNumber", mobileNumber);
            DataTable tbl = new DataTable();
            using (DataSet ds = SqlDataHelper.GetDataSet("usp_GetCGSPlusKeyInfoByMobile", parameters, true))
            {
                tbl = ds.Tables[0];
            }

            return tbl;
        }

        /// <summary>
        /// Get user by keyId and PinCode in CGS.
        /// </summary>
        /// <param name="keyId">the specified key id.</param>
        /// <param name="pinCode">the specified pin code.</param>
        /// <returns>pin check result.</returns>
        public object GetCheckPinResult(string keyId, string pinCode)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@KeyId", keyId);
            parameters.Add("@PinCode", pinCode);

            return SqlDataHelper.ExecuteScalar("[dbo].[usp_Cgs2CheckUserPin]", parameters, true);
        }

        /// <summary>
        /// Get the specified key password.
        /// </summary>
        /// <param name="keyId">the specified key ID.</param>
        /// <param name="keySysName">key sys name.</param>
        /// <param name="keyPassword">key's password.</param>
        /// <param name="serverTime">the specified server time.</param>
        public void GetCGSKeyPassword(int keyId, ref byte[] keySysName, ref byte[] keyPassword, ref DateTime serverTime)
        {
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            string sqlCmd = string.Format("select systemName, systemCode,  sysdatetime() as serverTime from keys where id = {0}", keyId);

            using (SqlConnection connect = new SqlConnection(connectString))
            {
                var dr = SqlDataHelper.ExecuteDataReader(connect, sqlCmd, CommandType.Text, null);
                if (dr != null && dr.Read())
                {
                    keySysName = (byte[])dr["systemName"];
                    keyPassword = (byte[])dr["systemcode"];
                    serverTime = DateTime.Parse(dr["serverTime"].ToString());
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Gets the locks that related to the mobile.
        /// </summary>
        /// <returns>locks result.</returns>
        public DataTable GetRelatedLocksOfMobile(int keyId, string pinCode)
        {
            string procName = "[dbo].[usp_getRelatedLocksOfMobile]";
            Dictionary<string, object> dictParams = new Dictionary<string, object>();
            dictParams.Add("@KeyId", keyId);
            dictParams.Add("@Pin", pinCode);
            DataTable tbl = new DataTable();
            using (DataSet ds = SqlDataHelper.GetDataSet(procName, dictParams, true))
            {
                tbl = ds.Tables[0];
            }

            return tbl;
        }

        /// <summary>
        /// Records the specified user's operation log.
        /// </summary>
        /// <param name="accountId">user's account id.</param>
        /// <param name="keyId">key id.</param>
        /// <param name="lockId">lock id.</param>
        /// <param name="codeType">code type.</param>
        /// <param name="serviceType">service type.</param>
        /// <param name="errorIndex">error index.</param>
        /// <param name="codeDescription">code description</param>
        public void WriteRequestLog(int accountId, string keyId, int? lockId, int codeType, int serviceType, int errorIndex, string codeDescription)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@AccountId", accountId);
            parameters.Add("@KeyId", keyId);
            parameters.Add("@LockId", lockId);
            parameters.Add("@CodeType", codeType);
            parameters.Add("@CgsCode", codeDescription);
            parameters.Add("@SvrType", serviceType);
            parameters.Add("@ErrIndex", errorIndex);
            SqlDataHelper.ExecuteCommand("[dbo].[usp_Cgs2WriteUserReqCodeLog]", parameters, true);
        }

        /// <summary>
        /// Records the denied log.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        /// <param name="keyId">The key id.</param>
        /// <param name="lockIds">The lock ids.</param>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="errorIndex">Index of the error.</param>
        /// <param name="codeDescription">The code description.</param>
        /// <param name="lockGroupId"></param>
        /// <param name="operation">The operation.</param>
        /// <param name="mobileNumber">The mobile number.</param>
        /// <param name="assetTypeName">The asset type name.</param>
        /// <param name="ticketNumber">The ticket number.</param>
        public void WriteDeclinedRequestLog(int accountId, string keyId, string lockIds, int codeType, int serviceType, int errorIndex, string codeDescription, int lockGroupId, string operation, string mobileNumber, string assetTypeName = "", string ticketNumber = "")
        {
            if (errorIndex != 501 && errorIndex != 502 && errorIndex != 511 && errorIndex != 512 && errorIndex != 513 && errorIndex != 503)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("@AccountId", accountId);
                parameters.Add("@KeyId", keyId);
                parameters.Add("@LockIds", lockIds);
                parameters.Add("@CodeType", codeType);
                parameters.Add("@CgsCode", codeDescription);
                parameters.Add("@SvrType", serviceType);
                parameters.Add("@ErrIndex", errorIndex);
                parameters.Add("@LockGroupId", lockGroupId);
                parameters.Add("@Operation", operation);
                parameters.Add("@MobileNumber", mobileNumber);
                parameters.Add("@TicketNumber", ticketNumber);
                if (!string.IsNullOrEmpty(assetTypeName))
                {
                    parameters.Add("@AssetTypeName", assetTypeName);
                }

                SqlDataHelper.ExecuteCommand("usp_CgsPlusWriteDeclinedReqLog", parameters, true);
            }
        }

        public void AutoCheckOut(int keyId, int lockgroupid, string operationType, string imei)
        {

            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection connect = new SqlConnection(connectString))
            {
                SqlCommand cmd = new SqlCommand("DormeniaX_AutoCheckOutOnValidOpenRequest", connect);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("@KeyId", keyId));
                cmd.Parameters.Add(new SqlParameter("@LockgroupId", lockgroupid));
                cmd.Parameters.Add(new SqlParameter("@OperationType", operationType));
                cmd.Parameters.Add(new SqlParameter("@IMEI", imei));
                connect.Open();
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Records the CGS+ request log for operations other than check-in and check-out.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        /// <param name="keyId">The key id.</param>
        /// <param name="lockIds">The lock ids.</param>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="errorIndex">Index of the error.</param>
        /// <param name="codeDescription">The code description.</param>
        /// <param name="lockGroupId"></param>
        /// <param name="operation">The operation.</param>
        /// <param name="mobileNumber">The mobile number.</param>
        /// <param name="assetTypeName">The asset type name.</param>
        /// <param name="ticketNumber">The ticket number.</param>
        /// <param name="workflow">Work flow information.</param>
        public void WriteCGSPlusRequestLog(int accountId, string keyId, string lockIds, int codeType, int serviceType, int errorIndex, string codeDescription, int lockGroupId, string operation, string mobileNumber, string assetTypeName = "", string ticketNumber = "", string workflow = "A")
        {
            if (operation.ToUpper().Trim() != "CI" && operation.ToUpper().Trim() != "CO")
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("@AccountId", accountId);
                parameters.Add("@KeyId", keyId);
                parameters.Add("@CodeType", codeType);
                parameters.Add("@CgsCode", codeDescription);
                parameters.Add("@SvrType", serviceType);
                parameters.Add("@ErrIndex", errorIndex);
                parameters.Add("@LockGroupId", lockGroupId);
                parameters.Add("@Operation", operation);
                parameters.Add("@MobileNumber", mobileNumber);
                string procName = string.Empty;
                if (!string.IsNullOrEmpty(ticketNumber) && operation.ToUpper() == "C" && string.IsNullOrEmpty(assetTypeName))
                {
                    assetTypeName = "Front Gate";
                }

                if (workflow == "A")
                {
                    procName = "usp_CgsPlusWriteUserReqCodeLog";
                }
                else
                {
                    procName = "usp_CgsPlusWriteAssetReqCodeLog";
                }

                string connectString = ConfigurationManager.AppSettings["ConnectString"];
                List<string> parametersName = CommonHelper.GetProcedureParameters(connectString, procName);
                if (parametersName.Contains("@LockIds"))
                {
                    parameters.Add("@LockIds", lockIds);
                }

                if (parametersName.Contains("@AssetTypeName"))
                {
                    parameters.Add("@AssetTypeName", assetTypeName);
                }

                if (parametersName.Contains("@TicketNumber"))
                {
                    parameters.Add("@TicketNumber", ticketNumber);
                }

                SqlDataHelper.ExecuteCommand(procName, parameters, true);
            }
        }


        /// <summary>
        /// Updates ref status.
        /// </summary>
        /// <param name="refIds">the specified ref id.</param>
        public void UpdateRefStatus(string refIds)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@RefIds", refIds);
            SqlDataHelper.ExecuteCommand("[dbo].[usp_updateRefStatus]", parameters, true);
        }

        /// <summary>
        /// Get the lock group id by site id.
        /// </summary>
        /// <param name="siteId">the specified site id.</param>
        /// <returns>lock group id.</returns>
        public int GetLockGroupIdBySiteId(string siteId)
        {
            int lockGroupId = 0;
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            string sqlCmd = "select id from lockgroups where SiteId = @SiteId and statusId = 2";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@SiteId", (object)siteId ?? DBNull.Value));

            using (SqlConnection connect = new SqlConnection(connectString))
            {
                var dr = SqlDataHelper.ExecuteDataReader(connect, sqlCmd, CommandType.Text, parameters);
                if (dr != null && dr.Read())
                {
                    lockGroupId = int.Parse(dr["id"].ToString());
                    dr.Close();
                }
            }

            return lockGroupId;
        }

        /// <summary>
        /// Checks the CgsUserValiad.
        /// </summary>
        /// <param name="keyId">The key id.</param>
        /// <param name="lockgroupId">The lockgroup id.</param>
        /// <param name="Operation">The operation.(CI,CO,U)</param>
        /// <param name="errorIndex">Index of the error.</param>
        /// <param name="lastRequestSiteId">The last request site id.</param>
        /// <param name="IMEI">The imei.</param>
        /// <returns>check result.</returns>
        public bool CheckCGSPlusRequestValid(int keyId, int lockgroupId, string Operation, ref int errorIndex, ref string lastRequestSiteId, string IMEI)
        {
            bool validFlag = false;
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection connect = new SqlConnection(connectString))
            {
                SqlParameter parmResult = new SqlParameter("@return", -1);
                parmResult.Direction = ParameterDirection.ReturnValue;
                SqlParameter parmSiteId = new SqlParameter("@LastRequestSiteID", SqlDbType.NVarChar, 50);
                parmSiteId.Direction = ParameterDirection.Output;

                SqlCommand cmd;
                if (Operation.ToUpper().Trim() != "CI" && Operation.ToUpper().Trim() != "CO")
                {
                    cmd = new SqlCommand("usp_CheckRequestValid", connect);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@KeyId", keyId));
                    cmd.Parameters.Add(new SqlParameter("@LockgroupId", lockgroupId));
                    cmd.Parameters.Add(new SqlParameter("@OperationType", Operation));
                    cmd.Parameters.Add(parmResult);
                    cmd.Parameters.Add(parmSiteId);
                }
                else
                {
                    cmd = new SqlCommand("DormeniaX_CheckCheckInRequestValid", connect);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@KeyId", keyId));
                    cmd.Parameters.Add(new SqlParameter("@LockgroupId", lockgroupId));
                    cmd.Parameters.Add(new SqlParameter("@OperationType", Operation));
                    cmd.Parameters.Add(new SqlParameter("@IMEI", IMEI));
                    cmd.Parameters.Add(parmResult);
                    cmd.Parameters.Add(parmSiteId);
                }

                connect.Open();
                cmd.ExecuteNonQuery();
                errorIndex = int.Parse(parmResult.Value.ToString());
                if (errorIndex == 0)
                {
                    validFlag = true;
                }
                else if (errorIndex == 113)
                {
                    lastRequestSiteId = parmSiteId.Value == null ? string.Empty : parmSiteId.Value.ToString();
                }
            }

            return validFlag;
        }

        /// <summary>
        /// Checks the CGS plus request valid.
        /// </summary>
        /// <param name="keyId">The key id.</param>
        /// <param name="lockgroupId">The lockgroup id.</param>
        /// <param name="Operation">The operation.</param>
        /// <param name="errorIndex">Index of the error.</param>
        /// <param name="lastRequestSiteId">The last request site id.</param>
        /// <param name="IMEI">The imei.</param>
        /// <param name="LockId">The lock id.</param>
        /// <param name="referenceId">The Reference id of CI request.</param>
        /// <returns>valid or invalid.</returns>
        public bool CheckCGSPlusRequestValidBLE(int keyId, int lockgroupId, string Operation, ref int errorIndex, ref string lastRequestSiteId, string IMEI, string LockId, int referenceId = 0)
        {
            bool validFlag = false;
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection connect = new SqlConnection(connectString))
            {
                SqlParameter parmResult = new SqlParameter("@return", -1);
                parmResult.Direction = ParameterDirection.ReturnValue;
                SqlParameter parmSiteId = new SqlParameter("@LastRequestSiteID", SqlDbType.NVarChar, 50);
                parmSiteId.Direction = ParameterDirection.Output;

                SqlCommand cmd;
                if (Operation.ToUpper().Trim() != "CI" && Operation.ToUpper().Trim() != "CO")
                {
                    cmd = new SqlCommand("usp_CheckRequestValid", connect);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@KeyId", keyId));
                    cmd.Parameters.Add(new SqlParameter("@LockgroupId", lockgroupId));
                    cmd.Parameters.Add(new SqlParameter("@OperationType", Operation));
                    cmd.Parameters.Add(parmResult);
                    cmd.Parameters.Add(parmSiteId);
                }
                else
                {
                    cmd = new SqlCommand("DormeniaX_CheckCheckInRequestValidBLE", connect);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@KeyId", keyId));
                    cmd.Parameters.Add(new SqlParameter("@LockgroupId", lockgroupId));
                    cmd.Parameters.Add(new SqlParameter("@OperationType", Operation));
                    cmd.Parameters.Add(new SqlParameter("@IMEI", IMEI));
                    cmd.Parameters.Add(new SqlParameter("@LockSerialNumber", LockId));
                    cmd.Parameters.Add(new SqlParameter("@referenceId", referenceId));
                    cmd.Parameters.Add(parmResult);
                    cmd.Parameters.Add(parmSiteId);
                }

                connect.Open();
                cmd.ExecuteNonQuery();
                errorIndex = int.Parse(parmResult.Value.ToString());
                if (errorIndex == 0)
                {
                    validFlag = true;
                }
                else if (errorIndex == 113)
                {
                    lastRequestSiteId = parmSiteId.Value == null ? string.Empty : parmSiteId.Value.ToString();
                }
            }

            return validFlag;
        }

        /// <summary>
        /// Checks the CGS plus request valid.
        /// </summary>
        /// <param name="keyId">The key id.</param>
        /// <param name="IMEI">The imei.</param>
        /// <param name="lockgroupId">The lockgroup id.</param>
        /// <param name="Operation">The operation.</param>
        /// <param name="errorIndex">Index of the error.</param>
        /// <param name="lastRequestSiteId">The last request site id.</param>
        /// <returns>valid or invalid.</returns>
        public bool CheckCGSPlusRequestValidCheckIn(int keyId, string IMEI, int lockgroupId, string Operation, ref int errorIndex, ref string lastRequestSiteId)
        {
            bool validFlag = false;
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection connect = new SqlConnection(connectString))
            {
                SqlCommand cmd = new SqlCommand("DormeniaX_CheckCheckInRequestValid", connect);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter parmResult = new SqlParameter("@return", -1);
                parmResult.Direction = ParameterDirection.ReturnValue;
                cmd.Parameters.Add(parmResult);
                cmd.Parameters.Add(new SqlParameter("@KeyId", keyId));
                cmd.Parameters.Add(new SqlParameter("@LockgroupId", lockgroupId));
                cmd.Parameters.Add(new SqlParameter("@OperationType", Operation));
                cmd.Parameters.Add(new SqlParameter("@IMEI", IMEI));
                SqlParameter parmSiteId = new SqlParameter("@LastRequestSiteID", SqlDbType.NVarChar, 50);
                parmSiteId.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(parmSiteId);

                connect.Open();
                cmd.ExecuteNonQuery();
                errorIndex = int.Parse(parmResult.Value.ToString());
                if (errorIndex == 0)
                {
                    validFlag = true;
                }
                else if (errorIndex == 113)
                {
                    lastRequestSiteId = parmSiteId.Value == null ? string.Empty : parmSiteId.Value.ToString();
                }
            }

            return validFlag;
        }

        /// <summary>
        /// Gets logs for user's request code in CGS.
        /// </summary>
        /// <param name="firstname">first name of the user.</param>
        /// <param name="lastname">last name of the user.</param>
        /// <param name="startDate">the specified start date.</param>
        /// <param name="endDate">the specified end date.</param>
        /// <returns>the code request logs.</returns>
        public DataTable GetCgsCodeRequestLogs(string firstname, string lastname, string startDate, string endDate)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@FirstName", firstname);
            parameters.Add("@LastName", lastname);
            parameters.Add("@StartTime", startDate);
            parameters.Add("@EndTime", endDate);
            DataTable tbl = new DataTable();
            using (DataSet ds = SqlDataHelper.GetDataSet("usp_GetCgsCodeRequestLogs", parameters, true))
            {
                tbl = ds.Tables[0];
            }

            return tbl;
        }

        /// <summary>
        /// Gets logs for user's request code in CGS by accesslogs id.
        /// </summary>
        /// <param name="logID"> accesslogs id.</param>
        /// <returns>the code request logs.</returns>
        public DataTable GetCgsCodeRequestLogsInIDs(int logID)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID", logID);
            DataTable tbl = new DataTable();
            using (DataSet ds = SqlDataHelper.GetDataSet("usp_GetCgsCodeRequestLogsInIDs", parameters, true))
            {
                tbl = ds.Tables[0];
            }

            return tbl;
        }

        /// <summary>
        /// Get all the actived key users.
        /// </summary>
        /// <param name="connect">SQL connect object.</param>
        /// <returns>the key users list.</returns>
        public SqlDataReader GetAllActivedKeyUsers(SqlConnection connect)
        {
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[usp_GetAllActivedKeyUsers]", CommandType.StoredProcedure, null);
            return dr;
        }

        /// <summary>
        /// Get all the access logs.
        /// </summary>
        /// <param name="connect">SQL connect object.</param>
        /// <param name="parameters">the specified parameters.</param>
        /// <returns>acccess logs data.</returns>
        public SqlDataReader GetUserAccessLogs(SqlConnection connect, List<SqlParameter> parameters)
        {
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[usp_getUserAccessLogs]", CommandType.StoredProcedure, parameters);
            return dr;
        }
        
        /// <summary>
        /// Get the site request logs.
        /// </summary>
        /// <param name="connect">SQL connect object.</param>
        /// <param name="parameters">the specified parameters.</param>
        /// <returns>request logs data.</returns>
        public SqlDataReader GetSiteRequestLogs(SqlConnection connect, List<SqlParameter> parameters)
        {
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_GetSiteRequestLogs", CommandType.StoredProcedure, parameters);
            return dr;
        }

        /// <summary>
        /// Get the access logs with accesslogs id.
        /// </summary>
        /// <param name="connect">SQL connect object.</param>
        /// <param name="parameters">the specified parameters.</param>
        /// <returns>acccess logs data.</returns>
        public SqlDataReader GetUserAccessLogsInIds(SqlConnection connect, List<SqlParameter> parameters)
        {
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_GetUserAccessLogsInIDs", CommandType.StoredProcedure, parameters);
            return dr;
        }
        /// <summary>
        /// Get all the actived key users.
        /// </summary>
        /// <param name="connect">SQL connect object.</param>
        /// <returns>the key users list.</returns>
        public SqlDataReader GetAllActivedCGSKeyUsers(SqlConnection connect)
        {
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[usp_GetAllActivedCGSKeyUsers]", CommandType.StoredProcedure, null);
            return dr;
        }

        /// <summary>
        /// Requests CGS codes from remedy service when the null keys are requested.
        /// </summary>
        /// <param name="connectString">the specified connection string.</param>
        /// <param name="keyId">the specified key ID.</param>
        /// <param name="keySerialNum">the specified key serial number.</param>
        /// <param name="PIN">the specified key PIN.</param>
        /// <param name="serverTime">the specified server time.</param>
        /// <param name="endTime">the specified end time.</param>
        /// <param name="keySysName">key sys name.</param>
        /// <param name="keyPassword">key's password.</param>
        /// <param name="keyFirmVersion">key's firmware version.</param>
        /// <param name="firstName">first name of the user who is belong to the key.</param>
        /// <param name="lastName">last name of the user who is belong to the key.</param>
        /// <returns>
        /// Error index was returned from the task.
        /// </returns>
        public int RequestCGSCode(string connectString, ref int keyId, string keySerialNum, string PIN, ref DateTime serverTime, ref DateTime endTime, ref byte[] keySysName, ref byte[] keyPassword, ref string keyFirmVersion, ref string firstName, ref string lastName)
        {
            int errorIndex = 0;
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@PIN", PIN));
            parameters.Add(new SqlParameter("@KeySerialNumber", keySerialNum));
            SqlParameter parmResultCode = new SqlParameter("@ResultCode", SqlDbType.Int, 0);
            parmResultCode.Direction = ParameterDirection.Output;
            parameters.Add(parmResultCode);

            using (SqlConnection connect = new SqlConnection(connectString))
            {
                SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_GetCgsCodeBySerialNumber", CommandType.StoredProcedure, parameters);
                if (dr != null && dr.Read())
                {
                    keyId = int.Parse(dr["id"].ToString());
                    serverTime = (DateTime)dr["serverTime"];
                    endTime = (DateTime)dr["endTime"];
                    keySysName = (byte[])dr["keyId"];
                    keyPassword = (byte[])dr["keyPassword"];
                    keyFirmVersion = dr["FirmVersion"].ToString();
                    string strUserInfo1 = dr["fnameLang1"].ToString() + "|" + dr["lnameLang1"].ToString();
                    string strUserInfo2 = dr["fnameLang2"].ToString() + "|" + dr["lnameLang2"].ToString();
                    if (strUserInfo1 == "|")
                    {
                        firstName = strUserInfo2.Split('|')[0];
                        lastName = strUserInfo2.Split('|')[1];
                    }
                    else
                    {
                        firstName = strUserInfo1.Split('|')[0];
                        lastName = strUserInfo1.Split('|')[1];
                    }

                    dr.Close();
                    errorIndex = (int)parmResultCode.Value;
                }
                else
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }

                    errorIndex = (int)parmResultCode.Value;
                }
            }

            return errorIndex;
        }

        /// <summary>
        /// Writes the request CGS log.
        /// </summary>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="keySerialNumber">The key serial number.</param>
        /// <param name="errorIndex">Index of the error.</param>
        public void WriteRequestCGSLog(int codeType, string keySerialNumber, int errorIndex)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@KeySerialNumber", keySerialNumber));
            parameters.Add(new SqlParameter("@CodeType", codeType));
            parameters.Add(new SqlParameter("@ErrorIndex", errorIndex));
            SqlDataHelper.ExecuteCommand("[dbo].[usp_WriteRemedyRequestCGSCodeLog]", parameters, true);
        }

        /// <summary>
        /// Checks the is backlist key for service.
        /// </summary>
        /// <param name="keyId">The key id.</param>
        /// <returns>true or false.</returns>
        public bool CheckIsBlacklistedKey(int keyId)
        {
            bool valid = false;
            try
            {
                string connectString = ConfigurationManager.AppSettings["ConnectString"];
                using (SqlConnection connect = new SqlConnection(connectString))
                {
                    string sql = string.Format("select dbo.ufn_IsBlacklistedKey({0}) as IsBlacklistedKey", keyId);
                    SqlCommand command = new SqlCommand();
                    command.CommandText = sql;
                    command.CommandType = CommandType.Text;
                    command.Connection = connect;
                    connect.Open();
                    object result = command.ExecuteScalar();
                    valid = bool.Parse(result.ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return valid;
        }

        /// <summary>
        /// Check mobile closest to site.
        /// </summary>
        /// <param name="lockGroupId">lockgroup ID.</param>
        /// <param name="longitude">Longitude Value.</param>
        /// <param name="latitude">Latitude Value.</param>
        /// <returns>different value.</returns>
        public bool CheckIsMobileClosedToSite(int lockGroupId, double longitude, double latitude)
        {
            bool valid = false;
            try
            {

                if (longitude == 0 && latitude == 0)
                {
                    valid = true;
                }
                else
                {
                    bool isCheckGPS = false;
                    //Get the Key "IsCheckGPS" value
                    if (ConfigurationManager.AppSettings["IsCheckGPS"] != null)
                    {
                        isCheckGPS = bool.Parse(ConfigurationManager.AppSettings["IsCheckGPS"]);
                    }

                    if (isCheckGPS)
                    {
                        string connectString = ConfigurationManager.AppSettings["ConnectString"];
                        using (SqlConnection connect = new SqlConnection(connectString))
                        {
                            string sql = string.Format(CultureInfo.InvariantCulture, "select dbo.ufn_IsMobileClosedToSite({0},{1},{2}) as IsValidArea", lockGroupId, longitude, latitude);
                            SqlCommand command = new SqlCommand();
                            command.CommandText = sql;
                            command.CommandType = CommandType.Text;
                            command.Connection = connect;
                            connect.Open();
                            object result = command.ExecuteScalar();
                            valid = bool.Parse(result.ToString());
                        }
                    }
                    else
                    {
                        valid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return valid;
        }

        /// <summary>
        /// Get Radiance and Check IsGPS Is Enabled
        /// </summary>
        /// <param name="lockGroupId">lockGroupId</param>
        /// <returns>Return the Latitude,Longitude,Radiance and IsGPSEnabled</returns>
        public string[] GetLockGroupRadAcc(int lockGroupId, string WayPointId = "")
        {
            string Radiance = "";
            string ClientId = "";
            string Latitude = "";
            string Longitude = "";
            string GPSEnabled = "";

            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            string sql = "";
            List<SqlParameter> parameters = null;
            if (string.IsNullOrWhiteSpace(WayPointId))
            {
                sql = string.Format("select latitude,longitude,(select value from settings S where name='CHECKGPS' and S.ClientId=SI.ClientId) as GPS from Acsysx_sites SI where SiteRefId = {0}", lockGroupId);
            }
            else
            {
                sql = string.Format(@"SELECT latitude,longitude,(SELECT value FROM settings S WHERE name='CHECKGPS' AND S.ClientId=wp.ClientId) AS GPS
                                        FROM iAMS_Waypoints wp WHERE WaypointName=@WayPointId AND ClientId=(SELECT ClientId FROM DormeniaX_Sites WHERE SiteRefId={0})", lockGroupId);
                parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@WayPointId", WayPointId));
            }

            using (SqlConnection connect = new SqlConnection(connectString))
            {
                var dr = SqlDataHelper.ExecuteDataReader(connect, sql, CommandType.Text, parameters);
                if (dr != null && dr.Read())
                {
                    Latitude = dr["latitude"].ToString();
                    Longitude = dr["longitude"].ToString();
                    GPSEnabled = dr["GPS"].ToString();
                    dr.Close();
                }
            }

            string[] ClientLatLongRadianceAndGPSEnabled = { Latitude, Longitude, ClientId, Radiance, GPSEnabled };
            return ClientLatLongRadianceAndGPSEnabled;
        }

        /// <summary>
        /// Pass the User Latitude, Longitude and Radiance and check in Database
        /// </summary>
        /// <param name="lockgroupId"></param>
        /// <param name="longitude">Longitude Value.</param>
        /// <param name="latitude">Latitude Value.</param>
        /// <param name="accuracy">Radiance value From Mobile.</param>
        /// <returns></returns>
        public bool CheckRadianceAccuracy(int lockgroupId, double longitude, double latitude, float accuracy, string WayPointId = "")
        {
            bool valid = false;
            double accuracyValue = System.Convert.ToDouble(accuracy); //Convert User i/p to Double
            string[] LatLongRadianceAndGPSEnabled = GetLockGroupRadAcc(lockgroupId, WayPointId);
            if (LatLongRadianceAndGPSEnabled[4].ToString() == "true") // If Check GPS Enable
            {
                Location UserLocation = new Location();
                UserLocation.Latitude = latitude;
                UserLocation.Longitude = longitude;
                Location ClientLocation = new Location();
                ClientLocation.Latitude = System.Convert.ToDouble(LatLongRadianceAndGPSEnabled[0]);
                ClientLocation.Longitude = System.Convert.ToDouble(LatLongRadianceAndGPSEnabled[1]);
                double distance = TrackingHelper.CalculateDistance(UserLocation, ClientLocation);
                distance = distance * 1000;//Distance In Meters 

                double allowAccuracy1 = 50; // Default Value 50
                double allowAccuracyValue = 100; // Default Value 100

                try
                {
                    if ((System.Configuration.ConfigurationManager.GetSection("ApplicationSettings") as System.Collections.Specialized.NameValueCollection) != null)
                    {
                        var myConfigSection = System.Configuration.ConfigurationManager.GetSection("ApplicationSettings") as System.Collections.Specialized.NameValueCollection;
                        allowAccuracy1 = System.Convert.ToDouble(myConfigSection["radacc"]);
                        allowAccuracyValue = System.Convert.ToDouble(myConfigSection["accuracy"]);
                    }
                }
                catch (Exception)
                {
                    allowAccuracyValue = 100;
                    allowAccuracy1 = 50;
                }

                //Check if User Radiance is less then fiexd value (100 or as present in web.config), if yes
                if (accuracyValue < allowAccuracyValue)
                {
                    accuracyValue = allowAccuracyValue;
                }

                if (distance > allowAccuracy1)//Check is DistanceInMeter is >50, if yes then Goto Next
                {
                    double allowAccuracy = allowAccuracy1 + accuracyValue;
                    if (distance > allowAccuracy) // Check if distance is greater then allowAccuracy, if yes then not Valid
                    {
                        valid = false;
                    }
                    else //If False then Valid
                    {
                        valid = true;
                    }
                }
                else
                {
                    valid = true;
                }
            }
            else
            {
                valid = true;
            }
            return valid;
        }
        /// <summary>
        /// Get the current request step.
        /// </summary>
        /// <param name="connect">the SQL connection of client.</param>
        /// <param name="keyId">the specified key id.</param>
        /// <param name="lockGroupId">the specified lockGroup id.</param>
        /// <returns>steps data.</returns>
        public SqlDataReader GetCurrentRequestSteps(SqlConnection connect, int keyId, int lockGroupId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@keyId", keyId));
            parameters.Add(new SqlParameter("@lockGroupId", lockGroupId));
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_GetCurrentRequestSteps", CommandType.StoredProcedure, parameters);
            return dr;
        }

        /// <summary>
        /// update the specified organizations.
        /// </summary>
        /// <param name="connect">the SQL connection.</param>
        /// <param name="xmlText">the specified xml text.</param>
        /// <returns>organization logs.</returns>
        public SqlDataReader UpdateOrganizations(SqlConnection connect, string xmlText)
        {
            if (!string.IsNullOrEmpty(xmlText))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@organizations", xmlText));
                SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_UpdateOrganizations", CommandType.StoredProcedure, parameters);
                return dr;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// update the specified sites.
        /// </summary>
        /// <param name="connect">the SQL connection.</param>
        /// <param name="xmlText">the specified xml text.</param>
        /// <returns>organization logs.</returns>
        public SqlDataReader UpdateSites(SqlConnection connect, string xmlText)
        {
            if (!string.IsNullOrEmpty(xmlText))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@sites", xmlText));
                SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_UpdateSites", CommandType.StoredProcedure, parameters);
                return dr;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the sync locks.
        /// </summary>
        /// <param name="connect">the SQL connection.</param>
        /// <param name="startTime">the start time.</param>
        /// <param name="endTime">the end time.</param>
        /// <returns>synchonrized locks result.</returns>
        public SqlDataReader GetSyncLocks(SqlConnection connect, DateTime startTime, DateTime endTime)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@StartTime", startTime.ToString("yyyy-MM-dd HH:mm:ss")));
            parameters.Add(new SqlParameter("@EndTime", endTime.ToString("yyyy-MM-dd HH:mm:ss")));
            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_GetSyncLocks", CommandType.StoredProcedure, parameters);
            return dr;
        }

        /// <summary>
        /// Update the sync lock result.
        /// </summary>
        /// <param name="connection">the SQL connection.</param>
        /// <param name="xmlText">xml text.</param>
        public void UpdateSyncLockResult(SqlConnection connection, string xmlText)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@SyncResults", xmlText));
            SqlDataHelper.ExecuteCommand("usp_UpdateSyncLocksStatus", parameters, true);
        }

        /// <summary>
        /// update the specified key users.
        /// </summary>
        /// <param name="connect">the SQL connection.</param>
        /// <param name="xmlText">the specified xml text.</param>
        /// <returns>organization logs.</returns>
        public SqlDataReader UpdateSyncKeys(SqlConnection connect, string xmlText)
        {
            if (!string.IsNullOrEmpty(xmlText))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@keyusers", xmlText));
                SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "usp_UpdateSyncKeys", CommandType.StoredProcedure, parameters);
                return dr;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get access rights by key id
        /// </summary>
        /// <param name="connect">the SQL connection.</param>
        /// <param name="keyID">the specified key ID.</param>
        /// <param name="lockGroupID">the specified lockgroup ID.</param>
        /// <returns>result reader.</returns>
        public SqlDataReader GetAccessRightsByKeySiteID(SqlConnection connect, int keyID, int lockGroupID)
        {
            SqlDataReader dr = null;
            if (keyID > 0 && lockGroupID > 0)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@keyId", keyID));
                parameters.Add(new SqlParameter("@lockGroupId", lockGroupID));
                dr = SqlDataHelper.ExecuteDataReader(connect, "usp_getAccessRightsByKeySiteID", CommandType.StoredProcedure, parameters);
            }

            return dr;
        }

        /// <summary>
        /// Check the current keyID is guard user's ID.
        /// </summary>
        /// <param name="keyId">the specified key ID.</param>
        /// <returns>true or false.</returns>
        public bool IsGuardKey(int keyId)
        {
            bool isGuard = false;
            string sql = string.Format("select dbo.ufn_CheckIsGuardUser({0})", keyId);
            string result = SqlDataHelper.ExecuteScalar(sql, null, false).ToString();
            if (!string.IsNullOrEmpty(result))
            {
                isGuard = bool.Parse(result);
            }

            return isGuard;
        }

        /// <summary>
        /// Get the ticket information by sms.
        /// </summary>
        /// <param name="connect">the SQL connection.</param>
        /// <param name="ticketNo">the specified ticket number.</param>
        /// <param name="mobileNumber">the specified mobile number.</param>
        /// <param name="siteId">the specified site id.</param>
        /// <param name="isSearchByTicketNo">search by ticket number or not.</param>
        /// <returns>the ticket information.</returns>
        public SqlDataReader GetTicketInfoBySms(SqlConnection connect, string ticketNo, string mobileNumber, string siteId, bool isSearchByTicketNo = false)
        {
            SqlDataReader reader = null;
            string procName = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (isSearchByTicketNo)
            {
                if (!string.IsNullOrEmpty(ticketNo))
                {
                    procName = "usp_GetTicketInfoByNumber";
                    parameters.Add(new SqlParameter("@ticketNo", ticketNo));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(mobileNumber) && !string.IsNullOrEmpty(siteId))
                {
                    procName = "usp_GetTicketInfoByTicketSMS";
                    parameters.Add(new SqlParameter("@mobileNumber", mobileNumber));
                    parameters.Add(new SqlParameter("@siteId", siteId));
                    parameters.Add(new SqlParameter("@assetTypeName", ticketNo));
                }
            }

            if (!string.IsNullOrEmpty(procName))
            {
                reader = SqlDataHelper.ExecuteDataReader(connect, procName, CommandType.StoredProcedure, parameters);
            }

            return reader;
        }

        /// <summary>
        /// Get info by mgr.
        /// </summary>
        /// <param name="connect"> SQL Connect object.</param>
        /// <param name="keyid"> Pass key id.</param>
        /// <returns> mangager keys.</returns>
        public SqlDataReader GetMgrAuth(SqlConnection connect, int keyid)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@KeyId", keyid));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[DormeniaX_getCodeAuthParams]", CommandType.StoredProcedure, parameters);

            return dr;
        }

        /// <summary>
        /// Insert the Framework Approval Message
        /// </summary>
        /// <param name="connectString">SQL connection string.</param>
        /// <param name="KeyUsername">The user name.</param>
        /// <param name="keyId">The key id.</param>
        /// <param name="SiteId">The site Id.</param>
        /// <param name="AssetName">The asset name.</param>
        /// <param name="optype">The operation type.</param>
        /// <param name="UserPhone">The user phone number.</param>
        /// <param name="MgrPhone">The manager phone number.</param>
        /// <param name="mode">The mode(V/N).</param>
        /// <param name="servicetype">The service type.</param>
        /// <param name="workflow">The workflow A or L.</param>
        public void InsertUpdApprovalMsg(string connectString, string KeyUsername, int keyId, string SiteId, string AssetName,
                   string optype, string UserPhone, string MgrPhone, string mode, string servicetype, string workflow = "", string response = "",
                   string assetIds = "", string msg = "", string orgMessage = "")
        {

            List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
            using (SqlConnection connect = new SqlConnection(connectString))
            {
                SqlCommand comm = new SqlCommand("usp_MsgApprForCodeReq", connect);
                comm.Parameters.AddWithValue("@KeyUser", KeyUsername);
                comm.Parameters.AddWithValue("@KeyId", keyId);
                comm.Parameters.AddWithValue("@SiteId", SiteId);
                comm.Parameters.AddWithValue("@AssetName", AssetName);
                comm.Parameters.AddWithValue("@OprType", optype);
                comm.Parameters.AddWithValue("@UserPhone", UserPhone);
                comm.Parameters.AddWithValue("@MgrPhone", MgrPhone);
                comm.Parameters.AddWithValue("@Mode", mode);
                comm.Parameters.AddWithValue("@MgrResponse", response);
                comm.Parameters.AddWithValue("@workflow", workflow);
                comm.Parameters.AddWithValue("@AsstIds", assetIds);
                comm.Parameters.AddWithValue("@serviceType", servicetype);
                comm.Parameters.AddWithValue("@Msg", msg);
                comm.Parameters.AddWithValue("@orgMsg", orgMessage);
                comm.CommandType = CommandType.StoredProcedure;
                connect.Open();
                comm.ExecuteNonQuery();
                connect.Close();
            }
        }

        /// <summary>
        /// Get Message Response
        /// </summary>
        /// <param name="serviceType">servicetype</param>
        /// <param name="connectstring">connectstring</param>
        public DataTable getMgrResponseMsg(string serviceType, string connectstring)
        {
            DataTable dt = new DataTable();
            string procName = "usp_GetMgrResp";
            using (SqlConnection connection = new SqlConnection(connectstring))
            {
                SqlCommand cmd = new SqlCommand(procName, connection);
                cmd.Parameters.AddWithValue("@serviceType", serviceType);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
            }

            return dt;
        }
        
        /// <summary>
        /// Register The Key
        /// </summary>
        /// <param name="connect">SQL connection oject.</param>
        /// <param name="IMEI">IMEI.</param>
        /// <param name="SerialNumber">SerialNumber.</param>
        /// <param name="PIN">PIN.</param>
        /// <returns>return the result code and description.</returns>

        public List<string> RegisterUserKey(SqlConnection connect, string IMEI, string SerialNumber, string PIN)
        {
            List<string> result = new List<string>();
            string resultCode = string.Empty;
            string description = string.Empty;
            SqlDataReader dr = null;
            string procName = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();

            procName = "DormeniaX_IsKeyIssued";
            parameters.Add(new SqlParameter("@IMEI", IMEI));
            parameters.Add(new SqlParameter("@KeySNO", SerialNumber));
            parameters.Add(new SqlParameter("@PIN", PIN));
            if (!string.IsNullOrEmpty(procName))
            {
                dr = SqlDataHelper.ExecuteDataReader(connect, procName, CommandType.StoredProcedure, parameters);
            }

            while (dr.Read())
            {
                resultCode = Convert.ToString(dr["Result"]);
                description = Convert.ToString(dr["MsgDescription"]);
            }

            result.Add(resultCode);
            result.Add(description);

            return result;
        }

        /// <summary>
        /// Blocks the user key on the framework side.
        /// </summary>
        /// <param name="connect">SQL connection object.</param>
        /// <param name="IMEI">IMEI.</param>
        /// <param name="SerialNumber">Serial Number.</param>
        /// <param name="PIN">PIN.</param>
        /// <returns>Return Result Code And Message.</returns>
        public List<string> FWBlockUserKey(SqlConnection connect, string IMEI, string SerialNumber, string PIN)
        {
            List<string> result = new List<string>();
            string resultCode = string.Empty;
            string description = string.Empty;
            SqlDataReader dr = null;
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@IMEI", IMEI));
            parameters.Add(new SqlParameter("@KeySno", SerialNumber));
            parameters.Add(new SqlParameter("@Pin", PIN));

            if (!string.IsNullOrEmpty("iAMS_BlockUserKey"))
            {
                dr = SqlDataHelper.ExecuteDataReader(connect, "iAMS_BlockUserKey", CommandType.StoredProcedure, parameters);
            }

            while (dr.Read())
            {
                resultCode = Convert.ToString(dr["Result"]);
                description = Convert.ToString(dr["MsgDescription"]);
            }

            result.Add(resultCode);
            result.Add(description);

            return result;
        }

        /// <summary>
        /// Check the approval mode
        /// </summary>
        /// <param name="connect">SQL connection object.</param>
        /// <param name="IMEI">The IMEI.</param>
        /// <param name="type">The service type.</param>
        /// <returns>approval mode result.</returns>
        public Dictionary<string, List<AppUser>> AppUserDetails(SqlConnection connect, string IMEI, string type)
        {
            Dictionary<string, List<AppUser>> result = new Dictionary<string, List<AppUser>>();
            string resultcode = string.Empty;
            List<AppUser> users = new List<AppUser>();
            string procName = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            procName = "DormeniaX_GetListOfEnableDisableUsers";
            parameters.Add(new SqlParameter("@IMEI", IMEI));
            parameters.Add(new SqlParameter("@type", type));

            DataSet resultSet = new DataSet();
            resultSet = SqlDataHelper.GetDataSet(connect, procName, parameters, true);

            if (resultSet != null && resultSet.Tables.Count == 2)
            {
                for (int j = 0; j < resultSet.Tables[0].Rows.Count; j++)
                {
                    DataRow NodesResultRow = resultSet.Tables[0].Rows[j];
                    resultcode = Convert.ToString(NodesResultRow["Result"]);
                }

                for (int l = 0; l < resultSet.Tables[1].Rows.Count; l++)
                {
                    DataRow NodesResultRow = resultSet.Tables[1].Rows[l];
                    AppUser user = new AppUser();

                    user.UserId = (Int16)Convert.ToInt16(NodesResultRow["userId"]);
                    user.UserName = Convert.ToString(NodesResultRow["FullName"]);
                    user.UserStatus = (Int16)Convert.ToInt16(NodesResultRow["IsAppUserEnabled"]);
                    user.UserIMEI = Convert.ToString(NodesResultRow["IMEI"]);
                    user.IsWatchable = Convert.ToInt32(NodesResultRow["isWatchable"]);
                    user.Power = Convert.ToString(NodesResultRow["BatteryStatus"]);
                    user.KeySerialNumber = Convert.ToString(NodesResultRow["Userserialnumber"]);
                    user.KeyType = Convert.ToString(NodesResultRow["KeyType"]);
                    users.Add(user);
                }
            }
            else
            {
                for (int j = 0; j < resultSet.Tables[0].Rows.Count; j++)
                {
                    DataRow NodesResultRow = resultSet.Tables[0].Rows[j];
                    resultcode = Convert.ToString(NodesResultRow["Result"]);
                }
            }

            result.Add(resultcode, users);
            return result;
        }

        /// <summary>
        /// Enables / disables a user.
        /// </summary>
        /// <param name="connect">sql connection.</param>
        /// <param name="IMEI">the specified IMEI.</param>
        /// <param name="userId">the specified user ID.</param>
        /// <param name="enable">enable or not.</param>
        /// <param name="pin">the specified pin code.</param>
        /// <returns>result of the task.</returns>
        public string EnableOrDisableUser(SqlConnection connect, string IMEI, int userId, int enable, string pin)
        {
            string resultCode = string.Empty;
            SqlDataReader dr = null;
            string procName = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            procName = "DormeniaX_EnableOrDisableuser";
            parameters.Add(new SqlParameter("@IMEI", IMEI));
            parameters.Add(new SqlParameter("@isenable", enable));
            parameters.Add(new SqlParameter("@userId", userId));
            parameters.Add(new SqlParameter("@pin", pin));
            if (!string.IsNullOrEmpty(procName))
            {
                dr = SqlDataHelper.ExecuteDataReader(connect, procName, CommandType.StoredProcedure, parameters);
            }

            while (dr.Read())
            {
                resultCode = Convert.ToString(dr["ResultStatus"]);
            }

            return resultCode;
        }
    }
}
