/*
 * Wraps stored procedures that record key, lock and transfer-key changes and read back locks,
 * system passwords, system settings, key details, pending flags, black-listed locks and key access
 * rights. The methods build a fresh SqlParameter list, most of them starting with the parameter
 * from CreateErrorParameter. They hand that list and a procedure name to
 * DBHelper.updateExecuteCommand for writes and yes-or-no checks, or to
 * DBHelper.updateExecuteDataReader for reads. Readers are walked row by row into entity objects or
 * dictionaries and closed before returning. Most failures leave as BusinessException: an existing
 * one goes through FunctionFactory.CreateBusinessException, and any other exception is wrapped
 * with a numbered message from Messages. Two access-right getters are thin wrappers that only
 * choose the procedure name handed to GetKeyAccessRights.
 */
namespace Dormenia.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Dormenia.Common;
    using Dormenia.Common.Entities;
    using Dormenia.Common.Enums;
    using System.Xml.Serialization;

    public partial class CommandsManager
    {
        /// <summary>
        /// Marks a deleted key's status through DormeniaX_ACUpdateKeyAfterDelete, recording the
        /// station and programmer that made the change; nothing is returned, so a failure shows
        /// only as a BusinessException.
        /// </summary>
        public void UpdateKeysStatusAfterDelete(string connectString, string keyType, byte[] keySystemName, int stationID, int programmerID)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                // A byte[] value makes SqlParameter infer VarBinary, so the key system name
                // reaches the procedure as raw bytes, not as text.
                paramList.Add(new SqlParameter("@keySystemName", keySystemName));
                paramList.Add(new SqlParameter("@keyType", keyType));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                // With CommandType.StoredProcedure the parameters are bound by name, not by their
                // order in the list, so each name here must match the one the procedure declares.
                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateKeyAfterDelete", CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                // An error that is already a BusinessException is re-created through
                // FunctionFactory.CreateBusinessException instead of being wrapped a second time.
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                // Any other failure becomes BusinessException 1005, using the message stored under
                // that key, and keeps the original exception as the inner exception.
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), ex);
            }
        }
        /// <summary>
        /// Updates a lock's status after a delete was sent to a transfer key, finding the lock by
        /// its system name bytes and recording the station and programmer.
        /// </summary>
        public void UpdateLockStatusAfterDeleteSendToTransKey(string connectString, byte[] lockSystemName, int stationID, int programmerID)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@lockSystemName", lockSystemName));
                paramList.Add(new SqlParameter("@stationID", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateLockAfterDeleteSendToTransKey", CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                // Code 1034 is shared with the two send-to-transfer-key updates below, so the
                // message alone does not tell which of these three calls failed.
                throw new BusinessException(1034, Messages.GetMessageByKey(1034), ex);
            }
        }
        /// <summary>
        /// Records black-list changes after a send to a transfer key: the affected keys arrive
        /// together as one string, while the lock and the transfer key are each a single byte
        /// array.
        /// </summary>
        public void UpdateBlackListAfterSendToTransKey(string connectString, string keySysNames, byte[] lockSystemName, int stationID, int programmerID, byte[] transKeySysName)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                // keySysNames is a string, so it is sent as NVarChar text, unlike the byte[]
                // system names beside it, which go as VarBinary.
                paramList.Add(new SqlParameter("@keySysNames", keySysNames));
                // This procedure's parameter is @lockSysName, not the @lockSystemName used by the
                // lock updates, so the two names are not interchangeable between procedures.
                paramList.Add(new SqlParameter("@lockSysName", lockSystemName));
                paramList.Add(new SqlParameter("@stationID", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));
                // The transfer key that carried the change is sent as @tkeySysName, last in the
                // list; its position does not matter because binding is by name.
                paramList.Add(new SqlParameter("@tkeySysName", transKeySysName));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateBlackListAfterSendToTransKey", CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1034, Messages.GetMessageByKey(1034), ex);
            }
        }

        /// <summary>
        /// Updates a newly initialized lock's status after it was sent to a transfer key, finding
        /// the lock by its system name bytes.
        /// </summary>
        public void UpdateLockStatusAfterNewLockSendToTranskey(string connectString, byte[] lockSystemName, int stationID, int programmerID)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@lockSystemName", lockSystemName));
                paramList.Add(new SqlParameter("@stationID", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateLockAfterNewSendToTransKey", CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1034, Messages.GetMessageByKey(1034), ex);
            }
        }

        public void UpdateLockStatusAfterNewLockSendToTranskeyById(string connectString, int LockId, int stationID, int programmerID)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@lockInitId", LockId));
                paramList.Add(new SqlParameter("@stationID", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateLockAfterNewSendToTransKeyById", CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1034, Messages.GetMessageByKey(1034), ex);
            }
        }

        /// <summary>
        /// Reads the first row of usp_getLatestInitializedLock into a new Lock. When the reader is
        /// null or yields no row, the Lock is still returned, holding only what its constructor
        /// set, never null.
        /// </summary>
        public Lock GetLatestInitializedLock(string connectString)
        {
            Lock lockObj = new Lock();

            try
            {
                // The list passed is empty, so not even the error parameter is sent; a failure can
                // show only as an exception.
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, 
                    "usp_getLatestInitializedLock", CommandType.StoredProcedure, new List<SqlParameter>());
                if (reader != null)
                {
                    if (reader.Read())
                    {
                        // The two language names go through NullToEmpty, but systemName and
                        // systemCode are cast straight to byte[]; a database NULL in either throws
                        // InvalidCastException, which the catch below turns into BusinessException
                        // 1044.
                        lockObj.NameLang1 = FunctionFactory.NullToEmpty(reader["namelang1"]);
                        lockObj.NameLang2 = FunctionFactory.NullToEmpty(reader["namelang2"]);
                        lockObj.SystemName = (byte[])reader["systemName"];
                        lockObj.SystemCode = (byte[])reader["systemCode"];
                    }
                    reader.Close();
                }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return lockObj;
        }

        /// <summary>
        /// Update User Key Access Logs to database after upload user key.
        /// </summary>
        /// <param name="connectString">Connection String of database.</param>
        /// <param name="keySysName">keySysName.</param>
        /// <param name="stationId">Station id.</param>
        /// <param name="programmerId">Programmer id.</param>
        /// <param name="strKeyLogs">User key logs.</param>
        public void UpdateUserKeyAccessLogs(string connectString,
            byte[] keySysName, int stationId, long programmerId, string strKeyLogs)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@keySystemName", keySysName));
                paramList.Add(new SqlParameter("@stationid", stationId));
                // programmerId is a long here, so the parameter is inferred as BigInt, while most
                // other updates in this class send an int.
                paramList.Add(new SqlParameter("@programmerid", programmerId));
                // The key's whole set of access logs travels as a single string in @accessLogs.
                paramList.Add(new SqlParameter("@accessLogs", strKeyLogs));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACDownloadUserKeyAccessLogs",
                    CommandType.StoredProcedure, paramList);
                // The log line is written only after the procedure call returned without throwing.
                Logger.Write("Updated UpdateUserKeyAccessLogs");
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1080,
                    Messages.GetMessageByKey(1080), ex);
            }
        }


        /// <summary>
        /// Update key battery status and key version
        /// </summary>
        /// <param name="connectString">Connection String of database.</param>
        /// <param name="keyType">Key type</param>
        /// <param name="keySysName">Key system name of key.</param>
        /// <param name="keyBatteryStatus">key battery status.</param>
        /// <param name="keyVersion">key version.</param>
        public void UpdateKeyBatteryStatusAndVersion(string connectString, string keyType,
            byte[] keySysName, byte keyBatteryStatus, string keyVersion)
        {
            // Unlike the other updates, this one sends no error parameter and no station or
            // programmer id; only the key type, system name, battery byte and version go out.
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@keyType", keyType));
                paramList.Add(new SqlParameter("@keySysName", keySysName));
                // A byte value is inferred as TinyInt, so the battery status can only be 0 through
                // 255.
                paramList.Add(new SqlParameter("@keyBatteryStatus", keyBatteryStatus));
                paramList.Add(new SqlParameter("@keyVersion", keyVersion));
                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateBatteryAndVersion",
                    CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1084,
                    Messages.GetMessageByKey(1084), ex);
            }
        }
        /// <summary>
        /// Get system password from database.
        /// </summary>
        public byte[] GetSystemPasswordNew(string connectString, int ClientId)
        {
            // When the reader is null or returns no row, this freshly allocated 16-byte array is
            // what the caller receives.
            byte[] password = new byte[16];
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@ClientId", ClientId));
                // Only @ClientId is sent, and no error parameter is checked afterwards, so success
                // means simply that the call did not throw.
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, "DormeniaX_ACConnectDB", CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    if (reader.Read())
                    {
                        // A DBNull in this column throws InvalidCastException, which the catch
                        // below rethrows unchanged.
                        password = (byte[])reader["systempassword"];
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors leave this method as they are, not wrapped in a BusinessException with a
                // numbered message.
                throw ex;
            }
            return password;
        }
        /// <summary>
        /// Get system password from database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="hostNameOrCpuID">Host name of current machine or cpu id of current machine.</param>
        /// <param name="macAddrOrHddID">Mac address of current machine or disk id of current machine.</param>
        /// <param name="isCheckCpuID">Check host name is cpu id or not.</param>
        /// <returns>System password of database.</returns>
        public byte[] GetSystemPassword(string connectString, string hostNameOrCpuID, string macAddrOrHddID, bool isCheckCpuID)
        {
            byte[] password = new byte[16];
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                // isCheckCpuID picks which pair of machine identifiers the procedure matches: CPU
                // id with disk id, or host name with MAC address. The two strings keep the same
                // positions in both cases; only the parameter names change.
                if (isCheckCpuID)
                {
                    paramList.Add(new SqlParameter("@cpuID", hostNameOrCpuID));
                    paramList.Add(new SqlParameter("@hddID", macAddrOrHddID));
                }
                else
                {
                    paramList.Add(new SqlParameter("@hostname", hostNameOrCpuID));
                    paramList.Add(new SqlParameter("@macAddress", macAddrOrHddID));
                }
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, "usp_ACConnectDB", CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    if (reader.Read())
                    {
                        password = (byte[])reader["systemPassword"];
                        // GarvaRix brings the return value back as the row's errorindex column.
                        spError.Value = reader["errorindex"];
                    }
                    reader.Close();
                }
                // The error is checked only after the reader is closed, so a password read before
                // an error code of 1 is still thrown away. When no row is returned, no error index
                // comes back either, and the station counts as refused (error flag 1).
                if (uint.Parse((spError.Value ?? 1).ToString()) == 1)
                {
                    // This plain Exception is caught by the general catch below and rethrown
                    // unchanged, so callers see this message rather than a numbered
                    // BusinessException.
                    throw new Exception("Failed to get system password from database. This station could be invalid for the database, or this station was not registered or pc configuration was changed.");
                }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return password;
        }
        /// <summary>
        /// Get system password.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="sessionId">Session id.</param>
        /// <param name="accountId">User account id.</param>
        /// <returns>System password of database.</returns>
        public byte[] GetSystemPassword(string connectString, string sessionId, int accountId)
        {
            byte[] password = new byte[16];
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                // No machine identifiers are sent here; the account id and the session string
                // decide whether the password is returned.
                paramList.Add(new SqlParameter("@accountid", accountId));
                paramList.Add(new SqlParameter("@session", sessionId));
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString,
                    "usp_getSystemPassword", CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    if (reader.Read())
                    {
                        password = (byte[])reader["systempassword"];
                    }
                    reader.Close();
                }
                // Only a value of exactly 1 rejects the session; any other number lets the method
                // return the password read above, or the blank 16-byte array when no row came
                // back.
                if (uint.Parse(spError.Value.ToString()) == 1)
                {
                    // Like the station overload, this Exception leaves through the general catch
                    // below unwrapped.
                    throw new Exception("Failed to get system password from database. This session is invalid or current session is log off.");
                }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return password;
        }
        /// <summary>
        /// Get all system settings except for system password.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="hostNameOrCpuID">Host name of current machine or cpu id of current machine.</param>
        /// <param name="macAddrOrHddID">Mac address of current machine or disk id of current machine.</param>
        /// <param name="isCheckCpuID">Check host name is cpu id or not.</param>
        /// <returns>System settings.</returns>
        public Dictionary<string, string> GetSystemSettings(string connectString,
            string hostNameOrCpuID, string macAddrOrHddID, bool isCheckCpuID)
        {
            SqlParameter spError = CreateErrorParameter();
            // Keyed by each row's trimmed name column; a name that appears twice makes
            // Dictionary.Add throw ArgumentException, which the general catch rethrows.
            Dictionary<string, string> settings = new Dictionary<string, string>();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                // Same choice of identifier pair as in GetSystemPassword: CPU and disk ids, or
                // host name and MAC address.
                if (isCheckCpuID)
                {
                    paramList.Add(new SqlParameter("@cpuID", hostNameOrCpuID));
                    paramList.Add(new SqlParameter("@hddID", macAddrOrHddID));
                }
                else
                {
                    paramList.Add(new SqlParameter("@hostname", hostNameOrCpuID));
                    paramList.Add(new SqlParameter("@macAddress", macAddrOrHddID));
                }
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, "usp_GetSystemSettings", 
                    CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // Both name and value are trimmed, so surrounding white space in the
                        // stored settings never reaches the dictionary keys or values.
                        string strName = reader["name"].ToString().Trim();
                        string strValue = reader["value"].ToString().Trim();
                        // Each row carries its own error index and overwrites the previous one, so
                        // the value checked after the loop is the last row's.
                        if (reader["errorindex"] != null)
                            spError.Value = reader["errorindex"].ToString().Trim();
                        settings.Add(strName, strValue);
                    }
                    reader.Close();
                }
                // This runs even when no rows came back. In that case no error index came back
                // either, and the station counts as refused (error flag 1).
                if (uint.Parse((spError.Value ?? 1).ToString()) == 1)
                {
                    // As in GetSystemPassword, this Exception leaves through the general catch
                    // unwrapped, not as a numbered BusinessException.
                    throw new Exception("Failed to get system password from database. This station could be invalid for the database, or this station was not registered or pc configuration was changed.");
                }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // On success the dictionary holds one entry per setting row returned.
            return settings;
        }

        /// <summary>
        /// Get key detail information.
        /// This operation be used to verify key, before download key.
        /// </summary>
        /// <param name="connectString">Connection String of database.</param>
        /// <param name="keyType">Key type, this value is "TKEY" or "PKEY" or "UKEY".</param>
        /// <param name="systemName">System name of key.</param>
        /// <returns>Key detail information.</returns>
        public KeyInformation GetKeyDetailInfo(string connectString, string keyType, byte[] systemName)
        {
            // Enum.Parse runs before the try block and is case-sensitive, so a keyType that names
            // no EnumKeyType member throws ArgumentException straight to the caller instead of
            // BusinessException 1081.
            KeyInformation keyInfo = new KeyInformation((EnumKeyType)Enum.Parse(typeof(EnumKeyType), keyType), systemName, null);
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@keyType", keyType));
                paramList.Add(new SqlParameter("@keySysName", systemName));
                paramList.Add(spError);
                // The error parameter is added last here, after the key fields; order does not
                // matter because binding is by name.
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, "DormeniaX_GetKeyDetailInfo",
                    CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    // Only the first row is read; when none comes back, the KeyInformation is
                    // returned without any of the fields below being set.
                    if (reader.Read())
                    {
                        //For Transfer key
                        if (keyType == "PKEY")
                        {
                            keyInfo.KeyID = FunctionFactory.NullToZero(reader["TransferKeyId"]);
                            // DateTime.Parse uses the current culture on the column's text; a NULL
                            // date reads as an empty string and throws FormatException, which
                            // surfaces as BusinessException 1081.
                            keyInfo.CDate = DateTime.Parse(reader["CreatedDate"].ToString());
                            keyInfo.NameLang1 = FunctionFactory.NullToEmpty(reader["TransferKeyName"]);
                            keyInfo.KeyGroupNameLang1 = FunctionFactory.NullToEmpty(reader["keyGroupNameLang1"]);
                            keyInfo.KeyGroupNameLang2 = FunctionFactory.NullToEmpty(reader["keyGroupNameLang2"]);
                            keyInfo.KeySysCode = (byte[])reader["SystemCode"];
                            // Nine or more columns also carry user name and serial number, and
                            // exactly ten add the firmware version. For example, nine columns give
                            // name and serial but no firmware; eight or fewer leave all three as
                            // constructed.
                            if (reader.FieldCount >= 9)
                            {
                                keyInfo.UserName = FunctionFactory.NullToEmpty(reader["UserName"]);
                                keyInfo.SerialNumber = FunctionFactory.NullToEmpty(reader["KeySerialNumer"]);
                            }
                            if (reader.FieldCount == 10)
                            {
                                keyInfo.KeyFirmVersion = FunctionFactory.NullToEmpty(reader["firmwareversion"]);
                            }
                            keyInfo.KeyBatteryStatus = FunctionFactory.NullToZero(reader["batteryStatus"]);
                        }
                        else //For denied and normal key
                        {
                            keyInfo.KeyID = FunctionFactory.NullToZero(reader["Userkeyid"]);
                            keyInfo.CDate = DateTime.Parse(reader["createddate"].ToString());
                            keyInfo.NameLang1 = FunctionFactory.NullToEmpty(reader["Userkeyname"]);
                            keyInfo.KeySysCode = (byte[])reader["Systemcode"];
                            // The user-key branch has no user name column, so only the serial
                            // number depends on the nine-column check.
                            if (reader.FieldCount >= 9)
                            {
                                keyInfo.SerialNumber = FunctionFactory.NullToEmpty(reader["Userserialnumber"]);
                            }
                            if (reader.FieldCount == 10)
                            {
                                keyInfo.KeyFirmVersion = FunctionFactory.NullToEmpty(reader["firmwareversion"]);
                            }
                            keyInfo.KeyBatteryStatus = FunctionFactory.NullToZero(reader["batterystatus"]);
                        }
                    }
                    reader.Close();
                }
            }
            catch (BusinessException ex)
            {
                // A BusinessException is rethrown directly here instead of going through
                // CreateBusinessException, as the other methods do.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1081, Messages.GetMessageByKey(1081), ex);
            }
            return keyInfo;
        }
        /// <summary>
        /// Update transfer key events to database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Transfer key system name.</param>
        /// <param name="stationId">Station id.</param>
        /// <param name="programmerId">Programmer id.</param>
        /// <param name="strEvents">Transfer key events.</param>
        public void UpdateTransferKeyEvents(string connectString, byte[] keySysName, 
            int stationId, int programmerId, string strEvents)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@keySystemName", keySysName));
                paramList.Add(new SqlParameter("@stationid", stationId));
                paramList.Add(new SqlParameter("@programmerid", programmerId));
                // All events read from the transfer key travel as one string in @transkeyEvents;
                // programmerId is an int here, whereas UpdateTransferKeyLogs takes a long.
                paramList.Add(new SqlParameter("@transkeyEvents", strEvents));
                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACDownloadTransKeyEvents",
                    CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                // Code 1082 is used only by this method, so it marks a failed event upload apart
                // from a failed log upload (1083).
                throw new BusinessException(1082,
                    Messages.GetMessageByKey(1082), ex);
            }
        }
        /// <summary>
        /// Update transfer key logs to database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Transfer key system name.</param>
        /// <param name="stationId">Station id.</param>
        /// <param name="programmerId">Programmer id.</param>
        /// <param name="xmlTransferKeyLogs">Transfer key logs.</param>
        public void UpdateTransferKeyLogs(string connectString, byte[] keySysName, int stationId, 
            long programmerId, string xmlTransferKeyLogs)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@keySystemName", keySysName));
                paramList.Add(new SqlParameter("@stationid", stationId));
                paramList.Add(new SqlParameter("@programmerid", programmerId));
                // This method and UpdateUserKeyAccessLogs both send their log text as @accessLogs,
                // but to different procedures.
                paramList.Add(new SqlParameter("@accessLogs", xmlTransferKeyLogs));
                spError.Value = DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACDownloadTransKeyAccessLogs",
                    CommandType.StoredProcedure, paramList);
                // The log line is written only after the procedure call returned without throwing.
                Logger.Write("Updated UpdateTransferKeyLogs");
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1083,
                    Messages.GetMessageByKey(1083), ex);
            }
        }

        /// <summary>
        /// Check whether key is pending for deleting or not.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keyType">Key Type.</param>
        /// <param name="keySysName">Key system name.</param>
        /// <returns>True: key will be deleted, false: key will not be deleted.</returns>
        public bool IsPendingDeleteKey(string connectString, string keyType, byte[] keySysName)
        {
            // Starts false, so any result other than the text "1" leaves the key reported as not
            // pending deletion.
            bool boolRes = false;
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                // Named @errorIndex, the return value GarvaRix sends back (as IsPendingRenewableKey).
                SqlParameter spReturn = CreateErrorParameter();
                // With the direction set to ReturnValue, the parameter carries the procedure's
                // RETURN code rather than an output value; -1 is only its starting content.
                spReturn.Value = -1;
                spReturn.Direction = ParameterDirection.ReturnValue;
                paramList.Add(new SqlParameter("@keyType", keyType));
                paramList.Add(new SqlParameter("@keySysName", keySysName));
                paramList.Add(spReturn);
                // updateExecuteCommand returns the procedure's return value as text, which replaces
                // spReturn.Value.
                spReturn.Value = DBHelper.updateExecuteCommand(connectString, "DormeniaX_IsPendingDeleteKey",
                    CommandType.StoredProcedure, paramList);
                // For example, a return code of 1 comes back as "1" and gives true, while 0 gives
                // false.
                if (spReturn.Value != "err")
                    boolRes = spReturn.Value.ToString() == "1";
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                // Code 1085 is shared with IsPendingRenewableKey.
                throw new BusinessException(1085, Messages.GetMessageByKey(1085), ex);
            }
            return boolRes;
        }

        /// <summary>
        /// Check whether a key is pending for renew or not.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Key system name.</param>
        /// <returns>True: key will be renewed, false: key will not be renewed.</returns>
        public bool IsPendingRenewableKey(string connectString, byte[] keySysName)
        {
            // Starts false; only a result of "1" turns it true.
            bool boolRes = false;
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                SqlParameter spReturn = CreateErrorParameter();
                spReturn.Value = -1;
                spReturn.Direction = ParameterDirection.ReturnValue;
                paramList.Add(new SqlParameter("@keySysName", keySysName));
                paramList.Add(spReturn);
                // Only the key system name and the return-value parameter are sent; there is no
                // key type, unlike IsPendingDeleteKey.
                spReturn.Value = DBHelper.updateExecuteCommand(connectString,
                    "DormeniaX_ACIsKeyPendingRenew", CommandType.StoredProcedure, paramList);
                // The text "err" and an empty string both return false at once; "0" and "1" map to
                // false and true, and any other text falls through with boolRes still false. For
                // example, a return of 2 gives false.
                if (spReturn.Value.ToString() != "err")
                {
                    if (spReturn.Value.ToString() != "")
                    {
                        if (spReturn.Value.ToString() == "0")
                        {
                            boolRes = false;
                        }
                        else if (spReturn.Value.ToString() == "1")
                        {
                            boolRes = true;
                        }
                    }
                    else { return false; }
                }
                else { return false; }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1085,
                    Messages.GetMessageByKey(1085), ex);
            }
            return boolRes;
        }
        /// <summary>
        /// Gets all black list locks.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <returns>All black list locks.</returns>
        public Dictionary<string, BlackLock> GetBlackListLocks(string connectString)
        {
            // Keyed by the hex form of each lock's system name, because a byte[] key would compare
            // by reference and never match the bytes of a later row.
            Dictionary<string, BlackLock> blackLocks = new Dictionary<string, BlackLock>();

            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();

                // The empty list means the command runs with no parameters at all.
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString,
                    Commands.GetBlackListLocksCommand, CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // A lock seen before only gains another key name; because lookup is by the
                        // hex key, rows for one lock need not be adjacent.
                        if (blackLocks.ContainsKey(FunctionFactory.ToHexString((byte[])reader["locksysName"])))
                        {
                            if (reader["keysysName"] != null && !reader.IsDBNull(0))
                            {
                                blackLocks[FunctionFactory.ToHexString((byte[])reader["locksysName"])].KeySysNameList.Add((byte[])reader["keysysName"]);
                            }
                        }
                        else
                        {
                            BlackLock blackLock = new BlackLock();
                            blackLock.LockSysName = (byte[])reader["locksysName"];
                            blackLock.LockSysCode = (byte[])reader["locksysCode"];
                            blackLock.KeySysNameList = new List<byte[]>();
                            // The first row of each lock adds its key name with no null check, so
                            // a DBNull there throws InvalidCastException and the whole call ends
                            // as BusinessException 1086.
                            blackLock.KeySysNameList.Add((byte[])reader["keysysName"]);
                            blackLocks.Add(FunctionFactory.ToHexString(blackLock.LockSysName), blackLock);
                            // reduce size
                            if (blackLocks.Count == 500)
                            {
                                // The loop stops as soon as the 500th distinct lock is added, so
                                // later rows, including further keys for that lock or for earlier
                                // ones, are never read.
                                break;
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1086, Messages.GetMessageByKey(1086), ex);
            }

            // Empty when the reader is null or returns no rows.
            return blackLocks;
        }
        /// <summary>
        /// Get key renew access rights from database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Key system name.</param>
        /// <returns>Access right list of key.</returns>
        public Dictionary<int, AccessRight> GetKeyRenewAccessRightsForIP(string connectString, byte[] keySysName)
        {
            // Same reader as GetKeyRenewAccessRights, pointed at the
            // usp_ACGetRenewAccessRightsForIP procedure instead.
            return this.GetKeyAccessRights(connectString, keySysName, "usp_ACGetRenewAccessRightsForIP");
        }
        /// <summary>
        /// Get key renew access rights from database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Key system name.</param>
        /// <returns>Access right list of key.</returns>
        public Dictionary<int, AccessRight> GetKeyRenewAccessRights(string connectString, byte[] keySysName)
        {
            return this.GetKeyAccessRights(connectString, keySysName, "DormeniaX_ACGetRenewAccessRights");
        }

        /// <summary>
        /// Get key updated access rights from database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Key system name.</param>
        /// <returns>Updated access right list of key.</returns>
        public Dictionary<int, AccessRight> GetKeyUpdatedAccessRights(string connectString, byte[] keySysName)
        {
            // Routes to GetKeyAccessRightsForNormalKey, a different reader from the one the two
            // renew methods use.
            return this.GetKeyAccessRightsForNormalKey(connectString, keySysName, "DormeniaX_AccessRightsForNormalKey");
        }

        /// <summary>
        /// Get key access rights from database.
        /// </summary>
        /// <param name="connectString">Connection string of database.</param>
        /// <param name="keySysName">Key system name.</param>
        /// <param name="spName">Command text.</param>
        /// <returns>Key access rights.</returns>
        public Dictionary<int, AccessRight> GetKeyAccessRights(string connectString,
            byte[] keySysName, string spName)
        {
            SqlParameter spError = CreateErrorParameter();
            // Keyed by AccessRightId; each id gets one entry, and further rows for it only add
            // daily slots.
            Dictionary<int, AccessRight> accessRights = new Dictionary<int, AccessRight>();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(spError);
                paramList.Add(new SqlParameter("@keySysName", keySysName));
                // Placeholder only: the dictionary is empty on the first row, so that row always
                // takes the else branch and replaces this object before any slot is set.
                AccessRight accessRight = new AccessRight();
                DataTableReader reader = DBHelper.updateExecuteDataReader(connectString, spName,
                    CommandType.StoredProcedure, paramList);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        int ID = int.Parse(reader["AccessRightId"].ToString());
                        // Extra slots go to accessRight, the object for the most recently seen new
                        // id, not to accessRights[ID], so rows of one access right must come
                        // consecutively. For example, ids 7, 7, 9: the first 7 creates right 7,
                        // the second adds a slot to it, and 9 starts a new right.
                        if (accessRights.ContainsKey(ID))
                        {
                            if (reader["dailytype"] != null && !reader.IsDBNull(0))
                            {
                                EnumDailySlotType dailyType = (EnumDailySlotType)reader["dailyType"];
                                string startTime = reader["startTime"].ToString();
                                string endTime = reader["endTime"].ToString();
                                this.SetDailySlot(ref accessRight, dailyType, startTime, endTime);
                            }
                        }
                        else
                        {
                            accessRight = new AccessRight();
                            accessRight.ID = int.Parse(reader["AccessRightId"].ToString());
                            accessRight.LockID = int.Parse(reader["lockId"].ToString());
                            accessRight.LockGroupID = int.Parse(reader["lockgroupID"].ToString());
                            accessRight.LockSystemName = FunctionFactory.NullToByteArr(reader["lockSystemName"]);
                            accessRight.LockSystemCode = FunctionFactory.NullToByteArr(reader["lockSystemCode"]);
                            accessRight.LockGroupSystemName = FunctionFactory.NullToByteArr(reader["lockGroupSystemName"]);
                            accessRight.LockGroupSystemCode = FunctionFactory.NullToByteArr(reader["lockGroupSystemCode"]);
                            accessRight.StartDate = reader["startDateTime"].ToString();
                            accessRight.EndDate = reader["endDateTime"].ToString();
                            // The text "temporary" gives Temporary and "permenent" gives
                            // Permanent; any other value, including a NULL column read as an empty
                            // string, gives Weekly.
                            accessRight.ScheduleType = (reader["scheduleType"].ToString() == "temporary") ?
                                EnumScheduleType.Temporary : (reader["scheduleType"].ToString() == "permenent") ?
                                EnumScheduleType.Permanent : EnumScheduleType.Weekly;
                            // Only weekly rights take a slot from their first row; later rows for
                            // the same id can add slots through the branch above whatever their
                            // schedule type.
                            if (accessRight.ScheduleType == EnumScheduleType.Weekly)
                            {
                                EnumDailySlotType dailyType = (EnumDailySlotType)reader["dailyType"];
                                this.SetDailySlot(ref accessRight, dailyType, reader["startTime"].ToString(), reader["endTime"].ToString());
                            }
                            //When Downloading Updated key this need to get status from db which is only for DownloadUserKey
                            if (spName == "usp_ACGetUpdatedKeyAccessRights")
                            {
                                accessRight.EntityStatus = int.Parse(reader["statusId"].ToString()) == 1 ?
                                    EnumEntityStatus.Added : EnumEntityStatus.Deleted;
                            }
                            else
                            {
                                accessRight.EntityStatus = EnumEntityStatus.Added;
                            }
                            // A NULL renewable type reads as an empty string, so only rights with
                            // a type name get a RenewableSchedule; the rest are returned without
                            // one.
                            if (!string.IsNullOrEmpty(reader["ARRenewableTypeName"].ToString()))
                            {
                                accessRight.Renewable = true;
                                accessRight.RenewableSchedule = new RenewableSchedule();

                                accessRight.RenewableSchedule.RenewableType = FunctionFactory.StringToEnum<EnumRenewableType>(reader["ARRenewableTypeName"].ToString());
                                accessRight.RenewableSchedule.NumberInterval = FunctionFactory.NullToZero(reader["numberInterval"]);
                                accessRight.RenewableSchedule.DayNumber = FunctionFactory.NullToZero(reader["dayNumber"]);
                                accessRight.RenewableSchedule.RenewTime = FunctionFactory.NullToEmpty(reader["renewTime"]);
                            }
                            // Entries are added only here, on the first row of each id, so the
                            // ContainsKey branch above never adds a second entry for the same id.
                            accessRights.Add(accessRight.ID, accessRight);
                        }
                    }
                    reader.Close();
                }
            }
            catch (BusinessException ex)
            {
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                // Any failure while parsing ids or casting columns, such as int.Parse on a NULL
                // AccessRightId, ends here as BusinessException 1077.
                throw new BusinessException(1077,
                    Messages.GetMessageByKey(1077), ex);
            }
            // Empty when the reader is null or returns no rows.
            return accessRights;
        }
    }
}
