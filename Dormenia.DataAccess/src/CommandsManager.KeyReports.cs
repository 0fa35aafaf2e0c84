/*
 * Builds key and lock report data by running one stored procedure per method and mapping each
 * result row into a report entity, or into a single integer for the two row-count methods. Every
 * method follows the same sequence. It collects account, session and department parameters plus
 * any time window, timezone or filter strings, and appends the parameter from CreateErrorParameter
 * last. It then reads all rows through DBHelper.ExecuteDataReader inside a connection using block,
 * closes the reader, and passes the parsed error value to FunctionFactory.GetBusinessException. A
 * BusinessException leaves a method unchanged, while any other exception is wrapped in a
 * BusinessException carrying that method's own message key.
 */
using Dormenia.Common;
using Dormenia.Common.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Dormenia.DataAccess
{
    /// <summary>
    /// class is for generating commands
    /// </summary>
    public partial class CommandsManager
    {
        /// <summary>
        /// Get List of Account Operations
        /// </summary>
        public List<ListOfAccountOperations> GetListOfAccountOperations(string connectString, int acctID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            // Starts empty, so a procedure that returns no rows yields an empty list rather than
            // null, provided the error check after the reader passes.
            List<ListOfAccountOperations> entityList = new List<ListOfAccountOperations>();
            // Created before the try block, so a failure here is not wrapped as error 1097. The
            // same object is added to the parameter list and read back after execution.
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                // Parameter names must match the procedure's declared names. This procedure uses
                // @accountId and @departId, which differ from the names the other report methods
                // send.
                sqlParams.Add(new SqlParameter("@accountId", acctID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departId", departmentId));
                sqlParams.Add(new SqlParameter("@startTime", startTime));
                sqlParams.Add(new SqlParameter("@endTime", endTime));
                // A null or empty timezone omits @timezone entirely instead of sending an empty
                // string, so the procedure is called without that argument.
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@timezone", timezone));
                }
                // The error parameter is appended after every input parameter, including the
                // optional timezone.
                sqlParams.Add(returnValue);

                // The using block disposes the connection once all rows are read or when an
                // exception escapes, after which the reader can no longer be used.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Rows are consumed one by one while the connection is open. Each column is
                    // looked up by name, so a column the procedure does not return makes the
                    // indexer throw, and that surfaces as error 1097.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_GetAccountOperations", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfAccountOperations item = new ListOfAccountOperations();
                        // Two name variants are kept per entity, read side by side from the Lang1
                        // and Lang2 columns.
                        item.AccountNameLang1 = FunctionFactory.NullToEmpty(rdr["acctNameLang1"]);
                        item.AccountNameLang2 = FunctionFactory.NullToEmpty(rdr["acctNameLang2"]);

                        item.DepartNameLang1 = FunctionFactory.NullToEmpty(rdr["deptNameLang1"]);
                        item.DepartNameLang2 = FunctionFactory.NullToEmpty(rdr["deptNameLang2"]);

                        // The account type is read only to choose the position text and is not
                        // stored on the item.
                        int accountType = FunctionFactory.NullToZero(rdr["AccountTypeId"]);
                        item.EnglishPosition = FunctionFactory.NullToEmpty(rdr["position"]);
                        // For account type 1 the position just read from the position column is
                        // overwritten with the localized message for key 4939. Every other type
                        // keeps the position the procedure returned.
                        if (accountType == 1)
                        {
                            item.EnglishPosition = Messages.GetMessageByKey("4939");
                        }

                        item.TargetKeyNameLang1 = FunctionFactory.NullToEmpty(rdr["keyNameLang1"]);
                        item.TargetKeyNameLang2 = FunctionFactory.NullToEmpty(rdr["keyNameLang2"]);

                        // Asset types 1 and 2 take their display names from localized messages.
                        // Any other value keeps the name the procedure returned in
                        // LockAssetTypeName.
                        int lockAssetType = FunctionFactory.NullToZero(rdr["LockAssetTypeId"]);
                        var lockAssetTypeName = FunctionFactory.NullToEmpty(rdr["LockAssetTypeName"]);
                        if (lockAssetType == 1)
                        {
                            lockAssetTypeName = Messages.GetMessageByKey("AssetType_FrontGate");
                        }
                        else if (lockAssetType == 2)
                        {
                            lockAssetTypeName = Messages.GetMessageByKey("AssetType_Guard");
                        }
                        // Only the Lang1 lock name gets the asset type suffix.
                        var targetLockName = FunctionFactory.NullToEmpty(rdr["lockNameLang1"]);
                        // The suffix is appended whenever the lock name is non-empty, whatever the
                        // type name holds. For example, lock name Gate 3 with type 2 becomes Gate
                        // 3 followed by the guard message in parentheses. An empty lock name
                        // leaves TargetLockNameLang1 unassigned.
                        if (!string.IsNullOrEmpty(targetLockName))
                        {
                            item.TargetLockNameLang1 = targetLockName + " (" + lockAssetTypeName + ")";
                        }
                        // Copied as returned, without any asset type suffix.
                        item.TargetLockNameLang2 = FunctionFactory.NullToEmpty(rdr["lockNameLang2"]);

                        item.Action = FunctionFactory.NullToEmpty(rdr["evtAction"]);
                        item.KeyType = FunctionFactory.NullToEmpty(rdr["keyType"]);
                        item.ActionResult = FunctionFactory.NullToEmpty(rdr["actionResult"]);
                        // The event date is kept as the string NullToEmpty returns, without the
                        // explicit formatting the user actions report applies to its time column.
                        item.Date = FunctionFactory.NullToEmpty(rdr["eventDate"]);

                        entityList.Add(item);
                    }
                    // The reader is closed before the error parameter is read because SqlClient
                    // fills output and return-value parameters only after the reader is closed.
                    // Moving the check above this line would read an unset value.
                    rdr.Close();
                }
                // The parameter value is turned into text, parsed as an integer and handed to
                // GetBusinessException. A null or non-numeric value makes this line throw, and the
                // general catch then wraps that exception as error 1097.
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                // A BusinessException, whether raised by GetBusinessException or by a helper,
                // propagates without being rewrapped, so its own code reaches the caller.
                throw m;
            }
            catch (Exception e)
            {
                // Any other failure, such as a connection, parse or column lookup error, becomes a
                // BusinessException with key 1097 that carries the original exception along.
                throw new BusinessException(1097, Messages.GetMessageByKey(1097), e);
            }

            // Reached only when no exception was thrown, so the caller gets either every mapped
            // row or an exception, never a partial list.
            return entityList;
        }

        /// <summary>
        /// Get List of user Actions by a specified condition
        /// </summary>
        public List<ListOfUserActions> GetListOfUserActionsByCondition(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            // Same structure as the account operations report, but failures are wrapped with key
            // 1089 and the action time is reformatted.
            List<ListOfUserActions> entityList = new List<ListOfUserActions>();
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                // This procedure takes @accountid and @departmentId, so these names cannot be
                // copied from the previous method's @accountId and @departId.
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departmentId", departmentId));
                sqlParams.Add(new SqlParameter("@startTime", startTime));
                sqlParams.Add(new SqlParameter("@endTime", endTime));
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@timezone", timezone));
                }
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row yields one ListOfUserActions, and every text column passes through
                    // NullToEmpty before assignment.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_getListOfUserActions", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfUserActions item = new ListOfUserActions();
                        item.UserName1 = FunctionFactory.NullToEmpty(rdr["username1"]);
                        item.UserName2 = FunctionFactory.NullToEmpty(rdr["username2"]);
                        item.SerialNumber = FunctionFactory.NullToEmpty(rdr["serialnumber"]);
                        item.DeptName1 = FunctionFactory.NullToEmpty(rdr["deptname1"]);
                        item.DeptName2 = FunctionFactory.NullToEmpty(rdr["deptname2"]);
                        item.GroupName1 = FunctionFactory.NullToEmpty(rdr["groupname1"]);
                        item.GroupName2 = FunctionFactory.NullToEmpty(rdr["groupname2"]);
                        item.DescLang1 = FunctionFactory.NullToEmpty(rdr["descLang1"]);
                        item.DescLang2 = FunctionFactory.NullToEmpty(rdr["descLang2"]);
                        item.Email = FunctionFactory.NullToEmpty(rdr["email"]);
                        item.Telephone = FunctionFactory.NullToEmpty(rdr["telephone"]);
                        // The action time is read as text first, so the emptiness test below can
                        // skip conversion when NullToEmpty returns an empty string.
                        item.UserActionTime = FunctionFactory.NullToEmpty(rdr["userActionTime"]);
                        if (!string.IsNullOrEmpty(item.UserActionTime))
                        {
                            // A non-empty value is parsed with Convert.ToDateTime under the
                            // current culture and rewritten in a fixed month-day-year, 24-hour
                            // layout. For instance, month 3, day 5 at 14:07:09 gives 03-05
                            // followed by the four-digit year and 14:07:09. Text that does not
                            // parse throws a FormatException, which aborts the whole list and is
                            // reported as error 1089.
                            item.UserActionTime = System.Convert.ToDateTime(item.UserActionTime).ToString("MM-dd-yyyy HH:mm:ss");
                        }
                        item.VendorName = FunctionFactory.NullToEmpty(rdr["VendorName"]);
                        entityList.Add(item);
                    }
                    rdr.Close();
                }
                // Same error check as in the account operations report, run only after the reader
                // is closed.
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Wrapped with key 1089, which is specific to this report.
                throw new BusinessException(1089, Messages.GetMessageByKey(1089), e);
            }

            return entityList;
        }
        /// <summary>
        /// Get List of low battery Key
        /// </summary>
        public List<ListOfLowBatteryKey> GetListOfLowBatteryKeys(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime)
        {
            List<ListOfLowBatteryKey> entityList = new List<ListOfLowBatteryKey>();
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                // The parameter list holds account, session and department plus the error
                // parameter, and no timezone is sent to this procedure.
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departmentId", departmentId));
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row is one key reported by usp_GetLowerBatteryKeys, and only the Lang1
                    // first and last name columns are mapped.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_GetLowerBatteryKeys", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfLowBatteryKey item = new ListOfLowBatteryKey();
                        item.KeyUserFirstName = FunctionFactory.NullToEmpty(rdr["fnameLang1"]);
                        item.KeyUserLastName = FunctionFactory.NullToEmpty(rdr["lnameLang1"]);
                        item.Telephone = FunctionFactory.NullToEmpty(rdr["telephone"]);
                        item.Email = FunctionFactory.NullToEmpty(rdr["email"]);
                        item.Department = FunctionFactory.NullToEmpty(rdr["departname"]);
                        item.KeySerialNumber = FunctionFactory.NullToEmpty(rdr["serialnumber"]);
                        // Battery status is stored as the integer NullToZero returns, not as text
                        // like the other fields of this entity.
                        item.KeyBattery = FunctionFactory.NullToZero(rdr["batteryStatus"]);

                        entityList.Add(item);
                    }
                    rdr.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Wrapped with key 1221.
                throw new BusinessException(1221, Messages.GetMessageByKey(1221), e);
            }

            return entityList;
        }
        /// <summary>
        /// Count rows of Expired User Keys
        /// </summary>
        public int GetRowsOfExpiredUserKeys(string connectString, int accountID, string sessionID, int departmentId, string keyUserIds, string venNames, string timezone = "")
        {
            // Stays 0 when the procedure returns no rows.
            int rowCount = 0;
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@AccountId", accountID));
                sqlParams.Add(new SqlParameter("@Session", sessionID));
                // The department id is sent as @OrgId. This count procedure uses capitalized
                // parameter names that differ from those of the matching list method.
                sqlParams.Add(new SqlParameter("@OrgId", departmentId));
                // Key user ids and vendor names are passed through as single strings exactly as
                // the caller built them, with no splitting or checking here.
                sqlParams.Add(new SqlParameter("@KUsrIDs", keyUserIds));
                sqlParams.Add(new SqlParameter("@VenNames", venNames));
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@Timezone", timezone));
                }
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The procedure name is schema-qualified and is still run as a stored
                    // procedure through the same helper.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetRowsOfExpiredUserKeys]", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        // Each row overwrites rowCount, so with several rows the last RowsCount
                        // read is returned. The loop still drains the reader before it is closed.
                        rowCount = FunctionFactory.NullToZero(rdr["RowsCount"]);
                    }
                    rdr.Close();
                }
                // Checked after Close for the same reason as in the list methods.
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Shares key 1222 with GetListOfExpiredUserKeys.
                throw new BusinessException(1222, Messages.GetMessageByKey(1222), e);
            }

            return rowCount;
        }
        /// <summary>
        /// Get List of Expired User Keys
        /// </summary>
        public List<ListOfExpiredUserKeys> GetListOfExpiredUserKeys(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "", int isForEmail = 1)
        {
            List<ListOfExpiredUserKeys> entityList = new List<ListOfExpiredUserKeys>();
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departmentId", departmentId));
                sqlParams.Add(new SqlParameter("@startTime", startTime));
                sqlParams.Add(new SqlParameter("@endTime", endTime));
                // isForEmail is always sent as @isForEmailService and is 1 when the caller omits
                // it. This list takes a start and end time rather than the key user and vendor
                // filters of the count method.
                sqlParams.Add(new SqlParameter("@isForEmailService", isForEmail));
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@Timezone", timezone));
                }
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row becomes one ListOfExpiredUserKeys carrying the key, its user, the
                    // user's department and the manager's contact details.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_GetListOfExpiredUserKeys", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfExpiredUserKeys item = new ListOfExpiredUserKeys();
                        // Numeric ids come through NullToZero, and they let the caller link a row
                        // back to its key, key user and department.
                        item.KeyId = FunctionFactory.NullToZero(rdr["ID"]);
                        item.KeySerialNumber = FunctionFactory.NullToEmpty(rdr["SerialNumber"]);
                        item.Telephone = FunctionFactory.NullToEmpty(rdr["telephone"]);
                        item.Email = FunctionFactory.NullToEmpty(rdr["email"]);
                        item.DeptID = FunctionFactory.NullToZero(rdr["KUserDeptId"]);
                        item.Department = FunctionFactory.NullToEmpty(rdr["department"]);
                        item.LastAccessTime = FunctionFactory.NullToEmpty(rdr["LastTime"]);
                        item.KeyUserID = FunctionFactory.NullToZero(rdr["KeyUserId"]);
                        item.FirstName = FunctionFactory.NullToEmpty(rdr["fnameLang1"]);
                        item.LastName = FunctionFactory.NullToEmpty(rdr["lnameLang1"]);
                        item.LastAccessTime = FunctionFactory.NullToEmpty(rdr["LastTime"]);
                        // The expiry flag and DayCount come precomputed from the procedure, and
                        // nothing is recalculated here from LastTime.
                        item.IsExpired = FunctionFactory.NullToFalse(rdr["IsExpired"]);
                        item.ManagerName = FunctionFactory.NullToEmpty(rdr["MgrName"]);
                        item.ManagerPhone = FunctionFactory.NullToEmpty(rdr["MgrPhone"]);
                        item.ManagerEmail = FunctionFactory.NullToEmpty(rdr["MgrEmail"]);
                        item.VendorName = FunctionFactory.NullToEmpty(rdr["VendorName"]);
                        item.PastDays = FunctionFactory.NullToZero(rdr["DayCount"]);
                        entityList.Add(item);
                    }
                    rdr.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Shares key 1222 with GetRowsOfExpiredUserKeys.
                throw new BusinessException(1222, Messages.GetMessageByKey(1222), e);
            }

            return entityList;
        }
        /// <summary>
        /// Count rows of Unused User Keys
        /// </summary>
        public int GetRowsOfUnusedUserKeys(string connectString, int accountID, string sessionID, int departmentId, string keyUserIds, string venNames, string timezone = "")
        {
            // Stays 0 when the procedure returns no rows.
            int rowCount = 0;
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@AccountId", accountID));
                sqlParams.Add(new SqlParameter("@Session", sessionID));
                // Same @OrgId, @KUsrIDs and @VenNames naming as the expired-key count, with the
                // filter strings passed through unchanged.
                sqlParams.Add(new SqlParameter("@OrgId", departmentId));
                sqlParams.Add(new SqlParameter("@KUsrIDs", keyUserIds));
                sqlParams.Add(new SqlParameter("@VenNames", venNames));
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@Timezone", timezone));
                }
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetRowsOfUnusedUserKeys]", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        // The last row read wins, as in the expired-key count.
                        rowCount = FunctionFactory.NullToZero(rdr["RowsCount"]);
                    }
                    rdr.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Shares key 1223 with GetListOfUnusedUserKeys.
                throw new BusinessException(1223, Messages.GetMessageByKey(1223), e);
            }

            return rowCount;
        }
        /// <summary>
        /// Get List of Unused User Keys
        /// </summary>
        public List<ListOfUnusedUserKeys> GetListOfUnusedUserKeys(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            List<ListOfUnusedUserKeys> entityList = new List<ListOfUnusedUserKeys>();
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departmentId", departmentId));
                sqlParams.Add(new SqlParameter("@startTime", startTime));
                sqlParams.Add(new SqlParameter("@endTime", endTime));
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@Timezone", timezone));
                }
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row becomes one ListOfUnusedUserKeys with the same key, user and
                    // manager fields as the expired-key list, but without a department id.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_GetListOfUnusedUserKeys", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfUnusedUserKeys item = new ListOfUnusedUserKeys();
                        item.KeyId = FunctionFactory.NullToZero(rdr["ID"]);
                        item.KeySerialNumber = FunctionFactory.NullToEmpty(rdr["SerialNumber"]);
                        item.Telephone = FunctionFactory.NullToEmpty(rdr["telephone"]);
                        item.Email = FunctionFactory.NullToEmpty(rdr["email"]);
                        item.Department = FunctionFactory.NullToEmpty(rdr["department"]);
                        item.LastAccessTime = FunctionFactory.NullToEmpty(rdr["LastTime"]);
                        item.KeyUserID = FunctionFactory.NullToZero(rdr["KeyUserId"]);
                        item.FirstName = FunctionFactory.NullToEmpty(rdr["fnameLang1"]);
                        item.LastName = FunctionFactory.NullToEmpty(rdr["lnameLang1"]);
                        item.LastAccessTime = FunctionFactory.NullToEmpty(rdr["LastTime"]);
                        // UnusedTime is kept as text, while IsUnused and DayCount come precomputed
                        // from the procedure.
                        item.UnusedTime = FunctionFactory.NullToEmpty(rdr["UnusedTime"]);
                        item.IsUnused = FunctionFactory.NullToFalse(rdr["IsUnused"]);
                        item.ManagerName = FunctionFactory.NullToEmpty(rdr["MgrName"]);
                        item.ManagerPhone = FunctionFactory.NullToEmpty(rdr["MgrPhone"]);
                        item.ManagerEmail = FunctionFactory.NullToEmpty(rdr["MgrEmail"]);
                        item.VendorName = FunctionFactory.NullToEmpty(rdr["VendorName"]);
                        item.PastDays = FunctionFactory.NullToZero(rdr["DayCount"]);
                        entityList.Add(item);
                    }
                    rdr.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Shares key 1223 with GetRowsOfUnusedUserKeys.
                throw new BusinessException(1223, Messages.GetMessageByKey(1223), e);
            }

            return entityList;
        }

        /// <summary>
        /// Get List of Unauthorized Access Logs
        /// </summary>
        public List<ListOfUnauthorizedLogs> GetListOfUnauthorizedAccessLogs(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            List<ListOfUnauthorizedLogs> entityList = new List<ListOfUnauthorizedLogs>();
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departmentId", departmentId));
                sqlParams.Add(new SqlParameter("@startTime", startTime));
                sqlParams.Add(new SqlParameter("@endTime", endTime));
                if (!string.IsNullOrEmpty(timezone))
                {
                    sqlParams.Add(new SqlParameter("@timezone", timezone));
                }
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row is one unauthorized access log entry for a key, with its user,
                    // manager, site and lock.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_GetListOfUnauthorizedAccessLogs", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfUnauthorizedLogs item = new ListOfUnauthorizedLogs();
                        // LogId and LogType are read as integers, and LogDate is the only field
                        // read through NullToNow.
                        item.LogId = FunctionFactory.NullToZero(rdr["logId"]);
                        item.KeySerialNumber = FunctionFactory.NullToEmpty(rdr["serialnumber"]);
                        item.Telephone = FunctionFactory.NullToEmpty(rdr["telephone"]);
                        item.Email = FunctionFactory.NullToEmpty(rdr["email"]);
                        item.Department = FunctionFactory.NullToEmpty(rdr["department"]);
                        // The raw numeric Result code is stored, and no localized text is looked
                        // up for it here.
                        item.ResultTypeId = FunctionFactory.NullToZero(rdr["Result"]);  //Unauthorized Reason
                        item.FirstName = FunctionFactory.NullToEmpty(rdr["fnameLang1"]);
                        item.LastName = FunctionFactory.NullToEmpty(rdr["lnameLang1"]);
                        item.LogType = FunctionFactory.NullToZero(rdr["logType"]);
                        item.LogDate = FunctionFactory.NullToNow(rdr["logDate"]);
                        item.ManagerName = FunctionFactory.NullToEmpty(rdr["MgrName"]);
                        item.ManagerPhone = FunctionFactory.NullToEmpty(rdr["MgrPhone"]);
                        item.ManagerEmail = FunctionFactory.NullToEmpty(rdr["MgrEmail"]);
                        item.SiteId = FunctionFactory.NullToEmpty(rdr["SiteId"]);
                        item.SiteName = FunctionFactory.NullToEmpty(rdr["SiteName"]);
                        item.LockName = FunctionFactory.NullToEmpty(rdr["LockName"]);
                        // The asset type name is read from AssetTypeName and used only to decorate
                        // LockName; it is not stored separately.
                        var lockAssetTypeName = FunctionFactory.NullToEmpty(rdr["AssetTypeName"]);
                        // The suffix is added only when both names are non-empty. Lock Gate 3 with
                        // type name Guard becomes Gate 3 (Guard), while an empty type name leaves
                        // Gate 3 unchanged. Unlike the account operations report, no type id is
                        // mapped to a localized name.
                        if (!string.IsNullOrEmpty(item.LockName) && !string.IsNullOrEmpty(lockAssetTypeName))
                        {
                            item.LockName = item.LockName + " (" + lockAssetTypeName + ")";
                        }
                        item.VendorName = FunctionFactory.NullToEmpty(rdr["VendorName"]);
                        entityList.Add(item);
                    }
                    rdr.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Wrapped with key 1224.
                throw new BusinessException(1224, Messages.GetMessageByKey(1224), e);
            }

            return entityList;
        }
        /// <summary>
        /// Get List of Unlocked in Pad Locks
        /// </summary>
        public List<ListOfUnlockedPadlocks> GetListOfUnlockedPadLocks(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime)
        {
            List<ListOfUnlockedPadlocks> entityList = new List<ListOfUnlockedPadlocks>();
            SqlParameter returnValue = CreateErrorParameter();
            try
            {
                // Only account, session, department, the time window and the error parameter are
                // sent, and this method has no timezone argument.
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(new SqlParameter("@departmentId", departmentId));
                sqlParams.Add(new SqlParameter("@startTime", startTime));
                sqlParams.Add(new SqlParameter("@endTime", endTime));
                sqlParams.Add(returnValue);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Rows come from usp_GetUnlockedPadlocks, whose name columns are FirstName and
                    // LastName rather than the fnameLang1 and lnameLang1 used by the other key
                    // reports.
                    SqlDataReader rdr = DBHelper.ExecuteDataReader(conn, "usp_GetUnlockedPadlocks", CommandType.StoredProcedure, sqlParams);
                    while (rdr.Read())
                    {
                        ListOfUnlockedPadlocks item = new ListOfUnlockedPadlocks();
                        item.LogId = FunctionFactory.NullToZero(rdr["logId"]);
                        item.KeySerialnumber = FunctionFactory.NullToEmpty(rdr["serialnumber"]);
                        item.Telephone = FunctionFactory.NullToEmpty(rdr["telephone"]);
                        item.Email = FunctionFactory.NullToEmpty(rdr["email"]);
                        item.Department = FunctionFactory.NullToEmpty(rdr["department"]);
                        item.FirstName = FunctionFactory.NullToEmpty(rdr["FirstName"]);
                        item.LastName = FunctionFactory.NullToEmpty(rdr["LastName"]);
                        item.LogDate = FunctionFactory.NullToNow(rdr["LogDate"]);
                        item.ManagerName = FunctionFactory.NullToEmpty(rdr["MgrName"]);
                        item.ManagerPhone = FunctionFactory.NullToEmpty(rdr["MgrPhone"]);
                        item.ManagerEmail = FunctionFactory.NullToEmpty(rdr["MgrEmail"]);
                        item.SiteId = FunctionFactory.NullToEmpty(rdr["SiteId"]);
                        item.SiteName = FunctionFactory.NullToEmpty(rdr["SiteName"]);
                        // LockName is copied as returned, with no asset type suffix.
                        item.LockName = FunctionFactory.NullToEmpty(rdr["LockName"]);
                        entityList.Add(item);
                    }
                    rdr.Close();
                }
                // Same error check as every method here, run after the reader is closed.
                FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));
            }
            catch (BusinessException m)
            {
                throw m;
            }
            catch (Exception e)
            {
                // Wrapped with key 1225.
                throw new BusinessException(1225, Messages.GetMessageByKey(1225), e);
            }

            // Returned only after the error check passes.
            return entityList;
        }
    }    
}
