/*
 * Runs the stored procedures behind access-right loading, key renewal, encoder and device status,
 * key status exchange and key-group lookups, and maps each result into entities, ref arguments or
 * plain return values. Most methods put the error parameter from CreateErrorParameter into a
 * SqlParameter list, add their own inputs and make one DBHelper call. A BusinessException goes
 * through FunctionFactory.CreateBusinessException, or is rethrown as it is in the key-group
 * readers, and other failures are wrapped with a code for that operation. The record ID returned
 * by UpdateDeviceOnlineStatus is the value UpdateDeviceOfflineStatus later sends as @ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        /// <summary>
        /// Builds one AccessRight per AccessRightId from the rows of the named procedure, run with
        /// the key's system name. The first row for an ID fills the right's lock, group, date,
        /// schedule, status and renewal data. Each later row for the same ID only adds another
        /// daily slot. A null reader or an empty result returns an empty dictionary.
        /// </summary>
        public Dictionary<int, AccessRight> GetKeyAccessRightsForNormalKey(string connectString, byte[] keySysName, string spName)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            // Keyed by AccessRight.ID. The ContainsKey test below relies on this key to tell a
            // right's first row from its follow-up rows.
            Dictionary<int, AccessRight> rightsDict = new Dictionary<int, AccessRight>();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                parameters.Add(new SqlParameter("@systemname", keySysName));
                // The dictionary starts empty, so the first row always takes the else branch and
                // replaces this object before any slot is added to it.
                AccessRight right = new AccessRight();
                System.Data.DataTableReader dr = DBHelper.updateExecuteDataReader(connectString, spName, System.Data.CommandType.StoredProcedure, parameters);
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // The ID goes through text. A DBNull column becomes "" and int.Parse
                        // throws, which ends up as the KeyNotFound BusinessException below.
                        int itemID = int.Parse(dr["AccessRightId"].ToString());
                        // A repeated ID adds its slot to `right`, which is the object built most
                        // recently. The slot therefore lands on the matching right only while the
                        // procedure returns all rows of one access right one after another.
                        if (rightsDict.ContainsKey(itemID))
                        {
                            // Follow-up rows with no usable daily type are skipped, so the slots
                            // of the existing right are left as they are.
                            if (dr["dailytype"] != null && !dr.IsDBNull(0) && dr["dailytype"].ToString() != "")
                            {
                                // This is an unboxing cast, so the column must hold the enum's
                                // underlying type. Any other type raises InvalidCastException,
                                // which is wrapped as KeyNotFound.
                                EnumDailySlotType dailyType = (EnumDailySlotType)dr["dailyType"];
                                string strStartTime = dr["startTime"].ToString();
                                string strEndTime = dr["endTime"].ToString();

                                // SetDailySlot takes the right by ref and receives the times as
                                // raw column text.
                                SetDailySlot(ref right, dailyType, strStartTime, strEndTime);
                            }
                        }
                        else
                        {
                            // First row for this ID: a fresh object is created, so fields from the
                            // previous right cannot leak into this one.
                            right = new AccessRight();                                
                            right.ID = int.Parse(dr["AccessRightId"].ToString());
                            right.LockID = int.Parse(dr["lockId"].ToString());
                            right.LockGroupID = int.Parse(dr["lockgroupID"].ToString());
                            right.LockSystemName = FunctionFactory.NullToByteArr(dr["lockSystemName"]);
                            right.LockSystemCode = FunctionFactory.NullToByteArr(dr["lockSystemCode"]);
                            right.LockGroupSystemName = FunctionFactory.NullToByteArr(dr["lockGroupSystemName"]);
                            right.LockGroupSystemCode = FunctionFactory.NullToByteArr(dr["lockGroupSystemCode"]);
                            right.StartDate = dr["startDateTime"].ToString();
                            right.EndDate = dr["endDateTime"].ToString();
                            // The strings must match exactly. "temporary" gives Temporary and
                            // "permenent" gives Permanent. Any other text, including an empty or
                            // differently cased value, falls through to Weekly.
                            right.ScheduleType = dr["scheduleType"].ToString() == "temporary" ? EnumScheduleType.Temporary : (dr["scheduleType"].ToString() == "permenent" ? EnumScheduleType.Permanent : EnumScheduleType.Weekly);
                            // Only a weekly right takes a daily slot from its first row. Its
                            // dailyType column must therefore hold a value here, or the cast
                            // throws.
                            if (right.ScheduleType == EnumScheduleType.Weekly)
                            {
                                EnumDailySlotType dailyType = (EnumDailySlotType)dr["dailyType"];

                                SetDailySlot(ref right, dailyType, dr["startTime"].ToString(), dr["endTime"].ToString());
                            }
                            // Only this procedure name reads statusId: 1 maps to Added and every
                            // other number to Deleted. For any other procedure name the right is
                            // always Added.
                            if (spName == "DormeniaX_AccessRightsForNormalKey")
                            {
                                right.EntityStatus = int.Parse(dr["statusId"].ToString()) == 1 ? EnumEntityStatus.Added : EnumEntityStatus.Deleted;
                            }
                            else 
                            {
                                right.EntityStatus = EnumEntityStatus.Added;
                            }

                            // A non-empty renewable type name turns on renewal. NumberInterval and
                            // DayNumber become 0, and RenewTime becomes empty, when their columns
                            // are null.
                            if (!string.IsNullOrEmpty(dr["ARRenewableTypeName"].ToString()))
                            {
                                right.Renewable = true;
                                right.RenewableSchedule = new RenewableSchedule();
                                right.RenewableSchedule.RenewableType = FunctionFactory.StringToEnum<EnumRenewableType>(dr["ARRenewableTypeName"].ToString());
                                right.RenewableSchedule.NumberInterval = FunctionFactory.NullToZero(dr["numberInterval"]);
                                right.RenewableSchedule.DayNumber = FunctionFactory.NullToZero(dr["dayNumber"]);
                                right.RenewableSchedule.RenewTime = FunctionFactory.NullToEmpty(dr["renewTime"]);
                            }
                            // Safe from duplicates, because this branch runs only when ContainsKey
                            // returned false.
                            rightsDict.Add(right.ID, right);
                        }
                    }
                    // Reached only when every row is read without error. If a row fails, the
                    // exception leaves before Close.
                    dr.Close();
                }
            }
            catch (BusinessException exp)
            {
                // A BusinessException raised inside the try, for example by a FunctionFactory
                // helper, is passed to CreateBusinessException rather than being wrapped as
                // KeyNotFound.
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                // Parse failures, cast failures and database errors all surface under the same
                // KeyNotFound code, with the original exception kept as the inner exception.
                throw new BusinessException((int)BusinessExceptionType.KeyNotFound, Messages.GetMessageByKey((int)BusinessExceptionType.KeyNotFound), ex);
            }
            return rightsDict;
        }

        /// <summary>
        /// Sends the new start and end dates of every right to one procedure as a single XML
        /// document. An empty list still serializes and still makes the call.
        /// </summary>
        public void UpdateRenewAccessRights(string connectString, List<AccessRight> rights)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);              
                List<RenewAccessRight> renewRights = new List<RenewAccessRight>();
                RenewAccessRight renew;
                foreach (AccessRight right in rights)
                {
                    renew = new RenewAccessRight();
                    // When NEWID is -1, 1000000000 is subtracted from ID before it is sent. For
                    // example, ID 1000000042 goes out as 42, while any other NEWID keeps the ID as
                    // it is.
                    renew.AccessRightID = (right.NEWID == -1) ? right.ID - 1000000000 : right.ID;
                    renew.StartDateTime = right.StartDate;
                    renew.EndDateTime = right.EndDate;
                    renewRights.Add(renew);
                }
                // The whole batch goes in one parameter, so all rights reach the procedure in a
                // single round trip.
                string renewXML = SerializationHelper.SerializeToXml(renewRights);
                parameters.Add(new SqlParameter("@renewAccessRights", renewXML));
                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateRenewAccessRights", System.Data.CommandType.StoredProcedure, parameters);
                
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                // Any non-business failure, including a serialization error, is reported as
                // RenewAccessRightFaild.
                throw new BusinessException((int)RenewKeyExceptionType.RenewAccessRightFaild, Messages.GetMessageByKey((int)RenewKeyExceptionType.RenewAccessRightFaild), ex);
            }  
        }

        /// <summary>
        /// Returns the database server's UTC time. If the procedure yields null or an empty value,
        /// it returns this machine's DateTime.UtcNow instead.
        /// </summary>
        public DateTime GetUTCDateTimeInServer(string connectString)
        {
            // This is the fallback, taken before the call. A result that is null, or DBNull (whose
            // ToString is ""), leaves it in place.
            DateTime result = DateTime.UtcNow;
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                var obj = DBHelper.updateExecuteScalar(connectString, "DormeniaX_GetUTCDateTime", System.Data.CommandType.StoredProcedure, parameters);
                if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                {
                    // This is an unboxing cast, so the scalar must already be a DateTime. Any
                    // other type fails and becomes GetUTCDatetimeFaild.
                    result = (DateTime)obj;
                }
                return result;
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)RenewKeyExceptionType.GetUTCDatetimeFaild, Messages.GetMessageByKey((int)RenewKeyExceptionType.GetUTCDatetimeFaild), ex);
            }
        }

        /// <summary>
        /// Updates the IP encoder status.
        /// </summary>
        public void UpdateIPEncoderStatus(string connectString, string pendingIps, string offlineIps, string macAddresses)
        {
            // The three status values are sent as single strings. Their layout is left to the
            // procedure and is not checked here.
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                parameters.Add(new SqlParameter("@PendingIps", pendingIps));
                parameters.Add(new SqlParameter("@OfflineIps", offlineIps));
                parameters.Add(new SqlParameter("@MacAddresses", macAddresses));
                DBHelper.updateExecuteCommand(connectString, "usp_UpdateIPEncoderStatus", System.Data.CommandType.StoredProcedure, parameters);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                // Unlike most methods here, this one uses a fixed English message instead of a
                // Messages lookup.
                throw new BusinessException((int)EncoderExceptionType.FailedToUpdateIPEncoderStatus, "Failed to update IP encoder's status.", ex);
            }
        }

        /// <summary>
        /// Records whether the USB encoder on the given host and MAC address is online. The bool is
        /// sent as a typed parameter.
        /// </summary>
        public void UpdateUsbEncoderStatus(string connectString, string hostname, bool isOnline, string macAddress)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                parameters.Add(new SqlParameter("@Hostname", hostname));
                parameters.Add(new SqlParameter("@IsOnline", isOnline));
                parameters.Add(new SqlParameter("@MacAddress", macAddress));
                DBHelper.updateExecuteCommand(connectString, "DormeniaX_UpdateUsbEncoderStatus", System.Data.CommandType.StoredProcedure, parameters);

            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)EncoderExceptionType.FailedToUpdateUsbEncoderStatus, "Failed to update usb encoder's status.", ex);
            }
        }

        /// <summary>
        /// Passes the user ID and the two flags to the login-transactions procedure.
        /// </summary>
        public void UpdateLoggedInStatus(string connectString, int userId, bool islogin,bool start)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                parameters.Add(new SqlParameter("@UserId", userId));
                parameters.Add(new SqlParameter("@IsLogIn", islogin));
                parameters.Add(new SqlParameter("@IsOnlineTime", start));
                DBHelper.updateExecuteCommand(connectString, "DormeniaXConnect_LoginTransactions", System.Data.CommandType.StoredProcedure, parameters);
            }catch(Exception exp){
                // Any exception, business or not, is rethrown with its own type. Callers get no
                // BusinessException wrapping from this method.
                throw exp;
            }
        }

        /// <summary>
        /// Sends the key type and system name, and returns the server time plus the delete, renew
        /// and update flags through the four ref arguments.
        /// </summary>
        public void GetUserKeyStatusInfo(string connectString, string keyType, byte[] keySysName, ref bool isDeleteKey, ref bool isRenewKey, ref bool isUpdateKey, ref DateTime serverTime)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                parameters.Add(new SqlParameter("@keyType", keyType));
                parameters.Add(new SqlParameter("@keySysName", keySysName));
                // Each output parameter starts with the caller's current ref value. If no row
                // comes back, those same values are parsed and returned unchanged.
                SqlParameter serverTimeParameter = new SqlParameter("@serverTime",serverTime);
               serverTimeParameter.Direction=System.Data.ParameterDirection.Output;
                parameters.Add(serverTimeParameter);
               SqlParameter isDeleteKeyParameter = new SqlParameter("@isDeleteKey", isDeleteKey);
               isDeleteKeyParameter.Direction=System.Data.ParameterDirection.Output;
                parameters.Add(isDeleteKeyParameter);
               SqlParameter isRenewKeyParameter = new SqlParameter("@isRenewKey", isRenewKey);
               isRenewKeyParameter.Direction=System.Data.ParameterDirection.Output;
                parameters.Add(isRenewKeyParameter);
               SqlParameter isUpdateKeyParameter = new SqlParameter("@isUpdateKey", isUpdateKey);
               isUpdateKeyParameter.Direction=System.Data.ParameterDirection.Output;
                parameters.Add(isUpdateKeyParameter);
                // GarvaRix brings back rows, not Output parameters: the procedure also returns the
                // four values as a row, which gives the parameters their values.
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, "usp_GetUserKeyStatusInfo", System.Data.CommandType.StoredProcedure, parameters);
                // Only the first row is used. Any further rows are ignored.
                if (reader != null && reader.Read())
                {
                    serverTimeParameter.Value = reader["serverTime"];
                    isDeleteKeyParameter.Value = reader["isDeleteKey"];
                    isRenewKeyParameter.Value = reader["isRenewKey"];
                    isUpdateKeyParameter.Value = reader["isUpdateKey"];
                }
                // Each value is read back through ToString and Parse. A DBNull column becomes ""
                // and makes Parse throw. Because the ref arguments are assigned one at a time, a
                // failure on a later flag leaves the earlier ones already updated.
                serverTime = DateTime.Parse(serverTimeParameter.Value.ToString());
                isDeleteKey = bool.Parse(isDeleteKeyParameter.Value.ToString());
                isRenewKey = bool.Parse(isRenewKeyParameter.Value.ToString());
                isUpdateKey = bool.Parse(isUpdateKeyParameter.Value.ToString());
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                // Parse failures here are reported under the same GetUTCDatetimeFaild code that
                // GetUTCDateTimeInServer uses.
                throw new BusinessException((int)RenewKeyExceptionType.GetUTCDatetimeFaild, Messages.GetMessageByKey((int)RenewKeyExceptionType.GetUTCDatetimeFaild), ex);
            }
        }

        /// <summary>
        /// Stores what was read from a user key: type, system name, battery byte, version, station,
        /// programmer and the access logs as one string.
        /// </summary>
        public void DownloadUserKeyStatusInfoToDB(string connectString, string keyType, byte[] keySysName, byte keyBatteryStatus, string keyVersion, int stationId, int programmerId, string accesslogs)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);
                parameters.Add(new SqlParameter("@keyType", keyType));
                parameters.Add(new SqlParameter("@keySysName", keySysName));
                parameters.Add(new SqlParameter("@keyBatteryStatus", keyBatteryStatus));
                parameters.Add(new SqlParameter("@keyVersion", keyVersion));
                parameters.Add(new SqlParameter("@stationid", stationId));
                parameters.Add(new SqlParameter("@programmerid", programmerId));
                parameters.Add(new SqlParameter("@accessLogs", accesslogs));
                DBHelper.updateExecuteCommand(connectString, "usp_DownloadUserKeyInfoToDB", System.Data.CommandType.StoredProcedure, parameters);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)UserKeyCMDExceptionType.DownloadUserKeyInfoToDBFaild, Messages.GetMessageByKey((int)UserKeyCMDExceptionType.DownloadUserKeyInfoToDBFaild), ex);
            }
        }

        /// <summary>
        /// Splits the rights by EntityStatus into two comma-terminated ID lists and sends both in
        /// one call.
        /// </summary>
        public void UpdateEditedAccessRights(string connectString, List<AccessRight> rights)
        {
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errCodeParam);                
                string deletedRightIds = string.Empty;
                string normalRightIds = string.Empty;
                // For example, IDs 5 (Added), 7 (Deleted) and 9 (Added) give "5,9," for added and
                // "7," for deleted. Rights in any other status are left out of both lists.
                foreach (AccessRight right in rights)
                {
                    if (right.EntityStatus == EnumEntityStatus.Added)
                        normalRightIds += right.ID.ToString() + ",";
                    else if (right.EntityStatus == EnumEntityStatus.Deleted)
                        deletedRightIds += right.ID.ToString() + ",";
                }
                // Both lists are always sent. An empty input, or no matching rights, passes empty
                // strings.
                parameters.Add(new SqlParameter("@deletedRightIds", deletedRightIds));
                parameters.Add(new SqlParameter("@addedRightIds", normalRightIds));
                DBHelper.updateExecuteCommand(connectString, "usp_ACUpdateEditedARStatus", System.Data.CommandType.StoredProcedure, parameters);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)UserKeyCMDExceptionType.UpdateEditedAccessRightsFaild, Messages.GetMessageByKey((int)UserKeyCMDExceptionType.UpdateEditedAccessRightsFaild), ex);
            }
        }


        /// <summary>
        /// Registers a device as online together with its programmer and optional client and user,
        /// and returns through recordID the ID the procedure yields as a scalar.
        /// </summary>
        public void UpdateDeviceOnlineStatus(string connectString, int deviceID, byte deviceType, byte programmerType, string programmerName, long progId, ref int recordID, int ClientId = 0, int userID = 0)
        {
            SqlParameter errCodeParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(errCodeParam);
                parames.Add(new SqlParameter("@deviceID", deviceID));
                parames.Add(new SqlParameter("@deviceType", deviceType));
                parames.Add(new SqlParameter("@programmerType", programmerType));
                parames.Add(new SqlParameter("@programmerName", programmerName));

                // ClientId and userID default to 0 when the caller leaves them out, and that 0 is
                // sent to the procedure.
                parames.Add(new SqlParameter("@ClientId", ClientId));
                parames.Add(new SqlParameter("@UserId", userID));
                parames.Add(new SqlParameter("@programmerId", progId));

                object result = DBHelper.updateExecuteScalar(connectString, "DormeniaX_UpdateDeviceOnlineStatus", CommandType.StoredProcedure, parames);

                // Convert.ToInt32 turns a null result into 0. A DBNull result throws, and that is
                // reported as UpdateDeviceOnlineStatusFaild.
                recordID = Convert.ToInt32(result);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DeviceExceptionType.UpdateDeviceOnlineStatusFaild, Messages.GetMessageByKey((int)DeviceExceptionType.UpdateDeviceOnlineStatusFaild), ex);
            }
        }

        /// <summary>
        /// Sends no error parameter and reports nothing. Any exception is caught and dropped, so
        /// the caller cannot tell whether the write happened.
        /// </summary>
        public void writeUpdateProgId(string connectString, long programmerId, int userID)
        {
            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(new SqlParameter("@UserId", userID));
                parames.Add(new SqlParameter("@ProgId", programmerId));
                DBHelper.updateExecuteCommand(connectString, "DormeniaX_tempProgInfo", CommandType.StoredProcedure, parames);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Like writeUpdateProgId, this write discards any exception, so a failure leaves no trace
        /// for the caller.
        /// </summary>
        public void writeLogFileException(string connectString, int userId, int ClientId)
        {
            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(new SqlParameter("@UserId", userId));
                parames.Add(new SqlParameter("@ClientId", ClientId));
                DBHelper.updateExecuteCommand(connectString, "iams_connectLogFailMsg", CommandType.StoredProcedure, parames);
            }
            catch (Exception)
            {

            }
        }

        //Judge the progId's existence
        public bool CheckProgId(string connectString, long progId)
        {
            bool hasIn = false;//Assume this progId isn't inserted
            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(new SqlParameter("@ProgId", progId));
                // Reads every returned row, but a single row is enough to make the result true.
                var reader = DBHelper.updateExecuteDataReader(connectString, "DormeniaX_CheckProgIdExistence", CommandType.StoredProcedure, parames);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        hasIn = true;//Yeah, the progId was already existed 
                    }
                }
            }
            catch (Exception)
            {
            }

            // A database error is swallowed and also returns false, so "not present" and "could
            // not check" look the same to the caller.
            return hasIn;

        }

        /// <summary>
        /// Marks the record from UpdateDeviceOnlineStatus as offline. Failures use the same
        /// UpdateDeviceOnlineStatusFaild code as the online call.
        /// </summary>
        public void UpdateDeviceOfflineStatus(string connectString, int recordID)
        {
            SqlParameter errCodeParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(errCodeParam);
                parames.Add(new SqlParameter("@ID", recordID));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_UpdateDeviceOfflineStatus", CommandType.StoredProcedure, parames);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DeviceExceptionType.UpdateDeviceOnlineStatusFaild, Messages.GetMessageByKey((int)DeviceExceptionType.UpdateDeviceOnlineStatusFaild), ex);
            }
        }

        /// <summary>
        /// Here the lock's system name is passed as a string. The methods that take key system
        /// names use byte arrays.
        /// </summary>
        public void SetLockInitFailed(string connectString, string InitializedLockSysname, int UserId, int ClientId)
        {
            SqlParameter errCodeParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(errCodeParam);
                parames.Add(new SqlParameter("@InitializedLockSysname", InitializedLockSysname));
                parames.Add(new SqlParameter("@ClientId", ClientId));
                parames.Add(new SqlParameter("@UserId", UserId));

                DBHelper.updateExecuteCommand(connectString, "SetLockInitFailed", CommandType.StoredProcedure, parames);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DeviceExceptionType.SetLockInitFailedFaild, Messages.GetMessageByKey((int)DeviceExceptionType.SetLockInitFailedFaild), ex);
            }
        }

        /// <summary>
        /// Sends the key type and system name without an error parameter. Failures are still
        /// mapped, to UpdateDeviceOnlineStatusFaild.
        /// </summary>
        public void UpdateKeyLastSeen(string connectString, string keyType, byte[] keySysName)
        {
            try
            {
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(new SqlParameter("@keyType", keyType));
                parames.Add(new SqlParameter("@keySystemName", keySysName));
                DBHelper.updateExecuteCommand(connectString, "UpdateTransferAndUserkeyLastSeen", CommandType.StoredProcedure, parames);
            }
            catch (BusinessException exp)
            {
                throw FunctionFactory.CreateBusinessException(exp);
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DeviceExceptionType.UpdateDeviceOnlineStatusFaild, Messages.GetMessageByKey((int)DeviceExceptionType.UpdateDeviceOnlineStatusFaild), ex);
            }
        }

        /// <summary>
        /// Get KeyGroup By Account
        /// </summary>
        public List<KeyGroup> GetKeyGroups(string connectString, int accountID, string session)
        {
            // Holds the department from the latest lookup and is overwritten for each row.
            Department department = null;
            List<KeyGroup> list = new List<KeyGroup>();
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(errCodeParam);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The reader runs on a connection this method owns, and the using block
                    // disposes that connection once the error code has been checked.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getKeygroups", System.Data.CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        KeyGroup keygroup = new KeyGroup();
                        keygroup.ID = FunctionFactory.NullToZero(reader["id"]);
                        keygroup.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        keygroup.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        keygroup.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        keygroup.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        keygroup.DepartID = FunctionFactory.NullToZero(reader["deptId"]);
                        // Makes one department lookup per key group, so N groups mean N extra
                        // calls even when several groups share a department. If a lookup returns
                        // null, the group's department names stay unset.
                        department = GetDepartmentDetail(connectString, accountID, session, keygroup.DepartID);
                        if (department != null)
                        {
                            keygroup.DepartNameLang1 = FunctionFactory.NullToEmpty(department.NameLang1);
                            keygroup.DepartNameLang2 = FunctionFactory.NullToEmpty(department.NameLang2);
                        }

                        list.Add(keygroup);
                    }
                    // Close must come before the error code is read, because SqlClient fills
                    // output parameters only after the data reader is closed.
                    reader.Close();
                    // The procedure's error code goes to FunctionFactory.GetBusinessException. If
                    // Value is null, int.Parse fails and the failure is reported as
                    // GetKeyGroupFailed.
                    FunctionFactory.GetBusinessException(int.Parse(errCodeParam.Value.ToString()));
                }
            }
            catch (BusinessException exp)
            {
                // A BusinessException from the error-code check or from GetDepartmentDetail is
                // rethrown as it is, without going through CreateBusinessException.
                throw exp;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DepartmentExceptionType.GetKeyGroupFailed, Messages.GetMessageByKey((int)DepartmentExceptionType.GetKeyGroupFailed), ex);
            }
            return list;
        }

        /// <summary>
        /// Same procedure and mapping as GetKeyGroups, but without the per-group department lookup.
        /// DepartNameLang1 and DepartNameLang2 are left unset.
        /// </summary>
        public List<KeyGroup> GetKeyGroupsWithoutDepts(string connectString, int accountID, string session)
        {
            List<KeyGroup> list = new List<KeyGroup>();
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(errCodeParam);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getKeygroups", System.Data.CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        KeyGroup keygroup = new KeyGroup();
                        keygroup.ID = FunctionFactory.NullToZero(reader["id"]);
                        keygroup.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        keygroup.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        keygroup.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        keygroup.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        keygroup.DepartID = FunctionFactory.NullToZero(reader["deptId"]);

                        list.Add(keygroup);
                    }
                    reader.Close();
                    // As in GetKeyGroups, this comes after Close so that the output error code has
                    // been filled in.
                    FunctionFactory.GetBusinessException(int.Parse(errCodeParam.Value.ToString()));
                }
            }
            catch (BusinessException exp)
            {
                throw exp;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DepartmentExceptionType.GetKeyGroupFailed, Messages.GetMessageByKey((int)DepartmentExceptionType.GetKeyGroupFailed), ex);
            }
            return list;
        }

        /// <summary>
        /// Lists the groups of one department through a different procedure. Only ID and the two
        /// names are read.
        /// </summary>
        public List<KeyGroup> GetKeyGroupsInDepartment(string connectString, int departID)
        {
            List<KeyGroup> list = new List<KeyGroup>();
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@deptid", departID));
                parameters.Add(errCodeParam);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getKeygroupsInDept", System.Data.CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        KeyGroup keygroup = new KeyGroup();
                        keygroup.ID = FunctionFactory.NullToZero(reader["id"]);
                        keygroup.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        keygroup.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        // DepartID comes from the argument, not from a column, so every group
                        // returned carries the department that was asked for.
                        keygroup.DepartID = departID;

                        list.Add(keygroup);
                    }
                    reader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errCodeParam.Value.ToString()));
                }
            }
            catch (BusinessException exp)
            {
                throw exp;
            }
            catch (Exception ex)
            {
                // Non-business failures here are reported as LockExceptionType.GetLockGroupFailed,
                // not under a department code.
                throw new BusinessException((int)LockExceptionType.GetLockGroupFailed, Messages.GetMessageByKey((int)LockExceptionType.GetLockGroupFailed), ex);
            }
            return list;
        }

        /// <summary>
        /// Returns a KeyGroup for one ID. When the procedure yields no row, the empty object
        /// created here comes back with its default values.
        /// </summary>
        public KeyGroup GetKeyGroupDetail(string connectString, int accountID, string session, int keyGroupID)
        {
            KeyGroup keyGroup = new KeyGroup();
            SqlParameter errCodeParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@keygroupid", keyGroupID));
                parameters.Add(errCodeParam);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getKeygroupInfo", System.Data.CommandType.StoredProcedure, parameters);
                    // Only the first row is read. CUserID, SessionID and ID come from the
                    // arguments, not from columns.
                    if (reader.Read())
                    {
                        keyGroup.CUserID = accountID;
                        keyGroup.SessionID = session;
                        keyGroup.ID = keyGroupID;

                        keyGroup.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        keyGroup.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        // Name takes NameLang1 unless it is empty. For example, NameLang1 "" and
                        // NameLang2 "B" give Name "B", and if both are empty Name is "".
                        keyGroup.Name = keyGroup.NameLang1 != string.Empty ? keyGroup.NameLang1 : keyGroup.NameLang2;
                        keyGroup.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        keyGroup.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        keyGroup.DepartID = FunctionFactory.NullToZero(reader["deptId"]);
                    }
                    reader.Close();
                    // The error code is read only after Close, for the same output-parameter
                    // reason as in GetKeyGroups.
                    FunctionFactory.GetBusinessException(int.Parse(errCodeParam.Value.ToString()));
                }
            }
            catch (BusinessException exp)
            {
                throw exp;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)DepartmentExceptionType.GetKeyGroupFailed, Messages.GetMessageByKey((int)DepartmentExceptionType.GetKeyGroupFailed), ex);
            }
            return keyGroup;
        }
    }
}
