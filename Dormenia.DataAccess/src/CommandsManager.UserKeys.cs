/*
 * Loads, creates, changes, deletes and checks user keys for the partial CommandsManager. Each
 * method builds a SqlParameter list, runs a stored procedure (or, once, a SQL text) through
 * DBHelper and maps the rows into UserKey or UserKeyToAssetType objects. It then parses the
 * status-code parameter and hands it to FunctionFactory.GetBusinessException. In most methods any
 * other exception is wrapped in a BusinessException with a fixed message number, so callers mostly
 * deal with one exception type. Creating, activating and modifying a key share a second stage: the
 * access rights get 00:00 end times rewritten, are serialized and stored, and keys whose type
 * matches the English cgsPlusKey text also get a status update. Keyword search first loads the
 * key-to-asset-type links for the account and session, then attaches the matching links to each
 * key it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Dormenia.Common;
using System.Data.SqlClient;
using Dormenia.Common.Entities;

namespace Dormenia.DataAccess
{
    /// <summary>
    /// Represents a collection of dormenia functions
    /// </summary>
    public partial class CommandsManager
    { 
        #region UserKey Methods

        /// <summary>
        /// get user key detail information
        /// </summary>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">session id</param>
        /// <param name="keyID">key id</param>
        /// <returns>UserKey object</returns> 
        public UserKey GetUserKeyDetail(string connectString, int accountID, string sessionID, int keyID)
        {
            // spError carries the procedure's status code. Its Value is read only after the reader
            // below has been closed, parsed with Int32.Parse and passed to
            // FunctionFactory.GetBusinessException.
            SqlParameter spError = CreateErrorParameter();
            // The key is created before the query runs, so when the procedure returns no row the
            // method returns this blank UserKey, not null. In that case AccountID, SessionID and
            // UserKeyID keep their defaults as well.
            UserKey key = new UserKey();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", accountID));
                param.Add(new SqlParameter("@session", sessionID));
                param.Add(new SqlParameter("@keyid", keyID));
                param.Add(spError);
                using (SqlConnection conn = new SqlConnection(connectString))
                {

                    // Only the first row is consumed; any further rows from usp_getUserKeyInfo are
                    // ignored.
                    SqlDataReader dr = DBHelper.ExecuteDataReader(conn, "usp_getUserKeyInfo", CommandType.StoredProcedure, param);
                    if (dr.Read())
                    {
                        // The identifying fields are copied from the method arguments, not read
                        // from the row.
                        key.AccountID = accountID;
                        key.SessionID = sessionID;
                        key.UserKeyID = keyID;
                        // Columns are looked up by name, so these names must match the result set
                        // of usp_getUserKeyInfo. A missing column makes the reader's indexer
                        // throw, and that ends up as BusinessException 1006 below.
                        key.NameLang1 = FunctionFactory.NullToEmpty(dr["nameLang1"]);
                        key.NameLang2 = FunctionFactory.NullToEmpty(dr["nameLang2"]);
                        key.DescLang1 = FunctionFactory.NullToEmpty(dr["descLang1"]);
                        key.DescLang2 = FunctionFactory.NullToEmpty(dr["descLang2"]);
                        key.LocLang1 = FunctionFactory.NullToEmpty(dr["locLang1"]);
                        key.LocLang2 = FunctionFactory.NullToEmpty(dr["locLang2"]);
                        key.UserKeySerialNumber = FunctionFactory.NullToEmpty(dr["serialnumber"]);
                        key.UserKeyGroupID = FunctionFactory.NullToZero(dr["keygroupid"]);
                        // asset type information
                        key.AssetTypeId = FunctionFactory.NullToEmpty(dr["AssetTypeId"]);
                        key.OprArea = FunctionFactory.NullToZero(dr["OprArea"]);
                        key.DepartmentID = FunctionFactory.NullToZero(dr["DeptId"]);
                    }
                    // The reader must be closed before spError is read. In ADO.NET, output and
                    // return-value parameters of a command that returns rows are only filled once
                    // its reader is closed, so reading earlier would find no status code.
                    dr.Close();
                    // check if return business expection
                    FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
                } //end of using
            }
            catch (BusinessException ex)
            {
                // BusinessExceptions, including one raised for the status code just above, are
                // rethrown as they are; only other failures are wrapped below.
                throw ex;
            }
            catch (Exception exception)
            {
                // Any other failure, such as a connection error, a missing column or an unparsable
                // status code, becomes BusinessException 1006 with the original exception kept as
                // inner exception.
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), exception);
            }
            return key;
        }

        /// <summary>
        /// Insert a new key
        /// </summary>
        /// <param name="key">Property for key</param>
        /// <returns> </returns>
        public void InsertNewKey(string connectString, UserKey key, ref int newKeyId, ref byte[] keySystemName, ref byte[] keySystemCode, ref string arIdString)
        {
            try
            {
                // newKeyUserId stays 0 when the key has no KeyUser, so @keyuserid is then sent as
                // 0.
                int newKeyUserId = 0;
                if (key.KeyUser != null)
                {
                    // A UserID below 1 means the key user is not stored yet. It is inserted first
                    // and the new ID is written back onto key.KeyUser, so the caller's object
                    // carries the ID as well as the parameter.
                    if (key.KeyUser.UserID < 1)
                    {
                        InsertNewKeyUser(connectString, key.KeyUser, ref newKeyUserId);
                        key.KeyUser.UserID = newKeyUserId;
                    }
                    else
                    {
                        // An existing key user is reused by its ID without another insert.
                        newKeyUserId = key.KeyUser.UserID;
                    }
                }
                

                List<SqlParameter> param = new List<SqlParameter>();
                // SqlClient binds stored-procedure parameters by name, so these names must match
                // usp_createkey; their order in the list does not matter.
                param.Add(new SqlParameter("@accountid", key.AccountID));
                param.Add(new SqlParameter("@session", key.SessionID));
                param.Add(new SqlParameter("@namelang1", key.NameLang1));
                param.Add(new SqlParameter("@namelang2", key.NameLang2));
                param.Add(new SqlParameter("@descLang1", key.DescLang1));
                param.Add(new SqlParameter("@descLang2", key.DescLang2));
                param.Add(new SqlParameter("@locLang1", key.LocLang1));
                param.Add(new SqlParameter("@locLang2", key.LocLang2));
                param.Add(new SqlParameter("@serialnumber", key.UserKeySerialNumber));
                param.Add(new SqlParameter("@keygroupId", key.UserKeyGroupID));
                param.Add(new SqlParameter("@keyuserid", newKeyUserId));
                param.Add(new SqlParameter("@KeyType", key.UserKeyType));
                // Asset type IDs are joined into one comma-separated string. For example, types
                // with IDs 3, 7 and 9 give "3,7,9". A null or empty list gives "", which is still
                // sent as @AssetTypeIds.
                StringBuilder sbAssetType = new StringBuilder();

                if (key.UserKeyAssetTypes != null)
                {
                    foreach (UserKeyToAssetType assetType in key.UserKeyAssetTypes)
                    {
                        // A comma goes before every element except the first, which is detected by
                        // the builder still being empty.
                        if (!string.IsNullOrEmpty(sbAssetType.ToString()))
                        {
                            sbAssetType.Append(",");
                        }
                        sbAssetType.Append(assetType.AssetTypeId);
                    }                    
                }
                param.Add(new SqlParameter("@AssetTypeIds", sbAssetType.ToString()));
                param.Add(new SqlParameter("@OprArea", key.OprArea));
                param.Add(new SqlParameter("@VendorName", key.VendorName));
                // @keyid is an Int output preset to 0; after the call it holds the ID that
                // InsertNewKey passes back through newKeyId.
                SqlParameter paramKeyId = new SqlParameter("@keyid",SqlDbType.Int);
                paramKeyId.Direction = ParameterDirection.Output;
                paramKeyId.Value = 0;
                param.Add(paramKeyId);
                // The two binary outputs are declared with fixed sizes of 5 and 16 bytes, and
                // SqlClient uses these sizes for the values it receives.
                SqlParameter paramKeySystemName = new SqlParameter("@keySystemName", SqlDbType.Binary,5);
                paramKeySystemName.Direction = ParameterDirection.Output;
                param.Add(paramKeySystemName);
                SqlParameter paramKeySystemCode = new SqlParameter("@keySystemCode", SqlDbType.Binary, 16);
                paramKeySystemCode.Direction = ParameterDirection.Output;
                param.Add(paramKeySystemCode);
                // This method builds its status parameter as the procedure's return value instead
                // of calling CreateErrorParameter.
                SqlParameter spError = new SqlParameter("@returnvalue",SqlDbType.Int);
                spError.Direction = ParameterDirection.ReturnValue;
                param.Add(spError);
                // ExecuteCommand gets the connection string rather than an open reader, so the
                // output and return values can be read right after it.
                DBHelper.ExecuteCommand(connectString, "usp_createkey", CommandType.StoredProcedure, param);
                // The status code is checked before any output is used, so a failing code stops
                // the method before a ref argument is changed or an access right is written.
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
                // A DBNull output turns into "" under ToString, so newKeyId then keeps whatever
                // value the caller passed in; otherwise the text is parsed back to an int.
                if (!string.IsNullOrEmpty(paramKeyId.Value.ToString())) newKeyId = Int32.Parse(paramKeyId.Value.ToString());
                // The byte arrays are replaced only when the procedure returned a value; otherwise
                // the caller's arrays stay as they were.
                if (paramKeySystemName.Value != null && paramKeySystemName.Value != System.DBNull.Value) keySystemName = (byte[])paramKeySystemName.Value;
                if (paramKeySystemCode.Value != null && paramKeySystemCode.Value != System.DBNull.Value) keySystemCode = (byte[])paramKeySystemCode.Value;
                // Access rights are stored only when the list has entries and a positive key ID
                // came back, because they are linked to that ID.
                if (key.AccessRightList != null && key.AccessRightList.Count > 0 && newKeyId > 0)
                {
                    // change 00:00 end times to 24:00
                    ChangAccessRightEndTimeSlots(key.AccessRightList);
                    // Serialize
                    string accessRightString = SerializationHelper.Serialize(key.AccessRightList);

                    // The end-time rewrite above changes the caller's list in place before
                    // serialization, so both the stored string and key.AccessRightList show 24:00.
                    // arIdString goes by ref, and whatever InsertNewAccessRight leaves in it is
                    // used by the status update and returned to the caller.
                    InsertNewAccessRight(connectString, key.AccountID, key.SessionID, accessRightString, newKeyId, ref arIdString);
                    // TA32,TA30
                    if (key.UserKeyType.Equals(Messages.GetMessageByKey("English", "cgsPlusKey")))
                    {
                        // The status update runs only when UserKeyType equals the English text of
                        // message cgsPlusKey. It reuses the access-right ID string produced by the
                        // insert just before it.
                        UpdateAccessRightStatus(connectString, key.AccountID, key.SessionID, newKeyId, arIdString);
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Failures other than BusinessException are reported as 1002, whether they happen
                // in the key-user insert, the key insert or the access-right stage.
                throw new BusinessException(1002, Messages.GetMessageByKey(1002), exception);
            }
        }

        /// <summary>
        /// Activate access rights
        /// </summary>
        /// <param name="key">Property for key</param>
        /// <returns> </returns>
        public void ActivateAccessRights(string connectString, UserKey key)
        {
            try
            {
                
                // Nothing is written when the key has no access rights. This method calls no
                // key-record procedure; it runs only the access-right stage, with the key
                // identified by key.ID.
                if (key.AccessRightList != null && key.AccessRightList.Count > 0)
                {
                    ChangAccessRightEndTimeSlots(key.AccessRightList);
                    string arString = SerializationHelper.Serialize(key.AccessRightList);
                    // arIdString starts empty and is passed by ref, so the value
                    // InsertNewAccessRight leaves there can feed UpdateAccessRightStatus.
                    string arIdString = string.Empty;
                    InsertNewAccessRight(connectString, key.AccountID, key.SessionID, arString, key.ID, ref arIdString);
                    // TA32,TA30
                    if (key.UserKeyType.Equals(Messages.GetMessageByKey("English", "cgsPlusKey")))
                    {
                        // Same rule as in InsertNewKey: the status update runs only for keys whose
                        // type equals the English cgsPlusKey text.
                        UpdateAccessRightStatus(connectString, key.AccountID, key.SessionID, key.ID, arIdString);
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Other failures use 1002, the same number as InsertNewKey.
                throw new BusinessException(1002, Messages.GetMessageByKey(1002), exception);
            }
        }

        /// <summary>
        /// change 00:00 end times to 24:00 in all daily slots of the access rights
        /// </summary>
        /// <param name="arList"></param>
        private void ChangAccessRightEndTimeSlots(AccessRights arList)
        {
            // A null or empty list is a no-op, so callers may pass AccessRightList without
            // checking it first.
            if (arList == null || arList.Count == 0) return;
            // For each right, all ten slot lists are visited: Everyday, Weekdays, Weekends and the
            // seven single days. Rights whose DailySlots is null are skipped.
            foreach (AccessRight ar in arList)
            {
                if (ar.DailySlots == null) continue; 
                ChangEndTimeSlots(ar.DailySlots.Everyday);
                ChangEndTimeSlots(ar.DailySlots.Weekdays);
                ChangEndTimeSlots(ar.DailySlots.Weekends);
                ChangEndTimeSlots(ar.DailySlots.Monday);
                ChangEndTimeSlots(ar.DailySlots.Tuesday);
                ChangEndTimeSlots(ar.DailySlots.Wednesday);
                ChangEndTimeSlots(ar.DailySlots.Thursday);
                ChangEndTimeSlots(ar.DailySlots.Friday);
                ChangEndTimeSlots(ar.DailySlots.Saturday);
                ChangEndTimeSlots(ar.DailySlots.Sunday);
            }
        }

        /// <summary>
        /// change 00:00 end times to 24:00
        /// </summary>
        /// <param name="slotList"></param>
        private void ChangEndTimeSlots(List<Slot> slotList)
        {
            // A null or empty slot list is a no-op, so days without slots need no special handling
            // by the caller.
            if (slotList == null || slotList.Count == 0) return;
            foreach (Slot slot in slotList)
            {
                // Only the exact text "00:00" is rewritten, so a slot from 18:00 to 00:00 becomes
                // 18:00 to 24:00, while "0:00" or "00:00:00" stay unchanged. A slot whose EndTime
                // is null makes Equals throw, and the calling public method wraps that as a
                // BusinessException.
                if (slot.EndTime.Equals("00:00")) slot.EndTime = "24:00";
            }
        }

        /// <summary>
        /// Edit key
        /// </summary>
        /// <param name="key">Property for key</param>
        /// <returns> </returns>
        public void ModifyKey(string connectString, UserKey key, ref string arIdString)
        {

            // spError receives the status code of usp_updateKey and is checked as soon as the
            // command returns.
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", key.AccountID));
                // The key record is identified by key.UserKeyID here, while the access-right calls
                // further down pass key.ID.
                param.Add(new SqlParameter("@keyid", key.UserKeyID));
                param.Add(new SqlParameter("@session", key.SessionID));
                param.Add(new SqlParameter("@namelang1", key.NameLang1));
                param.Add(new SqlParameter("@namelang2", key.NameLang2));
                param.Add(new SqlParameter("@descLang1", key.DescLang1));
                param.Add(new SqlParameter("@descLang2", key.DescLang2));
                param.Add(new SqlParameter("@locLang1", key.LocLang1));
                param.Add(new SqlParameter("@locLang2", key.LocLang2));
                param.Add(new SqlParameter("@serialnumber", key.UserKeySerialNumber));
                param.Add(new SqlParameter("@keygroupId", key.UserKeyGroupID));
                param.Add(new SqlParameter("@keyType", key.UserKeyType));
                // Asset type IDs are joined exactly as in InsertNewKey: for example, 3 and 7 give
                // "3,7", and no types give "".
                StringBuilder sbAssetType = new StringBuilder();

                if (key.UserKeyAssetTypes != null)
                {
                    foreach (UserKeyToAssetType assetType in key.UserKeyAssetTypes)
                    {
                        if (!string.IsNullOrEmpty(sbAssetType.ToString()))
                        {
                            sbAssetType.Append(",");
                        }
                        sbAssetType.Append(assetType.AssetTypeId);
                    }
                }
                param.Add(new SqlParameter("@AssetTypeIds", sbAssetType.ToString()));
                param.Add(new SqlParameter("@OprArea", key.OprArea));
                // The department is taken from key.KeyUser.DepartID, so ModifyKey expects KeyUser
                // to be set. A null KeyUser throws here and surfaces as BusinessException 1005.
                param.Add(new SqlParameter("@deptId", key.KeyUser.DepartID));
                param.Add(new SqlParameter("@VendorName", key.VendorName));
                param.Add(spError);
                // No reader is involved, so the status parameter can be read directly after this
                // call.
                DBHelper.ExecuteCommand(connectString, "usp_updateKey", CommandType.StoredProcedure, param);
                // check if return business expection
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
                // When the key carries no access rights, this method makes no access-right call,
                // so stored rights are left to whatever usp_updateKey does.
                if (key.AccessRightList != null && key.AccessRightList.Count > 0)
                {
                    // change 00:00 end times to 24:00
                    ChangAccessRightEndTimeSlots(key.AccessRightList);
                    // Serialize
                    string accessRightString = SerializationHelper.Serialize(key.AccessRightList);

                    // Existing rights are written through ModifyKeyAccessRight instead of
                    // InsertNewAccessRight. arIdString is the caller's variable passed by ref, so
                    // the status update and the caller both see the value left in it.
                    ModifyKeyAccessRight(connectString, key.AccountID, key.SessionID, accessRightString, key.ID, ref arIdString);
                    // TA32,TA30
                    if (key.UserKeyType.Equals(Messages.GetMessageByKey("English", "cgsPlusKey")))
                    {
                        // The status update again depends on the type matching the English
                        // cgsPlusKey text and uses key.ID.
                        UpdateAccessRightStatus(connectString, key.AccountID, key.SessionID, key.ID, arIdString);
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Other failures of the update or access-right stage are reported as 1005.
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), exception);
            }
        }

        /// <summary>
        /// delete key
        /// </summary>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">session id</param>
        /// <param name="keyID">key id</param>
        /// <returns></returns>
        public void DeleteKey(string connectString, int accountID, string sessionID, int keyID, bool isKeyReturned,int delReason, string delType)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {

                // All arguments go unchanged to usp_deletekey; isKeyReturned, delReason and
                // delType are not checked here, and their meaning lies with the procedure.
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountId", accountID));
                param.Add(new SqlParameter("@session", sessionID));
                param.Add(new SqlParameter("@keyid", keyID));
                param.Add(new SqlParameter("@isKeyReturned", isKeyReturned));
                param.Add(new SqlParameter("@delReason", delReason));
                param.Add(new SqlParameter("@delType", delType));
                param.Add(spError);
                DBHelper.ExecuteCommand(connectString, "usp_deletekey", CommandType.StoredProcedure, param);
                // check if return business expection
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Failures other than BusinessException become 1003.
                throw new BusinessException(1003, Messages.GetMessageByKey(1003), exception);
            }
        }

        /// <summary>
        /// get free user keys
        /// </summary>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">session id</param>
        /// <returns>UserKey object</returns>
        public List<UserKey> GetFreeUserKeys(string connectString, int accountID, string sessionID)
        {
            SqlParameter spError = CreateErrorParameter();
            List<UserKey> keys = new List<UserKey>();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", accountID));
                param.Add(new SqlParameter("@session", sessionID));
                param.Add(spError);
                using (SqlConnection conn = new SqlConnection(connectString))
                {

                    // Each row becomes a light UserKey with only UserKeyID and the two names
                    // filled in; other fields keep their defaults. An empty result gives an empty
                    // list, not null.
                    SqlDataReader dr = DBHelper.ExecuteDataReader(conn, "usp_getFreeKeys", CommandType.StoredProcedure, param);
                    while (dr.Read())
                    {
                        UserKey key = new UserKey();
                        key.AccountID = accountID;
                        key.SessionID = sessionID;
                        key.UserKeyID = FunctionFactory.NullToZero(dr["id"]);
                        key.NameLang1 = FunctionFactory.NullToEmpty(dr["nameLang1"]);
                        key.NameLang2 = FunctionFactory.NullToEmpty(dr["nameLang2"]);
                        keys.Add(key);
                    }
                    // Closing the reader first lets the status-code parameter be filled before it
                    // is parsed.
                    dr.Close();
                    // check if return business expection
                    FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
                } //end of using
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Other failures are reported as 1006, like the other read methods.
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), exception);
            }
            return keys;
        }

        public int IsActiveUserKey(string connectString, int accountID, string session,int keyId)
        {
            SqlParameter spError = CreateErrorParameter();
            int result = 0;
            try
            {

                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", accountID));
                param.Add(new SqlParameter("@session", session));
                param.Add(new SqlParameter("@keyid", keyId));
                param.Add(spError);
                // ExecuteScalar returns the first column of the first row. A NULL value or no row
                // leaves result at 0.
                object obj= DBHelper.ExecuteScalar(connectString, "usp_GetUserKeyStatus", CommandType.StoredProcedure, param);

                if (obj != null && obj != DBNull.Value)
                {
                    // The direct cast needs the value to come back as a SQL int. Another type,
                    // such as bit or bigint, throws InvalidCastException, which is reported as
                    // 1006.
                    result =(int)obj; 
                }
                // check if return business expection
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), exception);
            }
            return result;
        }

        /// <summary>
        /// Update key status after being initialized
        /// </summary>
        /// <param name="keySystemName">the system name of the key</param>
        /// <param name="stationId">station id</param>
        /// <param name="programmerId">programmer id</param>
        /// <returns> </returns>
        public void UpdateKeyStatus(string connectString, byte[] keySystemName, int stationId,
            int programmerId)
        {
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                // The key is identified only by its system-name bytes together with station and
                // programmer IDs; unlike the other methods, no account or session is sent.
                param.Add(new SqlParameter("@keySystemName", keySystemName));
                param.Add(new SqlParameter("@stationid", stationId));
                param.Add(new SqlParameter("@programmerid", programmerId));
                param.Add(spError);
                DBHelper.ExecuteCommand(connectString, "usp_ACUpdateKeyAfterInit", CommandType.StoredProcedure, param);
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                // Other failures use 1005, the same number as ModifyKey.
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), exception);
            }
        }

        /// <summary>
        /// Check the serial number is exist
        /// </summary>
        /// <param name="connectString">the connect string</param>
        /// <param name="accountID">the account id</param>
        /// <param name="session">the session</param>
        /// <param name="serialNumber">the serial number</param>
        /// <returns> </returns>
        public int CheckKeySerialNumberIsExist(string connectString, int accountID, string session,
            string serialNumber, int chkType, int keyId)
        {
            SqlParameter spError = CreateErrorParameter();
            int exist = 0;
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", accountID));
                param.Add(new SqlParameter("@session", session));
                param.Add(new SqlParameter("@serialnumber", serialNumber));
                param.Add(new SqlParameter("@CheckType", chkType));
                param.Add(new SqlParameter("@keyid", keyId));
                param.Add(spError);
                // chkType and keyId go unchanged to the procedure. The method just returns the
                // scalar it yields, or 0 when that is NULL or missing.
                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckKeySerialNumberExist", CommandType.StoredProcedure, param);

                if (obj != null && obj != DBNull.Value)
                {
                    // As in IsActiveUserKey, the value must arrive as a SQL int for this cast to
                    // succeed; otherwise the method reports 1006.
                    exist = (int)obj;
                }
                // The status code is checked after the scalar has been taken, so a failing code
                // discards the value by throwing.
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), exception);
            }
            return exist;
        }

        public int CheckKeyNameIsExist(string connectString, int accountID, string session,
          string nameLang1, string nameLang2, int keyId)
        {
            SqlParameter spError = CreateErrorParameter();
            int exist = 0;
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", accountID));
                param.Add(new SqlParameter("@session", session));
                param.Add(new SqlParameter("@namelang1", nameLang1));
                param.Add(new SqlParameter("@namelang2", nameLang2));
                param.Add(new SqlParameter("@keyid", keyId));
                param.Add(spError);
                // Both language names and the key ID are sent together. The result follows the
                // same rules as the serial-number check: 0 for NULL or no row, and an int cast
                // otherwise.
                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckKeyNameExist", CommandType.StoredProcedure, param);

                if (obj != null && obj != DBNull.Value)
                {
                    exist = (int)obj;
                }
                FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), exception);
            }
            return exist;
        }


    #endregion

        #region key
        /// <summary>
        /// Get Department Name Path
        /// </summary>
        /// <param name="connectString">the connect string</param>
        /// <param name="orgId">The department Id</param>
        /// <returns>Department Path string</returns>
        public object GetFullOrganizations(string connectString, int orgId)
        {
            SqlParameter spError = CreateErrorParameter();
            object result;
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@deptId", orgId));
                param.Add(spError);
                // This is plain SQL text that calls a scalar database function, with orgId bound
                // through the @deptId parameter rather than pasted into the string.
                string strSql = "SELECT result=dbo.ufn_getParentDepartsByID(@deptId);";
                // The raw scalar is returned as object, so callers receive DBNull when the
                // function yields NULL and must convert it themselves. Only BusinessException is
                // caught here, so other exceptions reach the caller unwrapped.
                result = DBHelper.ExecuteScalar(connectString, strSql, CommandType.Text, param);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            return result;
        }

        #endregion
        #region search key
        /// <summary>
        /// get user keys through keyword searching
        /// </summary>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">session id</param>
        /// <param name="keyword">keyword</param>
        /// <returns>UserKey object</returns>
        public List<UserKey> GetUserKeysByKeyword(string connectString, int accountID, string sessionID,
            string keyword)
        {
            List<UserKey> keys = new List<UserKey>();
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                param.Add(new SqlParameter("@accountid", accountID));
                param.Add(new SqlParameter("@session", sessionID));
                param.Add(new SqlParameter("@keyword", keyword));
                param.Add(spError);
                // Asset-type links for the whole account and session are loaded first, over their
                // own connection, before the keyword reader opens. That method returns null on any
                // failure instead of throwing.
                List<UserKeyToAssetType> keyAssetTypeList = GetUserKeysAssetTypes(connectString, accountID, sessionID);
                using (SqlConnection conn = new SqlConnection(connectString))
                {

                    // Each row of usp_getKeysByKeyword becomes one UserKey.
                    SqlDataReader dr = DBHelper.ExecuteDataReader(conn, "usp_getKeysByKeyword", CommandType.StoredProcedure, param);
                    while (dr.Read())
                    {
                        UserKey key = new UserKey();
                        // A fresh KeyUser is attached so the four name columns of the key's user
                        // have somewhere to go.
                        key.KeyUser = new KeyUser();
                        key.ID = FunctionFactory.NullToZero(dr["ID"]);
                        key.NameLang1 = FunctionFactory.NullToEmpty(dr["nameLang1"]);
                        key.NameLang2 = FunctionFactory.NullToEmpty(dr["nameLang2"]);
                        key.UserKeySerialNumber = FunctionFactory.NullToEmpty(dr["serialnumber"]);
                        key.DescLang1 = FunctionFactory.NullToEmpty(dr["descLang1"]);
                        key.DescLang2 = FunctionFactory.NullToEmpty(dr["descLang2"]);
                        key.UserKeyGroupID = FunctionFactory.NullToZero(dr["keygroupid"]);
                        key.KeyUser.FnameLang1 = FunctionFactory.NullToEmpty(dr["fnameLang1"]);
                        key.KeyUser.LnameLang1 = FunctionFactory.NullToEmpty(dr["lnameLang1"]);
                        key.KeyUser.FnameLang2 = FunctionFactory.NullToEmpty(dr["fnameLang2"]);
                        key.KeyUser.LnameLang2 = FunctionFactory.NullToEmpty(dr["lnameLang2"]);
                        key.SystemCode = (byte[])dr["systemCode"];
                        key.SystemName = (byte[])dr["systemName"];
                        key.FirmVersion = FunctionFactory.NullToEmpty(dr["FirmVersion"]);
                        // KeyGroupName starts as the first-language group name and may be extended
                        // just below.
                        key.KeyGroupName = FunctionFactory.NullToEmpty(dr["kgNameLang1"]);

                        // The second-language group name is appended only when it is present and
                        // non-empty. For example, "A" and "B" give "A / B", while "A" with an
                        // empty second name stays "A".
                        if (dr["kgNameLang2"] != null && dr["kgNameLang2"] != System.DBNull.Value&&!string.IsNullOrEmpty(dr["kgNameLang2"].ToString()))
                        {
                            key.KeyGroupName = key.KeyGroupName + " / " + FunctionFactory.NullToEmpty(dr["kgNameLang2"]);
                        }
                        key.OprArea = FunctionFactory.NullToZero(dr["OprArea"]);
                        key.DepartmentID = FunctionFactory.NullToZero(dr["DeptId"]);

                        string departmentName = FunctionFactory.NullToEmpty(dr["DeptName"]);
                        
                        if (!string.IsNullOrEmpty(departmentName))
                        {
                            key.DepartmentName = departmentName; 
                            if (departmentName.Contains("/"))
                            {
                                // One trailing slash is dropped from the department name. For
                                // example, "North/Depot/" has its last '/' at index 11, which
                                // equals Length − 1, so it becomes "North/Depot". "North/Depot"
                                // keeps its text because its last slash is not at the end, and "/"
                                // alone stays because its index is 0.
                                int  filterIndex = departmentName.LastIndexOf('/');
                                if (filterIndex > 0)
                                {
                                    if (filterIndex == departmentName.Length - 1)
                                    {
                                        key.DepartmentName = departmentName.Substring(0, filterIndex);
                                    }
                                }
                            } 
                        }

                        // An OprArea of 0 always gives an empty area name, whatever the
                        // OperationAreaName column holds.
                        if (key.OprArea == 0)
                        {
                            key.OperationAreaName = string.Empty;
                        }
                        else
                        {
                            key.OperationAreaName = FunctionFactory.NullToEmpty(dr["OperationAreaName"]);
                            // The department is appended in parentheses only when DepartmentName
                            // is set; otherwise the raw OperationAreaName from the row stays.
                            if (!string.IsNullOrEmpty(key.DepartmentName))
                            {
                                // "Northern" and "Southern" are replaced by their localized cbox
                                // texts before the department is appended. For example, "Southern"
                                // with department "Depot" gives the cbox_Southern text followed by
                                // "(Depot)", while "East" gives "East(Depot)".
                                switch (key.OperationAreaName)
                                {
                                    case "Northern":
                                        key.OperationAreaName = Messages.GetMessageByKey("cbox_Northern") + "(" + key.DepartmentName + ")";
                                        break;
                                    case "Southern":
                                        key.OperationAreaName = Messages.GetMessageByKey("cbox_Southern") + "(" + key.DepartmentName + ")";
                                        break;
                                    default:
                                        key.OperationAreaName = key.OperationAreaName + "(" + key.DepartmentName + ")";
                                        break;
                                }
                            }
                        }
                        key.VendorName = FunctionFactory.NullToEmpty(dr["VendorName"]);
                        // Both group names are also kept separately, next to the combined
                        // KeyGroupName built above.
                        key.KeyGroupNameLang1 = FunctionFactory.NullToEmpty(dr["kgNameLang1"]);
                        key.KeyGroupNameLang2 = FunctionFactory.NullToEmpty(dr["kgNameLang2"]);
                        key.UserKeyType = FunctionFactory.NullToEmpty(dr["KeyType"]);
                        
                        // KeyTypeName is set only for the two literal texts "CGS Plus Key" and
                        // "Normal Key"; any other KeyType leaves KeyTypeName at its default.
                        if (key.UserKeyType.Equals("CGS Plus Key"))
                        {
                            key.KeyTypeName =Messages.GetMessageByKey("cgsPlusKey");
                        }
                        else if (key.UserKeyType.Equals("Normal Key"))
                        {
                            key.KeyTypeName = Messages.GetMessageByKey("normalKey");
                        }

                        // If the asset-type load failed, UserKeyAssetTypes stays unset. Otherwise
                        // each key gets a new list holding every link whose KeyId equals key.ID,
                        // so keys without links get an empty list. The whole link list is scanned
                        // once per key.
                        if (keyAssetTypeList != null)
                        {
                            key.UserKeyAssetTypes = new List<UserKeyToAssetType>();
                            foreach (UserKeyToAssetType tempAssetType in keyAssetTypeList)
                            {
                                if (key.ID == tempAssetType.KeyId)
                                {
                                    key.UserKeyAssetTypes.Add(tempAssetType);
                                }
                            }                        
                        }
                        keys.Add(key);
                    }
                    // The reader is closed before the status code is parsed, so the output value
                    // is available.
                    dr.Close();
                    // check if return business expection
                    FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
                } // end of using
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), exception);
            }
            return keys;
        }
        #endregion
        #region get key asset types
        /// <summary>
        /// get keys assetTypes
        /// </summary>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">session id</param>        
        /// <returns>List<UserKeyToAssetType> object</returns>
        public List<UserKeyToAssetType> GetUserKeysAssetTypes(string connectString, int accountID, string sessionID)
        {
            List<UserKeyToAssetType> keys = new List<UserKeyToAssetType>();
            SqlParameter spError = CreateErrorParameter();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();

                param.Add(new SqlParameter("@AccountId", accountID));
                param.Add(new SqlParameter("@Session", sessionID));
                param.Add(spError);
                using (SqlConnection conn = new SqlConnection(connectString))
                {

                    // This reads the key and asset-type pairs for the account and session; a key
                    // with several asset types appears in several rows.
                    SqlDataReader dr = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetUserKeyAssetTypes]",
                        CommandType.StoredProcedure, param);
                    while (dr.Read())
                    {
                        UserKeyToAssetType key = new UserKeyToAssetType();
                        key.KeyId = FunctionFactory.NullToZero(dr["KeyId"]);
                        key.AssetTypeId = FunctionFactory.NullToZero(dr["AssetTypeId"]);
                        key.AssetTypeName = FunctionFactory.NullToEmpty(dr["AssetTypeName"]);
                        keys.Add(key);
                    }
                    dr.Close();
                    // check if return business expection
                    FunctionFactory.GetBusinessException(Int32.Parse(spError.Value.ToString()));
                } // end of using
            }
            catch
            {
                // Any exception, including a BusinessException raised for the status code, is
                // swallowed and signalled by returning null. Callers must therefore check for null
                // rather than catch.
                return null;
            }
            // Without a failure the list is returned even when empty, so empty and failed loads
            // can be told apart.
            return keys;
        }
        #endregion

    }
}
