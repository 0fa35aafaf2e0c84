/*
 * Wraps stored procedures behind typed methods on the partial CommandsManager: site duplicate
 * checks, programmer create, read, update and delete, and several list queries that filter by
 * department and time window. Every method builds a list of SqlParameter with the caller's account
 * and session plus an error output parameter from CreateErrorParameter. It then runs the procedure
 * through DBHelper as a scalar, a non-query command or a data reader. After the call, each method
 * parses that error parameter's value as an int and passes it to
 * FunctionFactory.GetBusinessException. A BusinessException is rethrown as it is; in most methods
 * any other exception is wrapped in a BusinessException carrying a per-method message key number.
 * The blacklisted-keys list does not query the database itself: it reuses the deleted-keys query
 * and filters and relabels its rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Dormenia.Common;
using Dormenia.Common.Entities;
namespace Dormenia.DataAccess
{
    /// <summary>
    /// Commands manager class object
    /// </summary>
    public partial class CommandsManager
    {
        /// <summary>
        /// Check if the site name or Id has been used before or not
        /// </summary>
        /// <param name="connectString">Connection String</param>
        /// <param name="accountID">AccountID </param>
        /// <param name="session">Session </param>
        /// <param name="siteIdOrName">Siteid or name</param>
        /// <param name="deptId">department id</param>
        /// <param name="chkType">check type(0:id, 1:name).</param>
        public int CheckIsSiteExisted(string connectString, int accountID, string session, string siteIdOrName, int deptId, int chkType, int lockGroupId)
        {
            // The error parameter is created outside the try block so the same object is in the
            // list sent to the procedure and can be read once the call returns.
            SqlParameter output = this.CreateErrorParameter();

            // Stays 0 when the procedure returns no row, so a caller cannot tell "no match" from a
            // matching row whose first column is 0.
            int ret = 0;
            try
            {
                // The procedure reads the value to check from @Checker; @CheckType tells it
                // whether that value is a site id or a site name.
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", session));
                parameterList.Add(new SqlParameter("@Checker", siteIdOrName));
                parameterList.Add(new SqlParameter("@DeptId", deptId));
                parameterList.Add(new SqlParameter("@CheckType", chkType));
                parameterList.Add(new SqlParameter("@LockGroupId", lockGroupId));
                parameterList.Add(output);

                // ExecuteScalar yields the first column of the first row, and it is cast straight
                // to int, so the procedure must return an int there.
                object result = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_CheckIsSiteExisted]",
                                                      System.Data.CommandType.StoredProcedure,
                                                      parameterList);
                if (result != null)
                {
                    ret = (int)result;
                }

                // The error code is checked only after the scalar has been copied into ret, so a
                // returned id is kept even if this call then raises an exception.
                FunctionFactory.GetBusinessException(int.Parse(output.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                // Only BusinessException is caught here, so SQL, cast or parse failures reach the
                // caller unwrapped, unlike the programmer and list methods below.
                throw ex;
            }
            return ret;
        }


        /// <summary>
        /// Check if the site latitude and logitude have been used before or not
        /// </summary>
        public int CheckIsSiteLatLongExisted(string connectString, int accountID, string session, string latitude, string longitude, int lockGroupId)
        {
            // Same flow as CheckIsSiteExisted, but the duplicate test is on a latitude and
            // longitude pair, passed as strings.
            SqlParameter output = this.CreateErrorParameter();

            int ret = 0;
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", session));
                parameterList.Add(new SqlParameter("@latitude", latitude));
                parameterList.Add(new SqlParameter("@longitude", longitude));
                // The parameter is named @lockGroupId here but @LockGroupId in the site-name
                // check; SQL Server matches parameter names case-insensitively unless the server
                // collation is case-sensitive.
                parameterList.Add(new SqlParameter("@lockGroupId", lockGroupId));
                parameterList.Add(output);

                object result = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_CheckIsSiteLatLongExisted]",
                                                      System.Data.CommandType.StoredProcedure,
                                                      parameterList);
                if (result != null)
                {
                    ret = (int)result;
                }

                // Runs after ret is set, so the returned scalar is captured before the error code
                // is checked.
                FunctionFactory.GetBusinessException(int.Parse(output.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                // As in the site-name check, only business exceptions are caught; other failures
                // pass through unwrapped.
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Get all programmers
        /// </summary>
        /// <param name="connectString">connection string</param>
        /// <param name="accountID">login account ID</param>
        /// <param name="sessionID">login session ID</param>
        /// <returns>list of programmers</returns>
        public List<Programmer> GetAllProgrammers(string connectString, int accountID, string sessionID)
        {
            // Rows are added as they are read, so the caller gets an empty list rather than null
            // when the procedure returns no programmers.
            List<Programmer> list = new List<Programmer>();
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", sessionID));
                parameterList.Add(error);

                // The using block disposes the connection, which also ends any reader still
                // attached to it if an exception leaves the loop early.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getProgrammers",
                                                       System.Data.CommandType.StoredProcedure,
                                                       parameterList);

                    // Each row becomes one Programmer; NullToZero and NullToEmpty turn database
                    // NULLs into 0 or an empty string, so no property is left null from a NULL
                    // column.
                    while (reader.Read())
                    {
                        Programmer programmer = new Programmer();
                        programmer.ID = FunctionFactory.NullToZero(reader["ID"]);
                        programmer.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        programmer.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        programmer.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        programmer.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        programmer.StationId = FunctionFactory.NullToZero(reader["stationId"]);
                        // The station's display name comes from the hostname column, not from a
                        // column named after the station.
                        programmer.StationName = FunctionFactory.NullToEmpty(reader["hostname"]);

                        list.Add(programmer);

                    }
                    // With ADO.NET, output parameters on a command are filled only after its data
                    // reader is closed, so the reader must be closed before error.Value is read on
                    // the next line.
                    reader.Close();

                    // Unlike the list methods further down, the error check here runs inside the
                    // using block, while the connection is still open.
                    FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
                }

            }
            catch (BusinessException ex)
            {
                // Business errors from the procedure's error code pass through unchanged; any
                // other exception falls to the wrapper below with message key 1047.
                throw ex;
            }
            catch (Exception ex)
            {
                // This rethrow parses error.Value again, or gives 0 if the failure happened
                // before the procedure set that value.
                throw new BusinessException(1047, Messages.GetMessageByKey(1047), ex, FunctionFactory.NullToZero(error.Value));
            }
            return list;
        }

        /// <summary>
        /// Check whether the Programmer name is duplicated.
        /// </summary>
        /// <param name="connectString">Connection string</param>
        /// <param name="accountID">Account ID</param>
        /// <param name="session">session ID</param>
        /// <param name="nameLang1">Language name 1</param>
        /// <param name="nameLang2">Language name 2</param>
        /// <param name="programmerId">0 for add programmer, other for update programmer</param>
        /// <returns>The duplicated programmer id or 0</returns>
        public int CheckProgrammerNameIsExist(string connectString, int accountID, string session, string nameLang1, string nameLang2, int programmerId)
        {
            // Created before the try block so the procedure's error code can be read after
            // ExecuteScalar returns.
            SqlParameter output = this.CreateErrorParameter();

            int ret = 0;
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", session));
                parameterList.Add(new SqlParameter("@namelang1", nameLang1));
                parameterList.Add(new SqlParameter("@namelang2", nameLang2));
                // The procedure receives the programmer's own id so that, on update, it can tell
                // the record being edited apart from a different programmer with the same name.
                parameterList.Add(new SqlParameter("@programmerid", programmerId));
                parameterList.Add(output);

                object result = DBHelper.ExecuteScalar(connectString, "usp_CheckProgrammerNameExist",
                                                      System.Data.CommandType.StoredProcedure,
                                                      parameterList);
                // Both checks are needed: null means no row at all, while DBNull.Value means a row
                // whose first column is NULL; either case leaves ret at 0, meaning no duplicate.
                if (result != null && result != DBNull.Value)
                {
                    ret = (int)result;
                }

                FunctionFactory.GetBusinessException(int.Parse(output.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1047, the same key GetAllProgrammers uses for its own
                // unexpected failures.
                throw new BusinessException(1047, Messages.GetMessageByKey(1047), ex);
            }
            return ret;
        }

        /// <summary>
        /// Insert new programmers
        /// </summary>
        /// <param name="connectString">connection string</param>
        /// <param name="accountID">login account ID</param>
        /// <param name="sessionID">login session ID</param>
        /// <param name="sqlXml">xml data</param>
        /// <param name="output">error programmer ID</param>
        public void InsertNewProgrammers(string connectString, int accountID, string sessionID, SqlXml sqlXml, ref int output)
        {

            // The error parameter is added last, after the procedure's own output parameter, so
            // that one keeps index 3 in the list.
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                // The code below reaches the error-programmer output parameter by index 3, so
                // adding or removing a parameter before it would point those lines at the wrong
                // parameter.
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", sessionID));
                // SqlXml.Value throws SqlNullValueException when the SqlXml is null; that
                // exception falls to the general catch and is wrapped with key 1048.
                parameterList.Add(new SqlParameter("@programmers", sqlXml.Value));
                // An Int output parameter through which the procedure reports which programmer in
                // the XML batch caused a problem; its Value is set to 0 before the call.
                parameterList.Add(new SqlParameter("@errorProgrammerID", SqlDbType.Int));
                parameterList[3].Direction = ParameterDirection.Output;
                parameterList[3].Value = 0;

                parameterList.Add(error);

                // ExecuteCommand runs the procedure without reading rows; results come back only
                // through the two output parameters.
                DBHelper.ExecuteCommand(connectString, "usp_createProgrammers",
                                                      System.Data.CommandType.StoredProcedure,
                                                      parameterList);
                // add error check for validate action
                if (!string.IsNullOrEmpty(parameterList[3].Value.ToString())) output = int.Parse(parameterList[3].Value.ToString());

                // The ref output has already been copied from parameter 3 before this check, so
                // the caller still receives the failing programmer id when this line raises an
                // exception. If the procedure returns NULL there, the value is DBNull, whose
                // ToString is empty, and output keeps the value the caller passed in.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Unexpected failures during the batch insert, including a null SqlXml or a
                // non-numeric output value, are reported under message key 1048.
                throw new BusinessException(1048, Messages.GetMessageByKey(1048), ex);
            }
        }

        /// <summary>
        /// Save programmer
        /// </summary>
        /// <param name="connectString">connection string</param>
        /// <param name="programmer">programmer</param>
        public void ModifyProgrammer(string connectString, Programmer programmer)
        {
            // Account and session are read from the Programmer object's CUserID and SessionID, not
            // passed as separate arguments as in the other methods.
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                // The error parameter is added first here, unlike the methods above; the procedure
                // receives parameters by name, so their order in the list does not matter.
                parameterList.Add(error);
                parameterList.Add(new SqlParameter("@accountId", programmer.CUserID));
                parameterList.Add(new SqlParameter("@session", programmer.SessionID));
                parameterList.Add(new SqlParameter("@programmerid", programmer.ID));
                // The update sends the station id, both names and both descriptions, so every one
                // of these fields on the Programmer is overwritten, including empty or default
                // values.
                parameterList.Add(new SqlParameter("@stationid", programmer.StationId));
                parameterList.Add(new SqlParameter("@namelang1", programmer.NameLang1));
                parameterList.Add(new SqlParameter("@namelang2", programmer.NameLang2));
                parameterList.Add(new SqlParameter("@desclang1", programmer.DescLang1));
                parameterList.Add(new SqlParameter("@desclang2", programmer.DescLang2));

                DBHelper.ExecuteCommand(connectString, "usp_updateProgrammer",
                                                      System.Data.CommandType.StoredProcedure,
                                                      parameterList);

                // Raised after the update command returns; whether a partial change is rolled back
                // depends on the procedure, which this method does not control.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1052 for unexpected update failures.
                throw new BusinessException(1052, Messages.GetMessageByKey(1052), ex);
            }
        }

        /// <summary>
        /// Delete programmer
        /// </summary>
        /// <param name="connectString">connection string</param>
        /// <param name="accountID">account id</param>
        /// <param name="session">session id</param>
        /// <param name="programmerID">the programmer id</param>
        public void DeleteProgrammer(string connectString, int accountID, string session, int programmerID)
        {
            // Uses the same pattern as ModifyProgrammer: the error parameter first, then account,
            // session and the programmer id to delete.
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(error);
                parameterList.Add(new SqlParameter("@accountId", accountID));
                parameterList.Add(new SqlParameter("@session", session));
                parameterList.Add(new SqlParameter("@programmerid", programmerID));

                DBHelper.ExecuteCommand(connectString, "usp_deleteProgrammer",
                                                      System.Data.CommandType.StoredProcedure,
                                                      parameterList);

                // A delete the procedure refuses is reported only through this error code, because
                // ExecuteCommand's result is not inspected.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1053 for unexpected delete failures.
                throw new BusinessException(1053, Messages.GetMessageByKey(1053), ex);
            }

        }
        /// <summary>
        /// get list of users information
        /// </summary>
        /// <param name="connectString">database connection</param>
        /// <param name="accountID">accountID</param>
        /// <param name="sessionID">the login session id</param>
        /// <param name="departmentId">department</param>
        /// <param name="startTime">start time</param>
        /// <param name="endTime">end time</param>      
        /// <returns>list of users</returns>
        public List<ListOfUsers> GetListOfUsersByCondition(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            // Stays empty when no user matches the department and time window.
            List<ListOfUsers> list = new List<ListOfUsers>();
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", sessionID));
                parameterList.Add(new SqlParameter("@departmentId", departmentId));
                // The start and end times are passed as strings without parsing, so their format
                // must be one the procedure can convert.
                parameterList.Add(new SqlParameter("@startTime", startTime));
                parameterList.Add(new SqlParameter("@endTime", endTime));

                // @timezone is sent only when the caller gives a non-empty value; otherwise the
                // procedure runs with no @timezone argument at all.
                if (!string.IsNullOrEmpty(timezone))
                {
                    parameterList.Add(new SqlParameter("@timezone", timezone));
                }

                // The error parameter is added after the optional timezone; because parameters are
                // named, its position does not affect the call.
                parameterList.Add(error);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The using block closes the connection even if mapping a row throws.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getListOfUsers",
                                                       System.Data.CommandType.StoredProcedure,
                                                       parameterList);
                    // Each row becomes one ListOfUsers; NULL columns become empty strings through
                    // NullToEmpty.
                    while (reader.Read())
                    {

                        ListOfUsers users = new ListOfUsers();
                        users.UserName1 = FunctionFactory.NullToEmpty(reader["username1"]);
                        users.UserName2 = FunctionFactory.NullToEmpty(reader["username2"]);
                        users.SerialNumber = FunctionFactory.NullToEmpty(reader["serialnumber"]);
                        users.DeptName1 = FunctionFactory.NullToEmpty(reader["deptname1"]);
                        users.DeptName2 = FunctionFactory.NullToEmpty(reader["deptname2"]);
                        users.GroupName1 = FunctionFactory.NullToEmpty(reader["groupname1"]);
                        users.GroupName2 = FunctionFactory.NullToEmpty(reader["groupname2"]);
                        users.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        users.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        users.Email = FunctionFactory.NullToEmpty(reader["email"]);
                        users.Telephone = FunctionFactory.NullToEmpty(reader["telephone"]);
						users.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                        // The key manager's name and number come from the MgrName and MgrPhone
                        // columns.
                        users.KeyMgrName = FunctionFactory.NullToEmpty(reader["MgrName"]);
                        users.KeyMgrNumber = FunctionFactory.NullToEmpty(reader["MgrPhone"]);

                        list.Add(users);

                    }
                    // The reader is closed before the error output is read; ADO.NET fills output
                    // parameters only after the reader closes.
                    reader.Close();
                }

                // This check runs after the using block has disposed the connection, so
                // error.Value is read from the parameter object alone.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1089 for unexpected failures in the users list.
                throw new BusinessException(1089, Messages.GetMessageByKey(1089), ex);
            }
            return list;
        }

        /// <summary>
        /// get list of locks
        /// </summary>
        /// <param name="connectString">database connection</param>
        /// <param name="accountID">accountID</param>
        /// <param name="sessionID">the login session id</param>
        /// <param name="departmentId">department id</param>
        /// <param name="startTime">start time</param>
        /// <param name="endTime">end time</param>
        /// <returns>list oflock</returns>
        public List<ListOfLocks> GeListOfLocksByCondition(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            // Filled one ListOfLocks per returned row; empty when nothing matches.
            List<ListOfLocks> list = new List<ListOfLocks>();
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", sessionID));
                parameterList.Add(new SqlParameter("@departmentId", departmentId));
                parameterList.Add(new SqlParameter("@startTime", startTime));
                parameterList.Add(new SqlParameter("@endTime", endTime));

                // As in the users list, @timezone is sent only when non-empty.
                if (!string.IsNullOrEmpty(timezone))
                {
                    parameterList.Add(new SqlParameter("@timezone", timezone));
                }

                parameterList.Add(error);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Returns lock rows for the department and the start/end window given as
                    // strings.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getListOfLocks",
                                                       System.Data.CommandType.StoredProcedure,
                                                       parameterList);
                    while (reader.Read())
                    {

                        ListOfLocks locks = new ListOfLocks();

                        //Lock Asset Type
                        int lockassetTypeId = FunctionFactory.NullToZero(reader["LockAssetTypeId"]);
                        // Used as the asset-type label unless the type id is 1 or 2, which swap in
                        // a localized message instead.
                        string lockassetType = FunctionFactory.NullToEmpty(reader["LockAssetTypeName"]);
                        // Example: LockAssetTypeId 1 gives the message text for
                        // "AssetType_FrontGate"; id 2 gives "AssetType_Guard"; an id of 3 or a
                        // NULL id (read as 0) keeps the LockAssetTypeName column as read.
                        if (lockassetTypeId == 1)
                        {
                            lockassetType = Dormenia.Common.Messages.GetMessageByKey("AssetType_FrontGate");
                        }
                        else if (lockassetTypeId == 2)
                        {
                            lockassetType = Dormenia.Common.Messages.GetMessageByKey("AssetType_Guard");
                        }
                        //Lock name append lock asset type
                        string nameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        // When nameLang1 is empty, NameLang1 is not assigned at all, so it keeps
                        // whatever default ListOfLocks gives it and gets no type suffix.
                        if (!string.IsNullOrEmpty(nameLang1))
                        {
                            // Example: a nameLang1 of "Door A" with label L becomes "Door A (L)".
                            locks.NameLang1 = nameLang1 + " (" + lockassetType + ")";
                        }
                        // Only the first-language name carries the asset-type suffix; nameLang2 is
                        // copied as read.
                        locks.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        locks.DepartmentName1 = FunctionFactory.NullToEmpty(reader["departmentName1"]);
                        locks.DepartmentName2 = FunctionFactory.NullToEmpty(reader["departmentName2"]);
                        // SiteId is read as a string through NullToEmpty, not as a number.
                        locks.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        locks.LockgroupName1 = FunctionFactory.NullToEmpty(reader["lockgroupName1"]);
                        locks.LockgroupName2 = FunctionFactory.NullToEmpty(reader["lockgroupName2"]);
                        locks.LocLang1 = FunctionFactory.NullToEmpty(reader["locLang1"]);
                        locks.LocLang2 = FunctionFactory.NullToEmpty(reader["locLang2"]);
                        locks.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        locks.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);

                        list.Add(locks);

                    }
                    // Closing the reader first lets the error output parameter be filled before
                    // the check after the using block.
                    reader.Close();
                }

                // Runs after the whole list is built, so a non-zero error code discards the rows
                // read so far.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1090 for unexpected failures in the locks list.
                throw new BusinessException(1090, Messages.GetMessageByKey(1090), ex);
            }
            return list;
        }

        /// <summary>
        /// get list of deleted user keys
        /// </summary>
        /// <param name="connectString">database connection</param>
        /// <param name="accountID">accountID</param>
        /// <param name="sessionID">the login session id</param>
        /// <param name="departmentId">department</param>
        /// <param name="startTime">start time</param>
        /// <param name="endTime">end time</param>
        /// <returns>list of deleted user keys</returns>
        public List<ListOfDeletedUserKeys> GetListOfDeletedUserKeysByCondition(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            // Also used by GetListOfBlacklistedUserKeys, which filters and relabels these rows, so
            // changes to this mapping affect that list too.
            List<ListOfDeletedUserKeys> list = new List<ListOfDeletedUserKeys>();
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", sessionID));
                parameterList.Add(new SqlParameter("@departmentId", departmentId));
                parameterList.Add(new SqlParameter("@startTime", startTime));
                parameterList.Add(new SqlParameter("@endTime", endTime));

                if (!string.IsNullOrEmpty(timezone))
                {
                    parameterList.Add(new SqlParameter("@timezone", timezone));
                }

                parameterList.Add(error);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Returns deleted user keys for the department and time window; the rows
                    // include a keyAction column that the blacklisted-keys method filters on.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getListOfDeletedUserkeys",
                                                       System.Data.CommandType.StoredProcedure,
                                                       parameterList);
                    while (reader.Read())
                    {

                        ListOfDeletedUserKeys keys = new ListOfDeletedUserKeys();
                        keys.KeyName1 = FunctionFactory.NullToEmpty(reader["keyName1"]);
                        keys.KeyName2 = FunctionFactory.NullToEmpty(reader["keyName2"]);
                        keys.KeygroupName1 = FunctionFactory.NullToEmpty(reader["keygroupName1"]);
                        keys.KeygroupName2 = FunctionFactory.NullToEmpty(reader["keygroupName2"]);
                        keys.DepartmentName1 = FunctionFactory.NullToEmpty(reader["departmentName1"]);
                        keys.DepartmentName2 = FunctionFactory.NullToEmpty(reader["departmentName2"]);
                        keys.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        keys.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        keys.UserName1 = FunctionFactory.NullToEmpty(reader["userName1"]);
                        keys.UserName2 = FunctionFactory.NullToEmpty(reader["userName2"]);
                        // The creation or deletion date is kept as a string, formatted however the
                        // reader value converts.
                        keys.CDate = FunctionFactory.NullToEmpty(reader["cdate"]);
                        keys.SerialNumber = FunctionFactory.NullToEmpty(reader["SerialNumber"]);
                        keys.KeyAction = FunctionFactory.NullToEmpty(reader["keyAction"]);
                        keys.AcctNameLang1 = FunctionFactory.NullToEmpty(reader["acctNameLang1"]);
                        keys.AcctNameLang2 = FunctionFactory.NullToEmpty(reader["acctNameLang2"]);
                        keys.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                        // DelReason is read as a string and converted only when it is non-empty; a
                        // missing reason becomes 0, which maps to "keyReturned" below.
                        var delReason = FunctionFactory.NullToEmpty(reader["DelReason"]);
                        keys.DeletedReason = 0;
                        if (!string.IsNullOrEmpty(delReason))
                        {
                            keys.DeletedReason = FunctionFactory.NullToZero(delReason);
                        }
                        // BlacklistedReason is assigned only when BLKReason is non-empty;
                        // otherwise it keeps the entity's default value.
                        var blkReason = FunctionFactory.NullToEmpty(reader["BLKReason"]);
                        if (!string.IsNullOrEmpty(blkReason))
                        {
                            keys.BlacklistedReason = FunctionFactory.NullToZero(blkReason);
                        }
                        // Default message key, kept whenever neither switch below matches the
                        // reason codes.
                        string deletedAdd = "keyStolen";
                        // Reason 5 defers to the blacklisted reason. Example: DelReason "5" with
                        // BLKReason "2" gives "keyLost"; BLKReason "9" leaves the default
                        // "keyStolen".
                        if (keys.DeletedReason == 5)
                        {
                            switch (keys.BlacklistedReason)
                            {
                                case 1:
                                    deletedAdd = "keyStolen";
                                    break;
                                case 2:
                                    deletedAdd = "keyLost";
                                    break;
                                case 3:
                                    deletedAdd = "keyDamaged";
                                    break;
                                case 4:
                                    deletedAdd = "keyDefective";
                                    break;
                                case 5:
                                    deletedAdd = "keyNonCom";
                                    break;
                            }
                        }
                        else
                        {
                            // Example: DelReason "4" gives "keyBlacklistedBySMS", and "6" gives
                            // "keyDamaged"; a value such as 7 matches no case and keeps
                            // "keyStolen".
                            switch (keys.DeletedReason)
                            {
                                case 0:
                                    deletedAdd = "keyReturned";
                                    break;
                                case 1:
                                    deletedAdd = "keyLost";
                                    break;
                                case 2:
                                    deletedAdd = "keyDefective";
                                    break;
                                case 3:
                                    deletedAdd = "keyStolen";
                                    break;
                                case 4:
                                    deletedAdd = "keyBlacklistedBySMS";
                                    break;
                                case 6:
                                    deletedAdd = "keyDamaged";
                                    break;
                            }
                        }
                        // The chosen key is resolved through Messages.GetMessageByKey with no
                        // language argument, unlike the explicit language lookup in the
                        // blacklisted list.
                        keys.DeleteReasonDesc = Messages.GetMessageByKey(deletedAdd);

                        list.Add(keys);

                    }
                    // As in the other readers, it is closed so the error output parameter is
                    // filled before it is checked.
                    reader.Close();
                }

                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1091; GetListOfBlacklistedUserKeys reuses the same key for its
                // own failures.
                throw new BusinessException(1091, Messages.GetMessageByKey(1091), ex);
            }
            return list;
        }

        /// <summary>
        /// Builds the blacklisted-key list from GetListOfDeletedUserKeysByCondition instead of a
        /// separate procedure, keeping only rows whose KeyAction is "Blacklisted" and relabelling
        /// their descriptions.
        /// </summary>
        public List<ListOfBlacklistedUserKeys> GetListOfBlacklistedUserKeys(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            List<ListOfBlacklistedUserKeys> list = new List<ListOfBlacklistedUserKeys>();
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                // Any BusinessException from the deleted-keys query, including its 1091 wrapper,
                // reaches the first catch below and is rethrown unchanged.
                var tempKeys = GetListOfDeletedUserKeysByCondition(connectString, accountID, sessionID, departmentId, startTime, endTime, timezone);

                if (tempKeys != null && tempKeys.Count > 0)
                {
                    // The comparison is an exact, case-sensitive string match, so a KeyAction of
                    // "blacklisted" would be dropped.
                    tempKeys = tempKeys.FindAll(l => l.KeyAction == "Blacklisted");

                    if (tempKeys != null && tempKeys.Count > 0)
                    {
                        foreach (var tempKey in tempKeys)
                        {
                            // This mapping differs from the deleted-keys list: 2 gives
                            // "keyMisplaced", 4 gives "keyBlacklistedByInvalidAccess", and codes
                            // 5, 6 or higher keep "keyReturned"; BlacklistedReason is not
                            // consulted.
                            string deletedAdd = "keyReturned";
                            switch (tempKey.DeletedReason)
                            {
                                case 0:
                                    deletedAdd = "keyReturned";
                                    break;
                                case 1:
                                    deletedAdd = "keyLost";
                                    break;
                                case 2:
                                    deletedAdd = "keyMisplaced";
                                    break;
                                case 3:
                                    deletedAdd = "keyStolen";
                                    break;
                                case 4:
                                    deletedAdd = "keyBlacklistedByInvalidAccess";
                                    break;
                            }
                            // Overwrites the DescLang1 read from the database on the same object,
                            // using the message for the resolved key looked up under "English".
                            // Example: DeletedReason 3 stores the "keyStolen" message.
                            tempKey.DescLang1 = Messages.GetMessageByKey("English", deletedAdd);

                            var blacklistedUserKey = new ListOfBlacklistedUserKeys();
                            // Each filtered row is converted into a new ListOfBlacklistedUserKeys
                            // through ToBlacklistObject after its DescLang1 has been replaced, so
                            // the converted object sees the relabelled text.
                            blacklistedUserKey.ToBlacklistObject(tempKey);
                            list.Add(blacklistedUserKey);
                        }
                    }
                }

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-business failures here, such as one thrown by ToBlacklistObject or the
                // message lookup, are wrapped with key 1091.
                throw new BusinessException(1091, Messages.GetMessageByKey(1091), ex);
            }
            return list;
        }

        /// <summary>
        /// get list of deleted locks
        /// </summary>
        /// <param name="connectString">database connection</param>
        /// <param name="accountID">accountID</param>
        /// <param name="sessionID">the login session id</param>
        /// <param name="departmentId">department id</param>
        /// <param name="startTime">start time</param>
        /// <param name="endTime">end time</param>
        /// <returns>list of deleted locks</returns>
        public List<ListOfDeletedLocks> GetListOfDeletedLocksByCondition(string connectString, int accountID, string sessionID, int departmentId, string startTime, string endTime, string timezone = "")
        {
            // One ListOfDeletedLocks per row from the deleted-locks procedure; empty when nothing
            // matches.
            List<ListOfDeletedLocks> list = new List<ListOfDeletedLocks>();
            SqlParameter error = this.CreateErrorParameter();
            try
            {
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@accountid", accountID));
                parameterList.Add(new SqlParameter("@session", sessionID));
                parameterList.Add(new SqlParameter("@departmentId", departmentId));
                parameterList.Add(new SqlParameter("@startTime", startTime));
                parameterList.Add(new SqlParameter("@endTime", endTime));

                // The optional @timezone follows the same rule as the other list methods: it is
                // sent only when non-empty.
                if (!string.IsNullOrEmpty(timezone))
                {
                    parameterList.Add(new SqlParameter("@timezone", timezone));
                }

                parameterList.Add(error);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Returns deleted locks for the department and string time window.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getListOfDeletedLocks",
                                                       System.Data.CommandType.StoredProcedure,
                                                       parameterList);
                    while (reader.Read())
                    {

                        ListOfDeletedLocks locks = new ListOfDeletedLocks();

                        //Lock Asset Type
                        int lockassetTypeId = FunctionFactory.NullToZero(reader["LockAssetTypeId"]);
                        // Uses the same asset-type labelling as GeListOfLocksByCondition: ids 1
                        // and 2 become localized messages, and any other id keeps this column.
                        string lockassetType = FunctionFactory.NullToEmpty(reader["LockAssetTypeName"]);
                        if (lockassetTypeId == 1)
                        {
                            lockassetType = Dormenia.Common.Messages.GetMessageByKey("AssetType_FrontGate");
                        }
                        else if (lockassetTypeId == 2)
                        {
                            lockassetType = Dormenia.Common.Messages.GetMessageByKey("AssetType_Guard");
                        }
                        //Lock name append lock asset type
                        string nameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        // An empty nameLang1 leaves NameLang1 unassigned and without the "(type)"
                        // suffix.
                        if (!string.IsNullOrEmpty(nameLang1))
                        {
                            locks.NameLang1 = nameLang1 + " (" + lockassetType + ")";
                        }
                        locks.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        locks.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        // The group names come from groupName1/groupName2 here, where the
                        // live-lock list reads lockgroupName1/lockgroupName2.
                        locks.GroupName1 = FunctionFactory.NullToEmpty(reader["groupName1"]);
                        locks.GroupName2 = FunctionFactory.NullToEmpty(reader["groupName2"]);
                        locks.DepartmentName1 = FunctionFactory.NullToEmpty(reader["departmentName1"]);
                        locks.DepartmentName2 = FunctionFactory.NullToEmpty(reader["departmentName2"]);
                        locks.LocLang1 = FunctionFactory.NullToEmpty(reader["locLang1"]);
                        locks.LocLang2 = FunctionFactory.NullToEmpty(reader["locLang2"]);
                        locks.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        locks.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        // The date and the serial number are kept as strings from the reader.
                        locks.CDate = FunctionFactory.NullToEmpty(reader["cdate"]);
                        locks.Serialnumber = FunctionFactory.NullToEmpty(reader["serialnumber"]);
                        locks.AcctNameLang1 = FunctionFactory.NullToEmpty(reader["acctNameLang1"]);
                        locks.AcctNameLang2 = FunctionFactory.NullToEmpty(reader["acctNameLang2"]);
                        list.Add(locks);

                    }
                    // Closed before the error check after the using block, so the output parameter
                    // is populated.
                    reader.Close();
                }

                // A non-zero error code raises an exception here and discards the rows already
                // read.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Uses message key 1092 for unexpected failures in the deleted-locks list.
                throw new BusinessException(1092, Messages.GetMessageByKey(1092), ex);
            }
            return list;
        }
    }
}
