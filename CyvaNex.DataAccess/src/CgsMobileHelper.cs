/*
 * Maps mobile-app operations onto stored procedures. Each method builds a parameter set from its
 * arguments, runs one procedure through SqlDataHelper and returns a table, data set, reader,
 * scalar string or nothing. The class holds no fields, so calls share no state and need no order
 * among themselves. Methods that take a SqlConnection return an open SqlDataReader on it, and the
 * caller must read, close and dispose it. RequestCGSCode instead builds its own connection from a
 * connection string and unpacks the first row into ref arguments, while the rest only forward
 * arguments and make small result checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dormenia.Common.Entities;
using Dormenia.Common.Entities.ChecklistTemplate;
namespace CyvaNex.DataAccess
{
    public class CgsMobileHelper
    {
        /// <summary>
        /// Returns the single result table of the registration procedure, or null when the data set
        /// is null or holds zero or several tables, so callers must test for null before reading
        /// rows.
        /// </summary>
        public DataTable RegisterMobile(string keySerialNumber, string PIN, string IMEI, string language)
        {
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@KeySerialNumber", keySerialNumber);
            paramValues.Add("@IMEI", IMEI);
            paramValues.Add("@PinCode", PIN);
            DataTable dt = null;
            // The DataSet is disposed when the using block ends; only the table reference taken
            // from it leaves the method.
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[DormeniaX_CgsRegisterUserMobileDevice]", paramValues, true))
            {
                // Exactly one table is required: a procedure that returns two result sets yields
                // null here rather than its first table.
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;

        }

        /// <summary>
        /// 返回CGS码
        /// </summary>
        public int RequestCGSCode(string connecString, string PIN, string IMEI, double longitude, double latitude, float accuracy,
            ref int keyIdentity,ref DateTime serverTime, ref DateTime endTime, ref byte[] keyId, ref byte[] keyPassword, ref string keyFirm)
        {
            // The result starts at 0, but both branches below overwrite it with the @ResultCode
            // output value. The ref arguments change only when the reader yields a row; otherwise
            // they keep whatever the caller passed in.
            int result = 0;
            List<SqlParameter> paramValues = new List<SqlParameter>();
            paramValues.Add(new SqlParameter("@PIN", PIN));
            paramValues.Add(new SqlParameter("@IMEI", IMEI));
            paramValues.Add(new SqlParameter("@Longitude", longitude));
            paramValues.Add(new SqlParameter("@Latitude", latitude));
            paramValues.Add(new SqlParameter("@Accuracy", accuracy));
            // @ResultCode is an Int output parameter that the procedure fills. ADO.NET makes
            // output values readable only after the data reader is closed, which is why both
            // branches close the reader before reading paramOut.Value.
            SqlParameter paramOut = new SqlParameter("@ResultCode", SqlDbType.Int, 0);
            paramOut.Direction = ParameterDirection.Output;
            paramValues.Add(paramOut);
            // The connection is created here from connecString and disposed at the end of the
            // using block, so the reader is fully handled inside it.
            using (SqlConnection connect = new SqlConnection(connecString))            
            {
                SqlDataReader reader = SqlDataHelper.ExecuteDataReader(connect, "[dbo].[DormeniaX_GetMobileCgsCode]", 
                    CommandType.StoredProcedure, paramValues);
                // Only the first row is read; closing the reader discards any further rows or
                // result sets.
                if (reader != null && reader.Read())
                {
                    // The id column goes through ToString and then int.Parse, so any column whose
                    // text is an integer works, e.g. a bigint 42 gives "42" and then 42.
                    keyIdentity = int.Parse(reader["id"].ToString());
                    // The next four columns are cast directly, so each must hold a non-null value
                    // of the matching type: datetime for the two times and binary for keyId and
                    // keyPassword, or the cast throws.
                    serverTime = (DateTime)reader["serverTime"];
                    endTime = (DateTime)reader["endTime"];
                    keyId = (byte[])reader["keyId"];
                    keyPassword = (byte[])reader["keyPassword"];
                    // keyFirm goes through ToString, so a DBNull value becomes an empty string
                    // instead of throwing like the casts above.
                    keyFirm = reader["keyFirm"].ToString();
                    reader.Close();
                    result = (int)paramOut.Value;
                }
                else
                {
                    // With no row, the reader is still closed when one exists, so the output code
                    // can be read and returned with the ref values left untouched.
                    if (reader != null) reader.Close();
                    result = (int)paramOut.Value;
                }

            }
            return result;
        }


        /// <summary>
        /// Looks up one lock by name and follows the same single-table rule as RegisterMobile,
        /// returning null otherwise.
        /// </summary>
        public DataTable GetSpecifyPlusLockInfo(string lockName)
        {
            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("@lockname", lockName);
            DataTable dt = null;
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[usp_getSpecifyPlusLockInfo]", paramValues, true))
            {
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;
        }

        public SqlDataReader GetPlusLockBySiteId(SqlConnection connect, int keyId, string siteId)
        {
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@keyId", keyId));
            paramValues.Add(new SqlParameter("@siteId", siteId));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect,
                "usp_GetParentAssertLocks", CommandType.StoredProcedure, paramValues);
            return dr;
        }

        /// <summary>
        /// 获取两组电子授权码中的通用盒子码
        /// </summary>
        public SqlDataReader GetPlusLockByLockGroupId(SqlConnection connect, int keyId, int lockGroupId)
        {
            // Calls the same procedure as GetPlusLockBySiteId, but supplies @lockGroupId in place
            // of @siteId, so which of the two names the procedure receives depends on the method
            // used.
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@keyId", keyId));
            paramValues.Add(new SqlParameter("@lockGroupId", lockGroupId));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect,
                "usp_GetParentAssertLocks", CommandType.StoredProcedure, paramValues);

            return dr;
        }

        /// <summary>
        /// 换站根据前一站点检查通用盒子在下一站点的授权组织中是否存在
        /// </summary>
        public SqlDataReader GetSitePlusLocksByAssets(SqlConnection connect, int keyId, int lockGroupId)
        {
            // Sends the same key and lock-group pair as GetPlusLockByLockGroupId, but to
            // usp_GetSiteLocksByAssets; the returned reader is the caller's to read and close.
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@keyId", keyId));
            paramValues.Add(new SqlParameter("@lockGroupId", lockGroupId));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect,
                "usp_GetSiteLocksByAssets", CommandType.StoredProcedure, paramValues);

            return dr;
        }

        /// <summary>
        /// 根据工单取站点通用盒子
        /// </summary>
        public SqlDataReader GetSitePlusLocksByTicketAssets(SqlConnection connect, string ticketNumber)
        {
            // Only the ticket number is sent, and the reader comes back open on the supplied
            // connection.
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@ticketNumber", ticketNumber));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect,
                "usp_GetSiteLocksByTicketAssets", CommandType.StoredProcedure, paramValues);

            return dr;
        }

        /// <summary>
        /// 写申请代码log
        /// </summary>
        public void WriteRequestCGSLog(int codeType, string IMEI, int errorIndex, string cgsCode)
        {
            // Any value ExecuteCommand returns is discarded and the method returns nothing, so the
            // caller learns of a failed write only if an exception propagates.
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@IMEI", IMEI));
            paramValues.Add(new SqlParameter("@CodeType", codeType));
            paramValues.Add(new SqlParameter("@ErrorIndex", errorIndex));
            paramValues.Add(new SqlParameter("@CGSCode", cgsCode));
            SqlDataHelper.ExecuteCommand("[dbo].[usp_WriteAppRequestCGSCodeLog]", paramValues, true);
        }

        /// <summary>
        /// 写申请代码log
        /// </summary>
        public void WriteRequestCGSLogCheckIn(int codeType, string IMEI, int errorIndex, string cgsCode,string operationType,string serviceType,double longitude,double latitude)
        {
            // Adds operation type, service type and position to the WriteRequestCGSLog parameters,
            // passing longitude and latitude under the short names @long and @lat to a separate
            // check-in procedure.
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@IMEI", IMEI));
            paramValues.Add(new SqlParameter("@CodeType", codeType));
            paramValues.Add(new SqlParameter("@ErrorIndex", errorIndex));
            paramValues.Add(new SqlParameter("@CGSCode", cgsCode));
            paramValues.Add(new SqlParameter("@OperationType", operationType));
            paramValues.Add(new SqlParameter("@ServiceType", serviceType));
            paramValues.Add(new SqlParameter("@long", longitude));
            paramValues.Add(new SqlParameter("@lat", latitude));
            SqlDataHelper.ExecuteCommand("[dbo].[usp_WriteAppRequestCGSCodeLogCheckIn]", paramValues, true);
        }

        public void WriteAppRegisterLog(string IMEI, int errorIndex)
        {
            // Records a registration attempt as just the IMEI and error index; like the other log
            // writers, it discards any value ExecuteCommand returns.
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@IMEI", IMEI));
            paramValues.Add(new SqlParameter("@ErrorIndex", errorIndex));
            SqlDataHelper.ExecuteCommand("[dbo].[Cgs2AccountUserLog]", paramValues, true);
        }

        public void UpdateDeleteAccessRights(List<int> arIds)
        {
            // The identifiers are joined into one dash-separated string for @rightIds: [3, 7, 12]
            // becomes "3-7-12", a single id 7 becomes "7", and an empty list leaves ids as
            // string.Empty.
            string sql = "[dbo].[usp_ACUpdateDeleteAccessRights]";
            string ids = string.Empty;
            // A dash follows every element except the last, hence the comparison with Count - 1. A
            // null list throws when Count is read.
            for (int i = 0; i < arIds.Count; i++)
            {
                ids += arIds[i].ToString();
                if (i < arIds.Count - 1)
                {
                    ids += "-";
                }
            }
            List<SqlParameter> paramValues = new List<SqlParameter>();
            paramValues.Add(new SqlParameter("@rightIds", ids));
            SqlDataHelper.ExecuteCommand(sql, paramValues, true);
        }

        public void UpdateSetAccessRights(List<int> arIds)
        {
            // Builds @rightIds exactly as UpdateDeleteAccessRights does and differs only in the
            // procedure it calls.
            string sql = "[dbo].[usp_ACUpdateSetAccessRights]";
            string ids = string.Empty;
            for (int i = 0; i < arIds.Count; i++)
            {
                ids += arIds[i].ToString();
                if (i < arIds.Count - 1)
                {
                    ids += "-";
                }
            }
            List<SqlParameter> paramValues = new List<SqlParameter>();
            paramValues.Add(new SqlParameter("@rightIds", ids));
            SqlDataHelper.ExecuteCommand(sql, paramValues, true);
        }

        public SqlDataReader GetSiteDetailBySiteID(SqlConnection connect, string siteId, string IMEI = "")
        {
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@siteId", siteId));
            paramValues.Add(new SqlParameter("@IMEI", IMEI));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect,
                "DormeniaX_GetSiteDetailBySiteId", CommandType.StoredProcedure, paramValues);
            return dr;
        }

        /// <summary>
        /// Returns an open reader from DormeniaX_GetLastRequestSiteByImei on the caller's
        /// connection, with only the IMEI as input.
        /// </summary>
        public SqlDataReader GetLastRequestSiteByImei(SqlConnection connect,string imei)
        {
            List<SqlParameter> paramValues = new List<SqlParameter>();

            paramValues.Add(new SqlParameter("@imei", imei));

            SqlDataReader dr = SqlDataHelper.ExecuteDataReader(connect,
                "DormeniaX_GetLastRequestSiteByImei", CommandType.StoredProcedure, paramValues);
            return dr;
        }

        /// <summary>
        /// AppInformation
        /// </summary>
        public string AppInformation(string app,string build,string brand,string platform,string platformv,
            string serverid,string imei,string keyid,string pin,string cloud,string cloudid,string devicetoken)
        {
            // All twelve device and app details are sent as strings under lowercase parameter
            // names.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("@app", app);
            paramValues.Add("@build", build);
            paramValues.Add("@brand", brand);
            paramValues.Add("@platform", platform);
            paramValues.Add("@platformv", platformv);
            paramValues.Add("@serverid", serverid);
            paramValues.Add("@imei", imei);
            paramValues.Add("@keyid", keyid);
            paramValues.Add("@pin", pin);
            paramValues.Add("@cloud", cloud);
            paramValues.Add("@cloudid", cloudid);
            paramValues.Add("@devicetoken", devicetoken);

            // Convert.ToString turns a null or DBNull scalar into an empty string, so this method
            // and the other scalar methods never return null.
            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_CgsAppInformation]", paramValues, true));
            return returnValue;
        }
        /// <summary>
        /// InsertPushNotificationDetails
        /// </summary>
        public string InsertPushNotificationDetails(string pushNotificationType, string pushNotificationMessageCode, string pushNotificationTo, string pushNotificationResponse, int siteHandOverId)
        {
            // The hand-over id is sent alongside the four notification fields, and the scalar
            // result comes back as a string.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("@siteHandOverId", siteHandOverId);
            paramValues.Add("@pushNotificationType", pushNotificationType);
            paramValues.Add("@pushNotificationMessageCode", pushNotificationMessageCode);
            paramValues.Add("@pushNotificationTo", pushNotificationTo);
            paramValues.Add("@pushNotificationResponse", pushNotificationResponse);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_InsertPushNotificationDetails]", paramValues, true));
            return returnValue;
        }

        /// <summary>
        /// CheckInSiteDetails
        /// </summary>
        public DataTable CheckInSiteDetails(string IMEI, string siteId)
        {
            // Same single-table rule: a null data set or any table count other than one gives
            // null.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@siteId", siteId);
            paramValues.Add("@IMEI", IMEI);
            DataTable dt = null;
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[DormeniaX_CheckSiteCheckInDetails]", paramValues, true))
            {
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;

        }
        /// <summary>
        /// SitehandOverUpdate
        /// </summary>
        public string SitehandOverUpdate(string keySerialNumber, string acceptFlg)
        {
            // acceptFlg is passed as a string, not a bool, and no mapping happens here; the method
            // only forwards the scalar the procedure returns.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@keySerialNumber", keySerialNumber);
            paramValues.Add("@acceptFlg", acceptFlg);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_UpdateSiteHandOverInfo]", paramValues, true));
            return returnValue;

        }
        /// <summary>
        /// AutoCancelPushNotification
        /// </summary>
        public string AutoCancelPushNotification(int pushNotificationElapsedTime)
        {
            // The elapsed-time threshold is the only input and passes unchanged to the procedure.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@pushNotificationElapsedTime", pushNotificationElapsedTime);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_AutoCancelPushNotification]", paramValues, true));
            return returnValue;

        }

        /// <summary>
        /// AcknowledgeSiteHandOver
        /// </summary>
        public DataTable AcknowledgeSiteHandOver()
        {
            // The parameter dictionary is empty but still passed, so the procedure runs with no
            // inputs; null comes back unless exactly one table is returned.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            DataTable dt = null;
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[DormeniaX_AcknowledgeSiteHandOver]", paramValues, true))
            {
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;

        }

        /// <summary>
        /// Get active user list for service updation
        /// </summary>
        public DataTable GetActiveUserListServiceUpdation()
        {
            // Same shape as AcknowledgeSiteHandOver: no inputs, and one table or null.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            DataTable dt = null;
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[DormeniaX_GetActiveUserListServiceUpdation]", paramValues, true))
            {
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;

        }

        /// <summary>
        /// GetCodeAuthorizationManagerInfo
        /// </summary>
        public DataTable GetCodeAuthorizationManagerInfo(string IMEI, string LockId = "")
        {
            // LockId defaults to an empty string and is always added. This method and
            // GetUnblockCodeAuthorizationManagerInfo call the same procedure and differ in whether
            // @LockId is sent at all.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@IMEI", IMEI);
            paramValues.Add("@LockId", LockId);
            DataTable dt = null;
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[DormeniaX_CodeAuthorizationManagerInfo]", paramValues, true))
            {
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;

        }

        /// <summary>
        /// GetUnblockCodeAuthorizationManagerInfo
        /// </summary>
        public DataTable GetUnblockCodeAuthorizationManagerInfo(string IMEI)
        {
            // Calls DormeniaX_CodeAuthorizationManagerInfo without @LockId, and returns one table
            // or null like the method above.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@IMEI", IMEI);
            DataTable dt = null;
            using (DataSet ds = SqlDataHelper.GetDataSet("[dbo].[DormeniaX_CodeAuthorizationManagerInfo]", paramValues, true))
            {
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
            }
            return dt;
        }
        /// <summary>
        /// UpdateCodeAuthManagerRes
        /// </summary>
        public string UpdateCodeAuthManagerRes(string authId, string acceptFlg)
        {
            // authId is sent as a string here, while UpdateCodeAuthManagerResInt sends it as an
            // int to the same procedure, so the parameter's type differs between the two methods.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@authId", authId);
            paramValues.Add("@acceptFlg", acceptFlg);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_CodeAuthorizationManagerResponse]", paramValues, true));
            return returnValue;

        }
        public string UpdateCodeAuthManagerResInt(int authId, string acceptFlg)
        {
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@authId", authId);
            paramValues.Add("@acceptFlg", acceptFlg);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_CodeAuthorizationManagerResponse]", paramValues, true));
            return returnValue;

        }
        /// <summary>
        /// UpdateManagerNotRespondCodeRequest
        /// </summary>
        public string UpdateManagerNotRespondCodeRequest(string serviceType)
        {
            // serviceType is the only input, and the scalar result comes back as a string.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@serviceType", serviceType);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[DormeniaX_UpdateManagerNotRespondCodeRequest]", paramValues, true));
            return returnValue;

        }

        #region OWASP - BLE Read and Write on Internal storage

        public DataSet BLELockKeysINSUPDLoad(BLELockGroup obj, string email = "")
        {

            // The BLELockGroup fields are mapped onto parameters as they stand: @SiteId takes
            // LockGroupID and @WayPointName takes WayPointId. Email defaults to empty, so @emailid
            // is always sent, and a null obj throws on the first property read.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@IMEI", obj.IMEI);
            paramValues.Add("@SiteId", obj.LockGroupID);
            paramValues.Add("@operation", obj.Operation);
            paramValues.Add("@LockId", obj.LockId);
            paramValues.Add("@AssetTypeName", obj.AssetTypeName);
            paramValues.Add("@PinCode", obj.PinCode);
            paramValues.Add("@Latitude", obj.Latitude);
            paramValues.Add("@Longitude", obj.Longitude);
            paramValues.Add("@emailid", email);
            paramValues.Add("@Mode", obj.Mode);
            paramValues.Add("@TicketId", obj.TicketId);
            paramValues.Add("@Power", obj.Power);
            paramValues.Add("@WayPointName", obj.WayPointId);

            // Unlike the single-table methods above, the data set is returned without disposal or
            // table checks, so the caller owns it and sees every table the procedure returns.
            DataSet ds = SqlDataHelper.GetDataSet("DormeniaX_BLELockKeysINSUPDLoad", paramValues, true);

            return ds;
        }


        #endregion


        public DataSet ValidateOTP(string imei, string emailid, string otp)
        {

            // IMEI, email and the one-time code are sent as given, and the whole data set comes
            // back for the caller to interpret.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@IMEI", imei);
            paramValues.Add("@emailid", emailid);
            paramValues.Add("@otp", otp);
       

            DataSet ds = SqlDataHelper.GetDataSet("iams_validatemobileappotp", paramValues, true);           
            return ds;
       }

        #region Checkliste

        public DataSet ChecklistINSUPDLoad(ChecklistTemplateParam obj)
        {

            // Each ChecklistTemplateParam field becomes one parameter, and Mode is forwarded like
            // the rest, so any branching on it happens inside the procedure.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@ClientId", obj.Clientid);
            paramValues.Add("@UserId", obj.Userid);
            paramValues.Add("@IMEI", obj.IMEI);
            paramValues.Add("@ChecklistId", obj.Checklistid);
            paramValues.Add("@ChecklistItemId", obj.CheckListItemId);
            paramValues.Add("@Answer", obj.Answer);
            paramValues.Add("@Mode", obj.Mode);

            DataSet ds = SqlDataHelper.GetDataSet("iAMS_CheckListINSUPDLoad", paramValues, true);

            return ds;
        }
        #endregion
        public string PreImageProcessing(string userId, string siteId, string assetId, string action, string operation, string captureDateTime, int referenceId, string refDateTime, string LockId)
        {
            // Sends the capture metadata without the photo; captureDateTime and refDateTime are
            // plain strings, so their format is not checked here.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@userId", userId);
            paramValues.Add("@siteId", siteId);
            paramValues.Add("@assetId", assetId);
            paramValues.Add("@lockId", LockId);
            paramValues.Add("@action", action);
            paramValues.Add("@operation", operation);
            paramValues.Add("@captureDateTime", captureDateTime);
            paramValues.Add("@referenceId", referenceId);
            paramValues.Add("@refDateTime", refDateTime);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[iAMSSME_PreImageDetailsForMobile]", paramValues, true));
            return returnValue;
        }
        public string PostImageProcessing(string userId, string siteId, string assetId, string action, string operation, string captureDateTime, byte[] photoString, int referenceId, string refDateTime, string LockId)
        {
            // Takes the same parameters as PreImageProcessing plus @photoString, which carries the
            // image as a byte array, and calls the post-image procedure.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@userId", userId);
            paramValues.Add("@siteId", siteId);
            paramValues.Add("@assetId", assetId);
            paramValues.Add("@lockId", LockId);
            paramValues.Add("@action", action);
            paramValues.Add("@operation", operation);
            paramValues.Add("@captureDateTime", captureDateTime);
            paramValues.Add("@photoString", photoString);
            paramValues.Add("@referenceId", referenceId);
            paramValues.Add("@refDateTime", refDateTime);

            string returnValue = Convert.ToString(SqlDataHelper.ExecuteScalar("[dbo].[iAMSSME_PostImageDetailsForMobile]", paramValues, true));
            return returnValue;
        }

        //Lock Assign
        public DataSet LockAssigndal(string IMEI, string SiteId, string AssetName, string LockId, string PIN)
        {

            // Assign and unassign take identical arguments and differ only in the procedure
            // called; each returns the procedure's data set unchecked.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@imei", IMEI);
            paramValues.Add("@siteID", SiteId);
            paramValues.Add("@AssetName", AssetName);
            paramValues.Add("@LockId", LockId);
            paramValues.Add("@pin", PIN);



            DataSet ds = SqlDataHelper.GetDataSet("iams_LockAssign", paramValues, true);
            return ds;
        }
        //Lock Unassign
        public DataSet LockUnassigndal(string IMEI, string SiteId, string AssetName, string LockId, string PIN)
        {

            // Sends the same five parameters as LockAssigndal, to iams_LockUnassign.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@imei", IMEI);
            paramValues.Add("@siteID", SiteId);
            paramValues.Add("@AssetName", AssetName);
            paramValues.Add("@LockId", LockId);
            paramValues.Add("@pin", PIN);



            DataSet ds = SqlDataHelper.GetDataSet("iams_LockUnassign", paramValues, true);
            return ds;
        }

        //Free Lock list
        public DataSet FreeLockList(string IMEI)
        {

            // Only the IMEI is sent, and the list comes back as the raw data set.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@imei", IMEI);


            DataSet ds = SqlDataHelper.GetDataSet("iams_FreeLockListByClient", paramValues, true);
            return ds;
        }

        //Insert in Log Table
        public DataSet WriteLogiAMS(string IMEI, string SiteId, int ErrorCode, int ServiceType)
        {

            // Unlike the other log writers, this one goes through GetDataSet and returns the data
            // set, so any rows the procedure selects reach the caller.
            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            paramValues.Add("@imei", IMEI);
            paramValues.Add("@siteID", SiteId);
            paramValues.Add("@ErrorCode", ErrorCode);
            paramValues.Add("@ServiceType", ServiceType);


            DataSet ds = SqlDataHelper.GetDataSet("iams_WriteLogiAMS", paramValues, true);
            return ds;
        }
    }
}
