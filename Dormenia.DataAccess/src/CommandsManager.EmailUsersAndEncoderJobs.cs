/*
 * Wraps stored-procedure calls for email users and groups, and for the bookkeeping of user keys,
 * transfer keys and locks, as one part of the partial CommandsManager class. Every method builds a
 * SqlParameter list that includes a parameter from CreateErrorParameter, runs one procedure
 * through DBHelper, and maps any returned rows onto entity objects. The email methods call
 * DBHelper.ExecuteCommand or ExecuteDataReader, then parse the error parameter's value and hand it
 * to FunctionFactory.GetBusinessException. The key and lock methods use the update-prefixed
 * DBHelper calls and read rows from a DataTableReader. In every method a BusinessException leaves
 * either as it was or through FunctionFactory.CreateBusinessException, any other exception is
 * wrapped in a new BusinessException with a fixed code, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Dormenia.Common.Entities;
using Dormenia.Common;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        #region Email users & groups operation

        /// <summary>
        /// Sends the whole batch of new users and groups as one XML value, so a single procedure
        /// call handles them. The account ID and session string go alongside it. Nothing is
        /// returned, so success means only that no exception escaped.
        /// </summary>
        public void InsertNewEmailUsers(string connectString, SqlXml sqlXml, int accountID, string sessionID)
        {
            // After the procedure runs, this parameter's Value is parsed as an int and passed to
            // FunctionFactory.GetBusinessException. Every email method in this region repeats that
            // pattern.
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                // sqlXml.Value reads the XML text. A null reference, or a SqlXml that is Null,
                // throws here, and the general catch turns that into error 1216.
                paramList.Add(new SqlParameter("@emailUserGroups", sqlXml.Value));
                paramList.Add(invokeErrorParameter);

                DBHelper.ExecuteCommand(connectString, "usp_createEmailUsers", CommandType.StoredProcedure, paramList);
                // If the parameter's Value is null, ToString throws NullReferenceException. If it
                // is DBNull, ToString gives an empty string and int.Parse throws FormatException.
                // Both end up as error 1216 from the general catch, not as a business error.
                FunctionFactory.GetBusinessException(int.Parse(invokeErrorParameter.Value.ToString()));
            }
            catch (BusinessException bex)
            {
                // Business errors, including one raised from the result code just above, reach the
                // caller as the same object rather than being rewrapped as 1216.
                throw bex;
            }
            catch (Exception ex)
            {
                // Any other failure, whether connection, SQL or parsing, becomes code 1216, with
                // the original exception kept as the inner exception. Callers therefore only need
                // to catch BusinessException.
                throw new BusinessException(1216, Messages.GetMessageByKey(1216), ex);
            }
        }

        /// <summary>
        /// Updates one user's names, address and group membership in a single call. user must not
        /// be null: its properties are read while building the list, so a null ends up as error
        /// 1219.
        /// </summary>
        public void ModifyEmailUser(string connectString, int accountID, string sessionID, EmailUser user)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@userId", user.UserId));
                paramList.Add(new SqlParameter("@firstName", user.FirstName));
                paramList.Add(new SqlParameter("@lastName", user.LastName));
                paramList.Add(new SqlParameter("@emailAddress", user.EmailAddress));
                // GroupIds is sent as whatever value the entity holds, and SqlParameter infers the
                // SQL type from its runtime type. A null Value makes ADO.NET leave the parameter
                // out, so the procedure's own default, if it has one, applies.
                paramList.Add(new SqlParameter("@groupIds", user.GroupIds));

                // Stored-procedure parameters are bound by name, so their order in the list does
                // not matter. The error parameter is first here but last in InsertNewEmailUsers.
                DBHelper.ExecuteCommand(connectString, "usp_UpdateEmailUser", CommandType.StoredProcedure, paramList);
                FunctionFactory.GetBusinessException(int.Parse(invokeErrorParameter.Value.ToString()));
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1219, Messages.GetMessageByKey(1219), ex);
            }
        }

        /// <summary>
        /// Deletes several users in one call by flattening their IDs into a comma-separated string.
        /// A null or empty list makes no database call and the method returns quietly.
        /// </summary>
        public void DeleteEmailUsers(string connectString, int accountID, string sessionID, List<EmailUser> users)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {                
                string userIds = string.Empty;

                if (users != null && users.Count > 0)
                {
                    for (int i = 0; i < users.Count; i++)
                    {
                        // The ternary adds a comma after every ID except the last. For example,
                        // IDs 5, 9 and 12 give "5,9,12", and a single ID 7 gives "7" with no
                        // trailing comma.
                        userIds += i < users.Count - 1 ? users[i].UserId.ToString() + ","
                            : users[i].UserId.ToString();
                    }
                }

                // This guard keeps the procedure from being called with nothing to delete. It is
                // false when no IDs were collected, which includes the null and empty list cases.
                if (!string.IsNullOrEmpty(userIds))
                {
                    List<SqlParameter> paramList = new List<SqlParameter>();
                    paramList.Add(invokeErrorParameter);
                    paramList.Add(new SqlParameter("@accountid", accountID));
                    paramList.Add(new SqlParameter("@session", sessionID));
                    paramList.Add(new SqlParameter("@userIds", userIds));

                    DBHelper.ExecuteCommand(connectString, "usp_deleteEmailUsers", CommandType.StoredProcedure, paramList);
                    FunctionFactory.GetBusinessException(int.Parse(invokeErrorParameter.Value.ToString()));
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                // Non-business failures in deletion use code 1218, distinct from insert (1216) and
                // modify (1219).
                throw new BusinessException(1218, Messages.GetMessageByKey(1218), ex);
            }
        }        

        /// <summary>
        /// Returns the group IDs of one user, one entry per row of the result. A result with no
        /// rows gives an empty list, unless the result code raises an error.
        /// </summary>
        public List<int> GetGroupsByUserId(string connectString, int accountID, string sessionID, int UserId)
        {
            List<int> groupIds = new List<int>();
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@userId", UserId));

                // The using block disposes the connection even when reading throws. On the normal
                // path the reader is closed explicitly first.
                using (SqlConnection objConnection = new SqlConnection(connectString))
                {
                    SqlDataReader dtReader =  DBHelper.ExecuteDataReader(objConnection, "usp_getGroupIdsByUserId"
                        , CommandType.StoredProcedure, paramList);

                    while (dtReader.Read())
                    {
                        // NullToZero turns a NULL groupId into 0, so a 0 in the list stands for a
                        // NULL column rather than a group row with ID 0.
                        groupIds.Add(FunctionFactory.NullToZero(dtReader["groupId"]));
                    }
                    dtReader.Close();
                }
                // This check comes after the reader is closed, because SqlClient fills output and
                // return-value parameters only once the data reader has been closed. Reading the
                // value earlier would not see the procedure's code.
                FunctionFactory.GetBusinessException(int.Parse(invokeErrorParameter.Value.ToString()));

                // The return sits inside the try. If the result code raises, the caller gets the
                // exception and the list collected so far is discarded.
                return groupIds;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1213, Messages.GetMessageByKey(1213), ex);
            }
        }

        /// <summary>
        /// Lists the email users that usp_getEmailUsers matches against keyword. Each row becomes
        /// an EmailUser with ID, names and address. GroupIds is left unset, so GetGroupsByUserId
        /// must be called per user to get memberships.
        /// </summary>
        public List<EmailUser> GetEmailUsers(string connectString, int accountID, string sessionID, string keyword)
        {
            List<EmailUser> users = new List<EmailUser>();
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                // A null keyword leaves this parameter's Value null, which ADO.NET treats as not
                // supplying it. The filtering for that case is then decided by the procedure.
                paramList.Add(new SqlParameter("@keyword", keyword));

                using (SqlConnection objConnection = new SqlConnection(connectString))
                {
                    SqlDataReader dtReader = DBHelper.ExecuteDataReader(objConnection, "usp_getEmailUsers"
                        , CommandType.StoredProcedure, paramList);

                    while (dtReader.Read())
                    {
                        EmailUser user = new EmailUser();
                        // NULL columns become 0 or an empty string through FunctionFactory, so a
                        // row with missing names still produces a user instead of failing.
                        user.UserId = FunctionFactory.NullToZero(dtReader["id"]);
                        user.FirstName = FunctionFactory.NullToEmpty(dtReader["firstName"]);
                        user.LastName = FunctionFactory.NullToEmpty(dtReader["lastName"]);
                        user.EmailAddress = FunctionFactory.NullToEmpty(dtReader["emailAddress"]);
                        users.Add(user);
                    }
                    dtReader.Close();
                }
                // The result code is read after the reader closes, for the same reason as in
                // GetGroupsByUserId. This method and that one share code 1213, so callers cannot
                // tell their failures apart by code alone.
                FunctionFactory.GetBusinessException(int.Parse(invokeErrorParameter.Value.ToString()));

                return users;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1213, Messages.GetMessageByKey(1213), ex);
            }
        }

        #endregion

        /// <summary>
        /// Reads the user keys waiting to be created for one department from usp_ACGetnewkeys. It
        /// returns an empty list when DBHelper hands back no reader or the result has no rows.
        /// </summary>
        public List<UserKey> GetNewKeysToCreate(string connectString, int departID)
        {
            List<UserKey> keyInfo = new List<UserKey>();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@deptid", departID));
                paramList.Add(invokeErrorParameter);

                // updateExecuteDataReader takes the connection string and returns a
                // DataTableReader, which reads from rows already held in a DataTable. So mapping
                // below works on in-memory data.
                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString, "usp_ACGetnewkeys"
                    , CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    while (dtReader.Read())
                    {
                        UserKey current = new UserKey();
                        current.UserKeyID = FunctionFactory.NullToZero(dtReader["id"]);
                        current.NameLang1 = FunctionFactory.NullToEmpty(dtReader["nameLang1"]);
                        current.NameLang2 = FunctionFactory.NullToEmpty(dtReader["nameLang2"]);
                        current.UserKeySerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"]);
                        // These casts have no null fallback. A NULL systemCode or systemName
                        // arrives as DBNull, and the cast throws InvalidCastException. That aborts
                        // the whole list and surfaces as error 1006.
                        current.SystemCode = (byte[])dtReader["systemCode"];
                        current.SystemName = (byte[])dtReader["systemName"];

                        keyInfo.Add(current);
                    }
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                // Business errors keep their original object, while everything else in this method
                // maps to 1006.
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), ex);
            }
            // The return is outside the try, so it is reached only when nothing threw, and then
            // holds every row read.
            return keyInfo;
        }

        /// <summary>
        /// Stores the version and type reported for a USB programmer against the programmer row
        /// identified by progId.
        /// </summary>
        public void UpdateProgrammerVersion(string connectString, ProgrammerInformation encoderInfo
            , long progId)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                //Update user's usb programmer Verison to latest one.
                List<SqlParameter> sqlPList = new List<SqlParameter>();
                sqlPList.Add(invokeErrorParameter);
                sqlPList.Add(new SqlParameter("@programmerVersion", encoderInfo.ProgrammerVersion));
                // Casting ProgrammerType to byte makes SqlParameter infer TinyInt. Likewise,
                // progId being a long makes @programmerId a BigInt.
                sqlPList.Add(new SqlParameter("@programmerType", (byte)encoderInfo.ProgrammerType));
                sqlPList.Add(new SqlParameter("@programmerId", progId));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_UpdateUsbProgrammerVersion"
                    , CommandType.StoredProcedure, sqlPList);
            }
            catch (BusinessException bex)
            {
                // Business errors pass through FunctionFactory.CreateBusinessException before
                // being rethrown, whereas the email methods rethrow the caught object itself.
                throw FunctionFactory.CreateBusinessException(bex);
            }
            catch (Exception ex)
            {
                // Failures here use code 12310, which no other method in this part of the class
                // shares.
                throw new BusinessException(12310, Messages.GetMessageByKey(12310), ex);
            }
        }

        /// <summary>
        /// Fetches one key by its ID. When no reader or no row comes back, the result is the
        /// default UserKey built on the first line, never null. Callers must therefore inspect its
        /// fields rather than test for null.
        /// </summary>
        public UserKey GetNewKeyToCreate(string connectString, int keyID)
        {
            UserKey newKey = new UserKey();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@keyid", keyID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString, "usp_ACGetNewKeyInfo"
                    , CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    if (dtReader.Read())
                    {
                        // UserKeyID is set from the keyID argument, not from a column, so the
                        // returned object always echoes the requested ID when a row exists.
                        newKey = new UserKey()
                        {
                            UserKeyID = keyID,
                            NameLang1 = FunctionFactory.NullToEmpty(dtReader["nameLang1"]),
                            NameLang2 = FunctionFactory.NullToEmpty(dtReader["nameLang2"]),
                            UserKeySerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"]),
                            SystemCode = (byte[])dtReader["systemCode"],
                            SystemName = (byte[])dtReader["systemName"]
                        };
                    }
                    // Only the first row is used; any later rows in the result are ignored.
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), ex);
            }
            return newKey;
        }

        #region Transfer Key

        /// <summary>
        /// The transfer-key counterpart of GetNewKeysToCreate for one department. No binary columns
        /// are read, so a NULL in any of the four columns falls back to 0 or an empty string
        /// instead of throwing.
        /// </summary>
        public List<TransKey> GetNewTransKeysToCreate(string connectString, int departID)
        {
            List<TransKey> keyInfo = new List<TransKey>();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@deptid", departID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString
                    , "usp_ACGetNewTransKeys", CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    while (dtReader.Read())
                    {
                        TransKey current = new TransKey();
                        current.ID = FunctionFactory.NullToZero(dtReader["id"]);
                        current.NameLang1 = FunctionFactory.NullToEmpty(dtReader["nameLang1"]);
                        current.NameLang2 = FunctionFactory.NullToEmpty(dtReader["nameLang2"]);
                        current.SerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"]);

                        keyInfo.Add(current);
                    }
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1031, Messages.GetMessageByKey(1031), ex);
            }
            return keyInfo;
        }

        /// <summary>
        /// Reads one transfer key by ID with usp_ACGetNewTransKeyInfo. As with GetNewKeyToCreate, a
        /// missing row leaves the default TransKey rather than null, and ID echoes the argument.
        /// </summary>
        public TransKey GetNewTransKeyToCreate(string connectString, int keyID)
        {
            TransKey newKey = new TransKey();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@transkeyid", keyID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString, "usp_ACGetNewTransKeyInfo"
                    , CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    if (dtReader.Read())
                    {
                        newKey = new TransKey()
                        {
                            ID = keyID,
                            NameLang1 = FunctionFactory.NullToEmpty(dtReader["nameLang1"]),
                            NameLang2 = FunctionFactory.NullToEmpty(dtReader["nameLang2"]),
                            SerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"])
                        };
                    }
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1031, Messages.GetMessageByKey(1031), ex);
            }
            return newKey;
        }

        /// <summary>
        /// Records in the database that a user key has been initialized. The key is identified by
        /// its binary system name rather than a numeric ID, together with the station and
        /// programmer that did the work.
        /// </summary>
        public void InitializeNewUserKey(string connectString, byte[] keySystemName, int stationID, int programmerID)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                // A byte[] value makes SqlParameter infer VarBinary, so the bytes are passed to
                // the procedure as they are.
                paramList.Add(new SqlParameter("@keySystemName", keySystemName));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));
                paramList.Add(invokeErrorParameter);

                DBHelper.updateExecuteCommand(connectString, "usp_ACUpdateKeyAfterInit"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1057, Messages.GetMessageByKey(1057), ex);
            }
        }

        /// <summary>
        /// The transfer-key counterpart of InitializeNewUserKey. It identifies the key by its
        /// numeric keyID instead of system-name bytes, calls DormeniaX_ACInitNewTransKey, and fails
        /// with code 1058.
        /// </summary>
        public void InitializeNewTransferKey(string connectString, int keyID, int stationID, int programmerID)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@keyid", keyID));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));
                paramList.Add(invokeErrorParameter);

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACInitNewTransKey"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1058, Messages.GetMessageByKey(1058), ex);
            }
        }

        #endregion

        #region Lock

        /// <summary>
        /// Lists the blank locks of one department with their ID and four binary identifiers only.
        /// Names, serial number and group ID are not read here; GetNewLockToCreate returns those
        /// for a single lock.
        /// </summary>
        public List<Lock> GetBlankLocks(string connectString, int deptID)
        {
            List<Lock> locks = new List<Lock>();
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {                
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@deptid", deptID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString, "usp_ACGetNewLocks"
                    , CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    while (dtReader.Read())
                    {
                        Lock curLock = new Lock();
                        curLock.ID = FunctionFactory.NullToZero(dtReader["id"]);
                        curLock.SystemName = (byte[])dtReader["systemName"];
                        curLock.SystemCode = (byte[])dtReader["systemCode"];
                        // The lock group properties are filled from the columns named on this line
                        // and the next. A NULL in any of the four binary columns throws, which
                        // ends the read and surfaces as error 1044.
                        curLock.LockGroupSystemName = (byte[])dtReader["lockGroupSystemCode"];
                        curLock.LockGroupSystemCode = (byte[])dtReader["lockGroupSystemName"];

                        locks.Add(curLock);
                    }
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return locks;
        }

        /// <summary>
        /// Returns the full record of one lock, including its group ID and department. A result
        /// with no row leaves the default Lock built on the first line.
        /// </summary>
        public Lock GetNewLockToCreate(string connectString, int lockID)
        {
            Lock lockToCreate = new Lock();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@lockid", lockID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString, "usp_ACGetNewLockInfo"
                    , CommandType.StoredProcedure, paramList);
                if (dtReader.Read())
                {
                    // The two lock group binary properties read the same column pair, in the same
                    // arrangement, as GetBlankLocks. The numeric group ID comes from lockgroupid,
                    // and NULL binary columns throw and become 1044.
                    lockToCreate = new Lock()
                    {
                        ID = FunctionFactory.NullToZero(dtReader["id"]),
                        LockGroupID = FunctionFactory.NullToZero(dtReader["lockgroupid"]),
                        NameLang1 = FunctionFactory.NullToEmpty(dtReader["namelang1"]),
                        NameLang2 = FunctionFactory.NullToEmpty(dtReader["namelang2"]),
                        SerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"]),
                        SystemName = (byte[])dtReader["systemName"],
                        SystemCode = (byte[])dtReader["systemCode"],
                        LockGroupSystemName = (byte[])dtReader["lockGroupSystemCode"],
                        LockGroupSystemCode = (byte[])dtReader["lockGroupSystemName"],
                        DepartID = FunctionFactory.NullToZero(dtReader["deptId"])
                    };
                }
                // Any exception before this Close, including a failed cast, skips it and is
                // reported through the catches as 1044.
                dtReader.Close();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return lockToCreate;
        }

        #endregion

        public List<UserKey> GetPendingDeleteKeys(string connectString, int departID = 0)
        {
            List<UserKey> existingKeys = new List<UserKey>();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@deptid", departID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString, "usp_ACGetPendingDeleteKeys"
                    , CommandType.StoredProcedure, paramList);

                while (dtReader.Read())
                {
                    UserKey key = new UserKey();
                    key.ID = FunctionFactory.NullToZero(dtReader["id"]);
                    key.NameLang1 = FunctionFactory.NullToEmpty(dtReader["nameLang1"]);
                    key.NameLang2 = FunctionFactory.NullToEmpty(dtReader["nameLang2"]);
                    key.UserKeySerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"]);
                    // As in the new-key readers, NULL binary columns make these casts throw, so
                    // one bad row fails the whole call with code 1059.
                    key.SystemCode = (byte[])dtReader["systemCode"];
                    key.SystemName = (byte[])dtReader["systemName"];

                    existingKeys.Add(key);
                }
                dtReader.Close();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1059, Messages.GetMessageByKey(1059), ex);
            }

            // The list is returned only after a clean read; an empty result gives an empty list.
            return existingKeys;
        }

        #region Transfer key

        /// <summary>
        /// Lists transfer keys pending deletion, optionally for one department with the same
        /// default of 0. Only text and ID columns are read, so NULLs never make this mapping throw.
        /// Failures use code 1060.
        /// </summary>
        public List<TransKey> GetPendingDeleteTransKeys(string connectString, int departID = 0)
        {
            List<TransKey> existingKeys = new List<TransKey>();
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@deptid", departID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString
                    , "usp_ACGetPendingDeleteTransKeys", CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    while (dtReader.Read())
                    {
                        TransKey key = new TransKey();
                        key.ID = FunctionFactory.NullToZero(dtReader["id"]);
                        key.NameLang1 = FunctionFactory.NullToEmpty(dtReader["nameLang1"]);
                        key.NameLang2 = FunctionFactory.NullToEmpty(dtReader["nameLang2"]);
                        key.SerialNumber = FunctionFactory.NullToEmpty(dtReader["serialnumber"]);

                        existingKeys.Add(key);
                    }
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1060, Messages.GetMessageByKey(1060), ex);
            }
            return existingKeys;
        }

        #endregion

        #region Lock manage

        /// <summary>
        /// Lists locks pending deletion. The group columns here are named lockGroupSysName and
        /// lockGroupSysCode, unlike the new-lock readers, so each procedure's column names must
        /// stay in step with the mapping written for it. Failures use code 1061.
        /// </summary>
        public List<Lock> GetPendingDeleteLocks(string connectString, int departID = 0)
        {
            List<Lock> existingLocks = new List<Lock>();

            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@deptid", departID));
                paramList.Add(invokeErrorParameter);

                DataTableReader dtReader = DBHelper.updateExecuteDataReader(connectString
                    , "usp_ACGetPendingDeleteLocks", CommandType.StoredProcedure, paramList);

                if (dtReader != null)
                {
                    while (dtReader.Read())
                    {
                        Lock lockToDel = new Lock();
                        lockToDel.ID = FunctionFactory.NullToZero(dtReader["id"]);
                        lockToDel.SystemName = (byte[])dtReader["systemName"];
                        lockToDel.SystemCode = (byte[])dtReader["systemCode"];
                        lockToDel.LockGroupSystemName = (byte[])dtReader["lockGroupSysName"];
                        lockToDel.LockGroupSystemCode = (byte[])dtReader["lockGroupSysCode"];
                        // No names or serial number are read for these locks; only ID and the
                        // binary identifiers are filled.
                        existingLocks.Add(lockToDel);
                    }
                    dtReader.Close();
                }
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1061, Messages.GetMessageByKey(1061), ex);
            }
            return existingLocks;
        }

        #endregion

        /// <summary>
        /// Called after an init command for a user key has been sent. It has the same parameters as
        /// InitializeNewUserKey but calls a different procedure. It shares code 1005 with every
        /// update method below, so the code alone does not say which step failed.
        /// </summary>
        public void UpdateUserKeyAfterInitSent(string connectString, byte[] keySystemName, int stationID, int programmerID)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@keySystemName", keySystemName));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateUserKeyAfterInitSent"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                throw FunctionFactory.CreateBusinessException(bex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), ex);
            }
        }

        /// <summary>
        /// The transfer-key twin of UpdateUserKeyAfterInitSent. Here the key is also identified by
        /// its system-name bytes, although InitializeNewTransferKey takes a numeric ID.
        /// </summary>
        public void UpdateTransferKeyAfterInitSent(string connectString, byte[] keySystemName, int stationID, int programmerID)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@keySystemName", keySystemName));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateTransferKeyAfterInitSent"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                throw FunctionFactory.CreateBusinessException(bex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), ex);
            }
        }

        /// <summary>
        /// Records that an access right has been sent. It identifies the right by its ID and passes
        /// the station and programmer involved to usp_ACUpdateUserKeyAfterAccessRightSent.
        /// </summary>
        public void UpdateUserKeyAfterAccessRightSent(string connectString, int accessRightId, int stationID, int programmerID)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@accessRightId", accessRightId));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "usp_ACUpdateUserKeyAfterAccessRightSent"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                throw FunctionFactory.CreateBusinessException(bex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), ex);
            }
        }

        /// <summary>
        /// Records the same kind of event with the access right ID alone, through
        /// DormeniaX_ACUpdateUserKeyAfterAccessRightSent. No station or programmer is passed.
        /// </summary>
        public void UpdateNormalUserKeyAfterAccessRightSent(string connectString, int ARId)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@AccessRightId", ARId));

                DBHelper.updateExecuteCommand(connectString, "DormeniaX_ACUpdateUserKeyAfterAccessRightSent"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                throw FunctionFactory.CreateBusinessException(bex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), ex);
            }
        }

        /// <summary>
        /// Records that a deleted access right has been applied. It takes the same three IDs as
        /// UpdateUserKeyAfterAccessRightSent and calls usp_ACUpdateUKeyAfterDeletedAR.
        /// </summary>
        public void UpdateUKeyAfterDeletedAR(string connectString, int accessRightId, int stationID, int programmerID)
        {
            SqlParameter invokeErrorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(invokeErrorParameter);
                paramList.Add(new SqlParameter("@accessRightId", accessRightId));
                paramList.Add(new SqlParameter("@stationid", stationID));
                paramList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.updateExecuteCommand(connectString, "usp_ACUpdateUKeyAfterDeletedAR"
                    , CommandType.StoredProcedure, paramList);
            }
            catch (BusinessException bex)
            {
                // As in the other update methods, business errors are passed through
                // FunctionFactory.CreateBusinessException; anything else becomes code 1005.
                throw FunctionFactory.CreateBusinessException(bex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1005, Messages.GetMessageByKey(1005), ex);
            }
        }
    }
}
