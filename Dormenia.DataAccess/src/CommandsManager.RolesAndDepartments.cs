/*
 * Wraps the database calls for system menus, system roles and departments, and every public method
 * follows the same pattern. It builds a SqlParameter list that ends with a fresh return-value
 * parameter from CreateErrorParameter. It then runs the command through DBHelper, either as a data
 * reader over a connection the method owns or as a non-query through ExecuteCommand, and maps any
 * rows to SysMenu or Department objects with FunctionFactory's conversion helpers. Finally it
 * hands the procedure's parsed return code to FunctionFactory.GetBusinessException. No state is
 * kept between calls: the connection string and caller identity arrive as arguments on each call.
 */
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

namespace Dormenia.DataAccess
{
    /// <summary>
    /// Commands Manager Class
    /// </summary>
    public partial class CommandsManager
    {
        #region Menu/SysRoles Management
        /// <summary>
        /// Get all sysmenus entities info from DB, only used for Management UI
        /// </summary>
        /// <param name="accountID">user acct id</param>
        /// <param name="session">user session id</param>
        /// <returns>list of sysmenus entity info, empty list possible</returns>
        public List<SysMenu> GetSysMenus(string connectString, int accountID, string session)
        {
            // Starts empty and is returned unchanged when the procedure yields no rows, so callers
            // get an empty list, not null.
            List<SysMenu> sysmenuList = new List<SysMenu>();
            // Created before the try so the same instance is both sent with the command and read
            // back once the reader has been closed.
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Names must match the procedure's declared parameters. The return-value parameter
                // travels in the same list so DBHelper attaches it to the command along with the
                // inputs.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                {
                    new SqlParameter("@AccountId", accountID),
                    new SqlParameter("@Session", session),
                    outErrParam
                };

                // Disposing the connection at the end of the using block also closes it when
                // mapping a row throws before reader.Close is reached.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // DBHelper receives an open-able connection rather than the connection string
                    // here, so this method, not DBHelper, decides when the connection is released.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetSysMenus]", CommandType.StoredProcedure, sqlParameters);
                    while (reader.Read())
                    {
                        SysMenu menuEntity = new SysMenu();
                        // Each column goes through a FunctionFactory helper instead of a direct
                        // cast: numeric fields use NullToZero and text fields use NullToEmpty.
                        menuEntity.ID = FunctionFactory.NullToZero(reader["ID"]);
                        menuEntity.MenuKey = FunctionFactory.NullToEmpty(reader["MenuKey"]);
                        menuEntity.MenuName = FunctionFactory.NullToEmpty(reader["MenuName"]);
                        menuEntity.ParentID = FunctionFactory.NullToZero(reader["ParentID"]);
                        menuEntity.LevelID = FunctionFactory.NullToZero(reader["LevelID"]);
                        menuEntity.StatusId = FunctionFactory.NullToZero(reader["StatusId"]);
                        menuEntity.PlatformType = FunctionFactory.NullToZero(reader["PlatformType"]);
                        // Both timestamps are stored as strings in month/day/year order with a
                        // 24-hour clock. In a .NET custom format the '/' is replaced by the
                        // current culture's date separator, so the text can differ between server
                        // cultures.
                        menuEntity.CreatedDate = FunctionFactory.NullToNow(reader["CDate"]).ToString("MM/dd/yyyy HH:mm:ss");
                        menuEntity.ModifiedDate = FunctionFactory.NullToNow(reader["MDate"]).ToString("MM/dd/yyyy HH:mm:ss");
                        sysmenuList.Add(menuEntity);
                    }
                    // The reader must be closed before outErrParam is read. ADO.NET fills
                    // return-value and output parameters only after the reader's results are
                    // consumed and closed, so reading Value earlier would not give the procedure's
                    // return code.
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Lets a BusinessException raised by the status check pass through as is, so the
                // generic handler below does not wrap it again under code 1000026.
                throw be;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a BusinessException with code 1000026 and the original
                // as inner exception. This includes connection errors, a missing column during
                // mapping, or int.Parse failing on the return code.
                throw new BusinessException(1000026, Messages.GetMessageByKey(1000026), ex);
            }
            // Reached only when nothing was thrown. The list holds one SysMenu per row, in the
            // order the procedure produced them.
            return sysmenuList;
        }

        /// <summary>
        /// Create new a role and assign its menu lists, for management only
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="roleXml"></param>
        public void InsertSysRole(string connectString, int accountID, string sessionID, string roleXml)
        {
            // A new return-value parameter is needed per call because a SqlParameter can belong to
            // only one parameter collection at a time.
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // The whole role definition, including its menus, travels as one XML string. This
                // method neither parses nor validates it, so its shape is whatever
                // usp_CreateSysRoles accepts.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                {
                    new SqlParameter("@AccountId", accountID),
                    new SqlParameter("@Session", sessionID),
                    new SqlParameter("@RoleXml", roleXml), 
                    outErrParam
                };

                // ExecuteCommand takes the connection string, so DBHelper manages the connection
                // for this non-query call. No rows are read; only the return code is inspected
                // afterwards.
                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_CreateSysRoles]", CommandType.StoredProcedure, sqlParameters);

                //check business error, throwexception
                FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                // Passes business errors from the return-code check through without rewrapping
                // them under 1000021.
                throw be;
            }
            catch (Exception ex)
            {
                // All other failures, SQL errors included, surface to callers as code 1000021 with
                // the original exception kept as inner exception.
                throw new BusinessException(1000021, Messages.GetMessageByKey(1000021), ex);
            }
        }

        /// <summary>
        /// Update existing role and assign its menu lists, for management only
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="sysRoleID"></param>
        /// <param name="roleName"></param>
        /// <param name="roleDescr"></param>
        /// <param name="menuIds"></param>
        public void UpdateSysRole(string connectString, int accountID, string sessionID, int sysRoleID, string roleName, string roleDescr, string menuIds)
        {
            // Fresh return-value parameter for this command, read only after ExecuteCommand has
            // finished.
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Unlike InsertSysRole, the role arrives as separate fields. menuIds is forwarded
                // as one string without any parsing here, so its format is defined by
                // usp_UpdateSysRoles.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                {
                    new SqlParameter("@AccountId", accountID),
                    new SqlParameter("@Session", sessionID),
                    new SqlParameter("@RoleId", sysRoleID),
                    new SqlParameter("@RoleName", roleName),
                    new SqlParameter("@Descriptions", roleDescr),
                    new SqlParameter("@MenuIds", menuIds), 
                    outErrParam
                };

                // Business failures are detected only through the return code read afterwards. A
                // SQL error raised during execution surfaces here as an exception and takes the
                // generic branch instead.
                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_UpdateSysRoles]", CommandType.StoredProcedure, sqlParameters);

                //check business error, throwexception
                FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                // Rethrows business errors unchanged so they keep their own code rather than
                // 1000022.
                throw be;
            }
            catch (Exception ex)
            {
                // Wraps every non-business failure of the update as code 1000022.
                throw new BusinessException(1000022, Messages.GetMessageByKey(1000022), ex);
            }
        }

        /// <summary>
        /// Delete an role and it's sub menu items, for management only
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="sysRoleID"></param>
        public void DeleteSysRole(string connectString, int accountID, string sessionID, int sysRoleID)
        {
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Only the role id selects what is removed. This method makes no call to
                // CheckSysRoleInUse itself, so a caller that must avoid deleting a role still
                // assigned to accounts has to check first.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                {
                    new SqlParameter("@AccountId", accountID),
                    new SqlParameter("@Session", sessionID),
                    new SqlParameter("@RoleId", sysRoleID), 
                    outErrParam
                };

                // Non-query call; whether anything was actually deleted is not reported back to
                // this method except through the return code.
                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_DeleteSysRoles]", CommandType.StoredProcedure, sqlParameters);

                //check business error, throwexception
                FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                // Keeps business errors from the status check intact instead of recoding them as
                // 1000023.
                throw be;
            }
            catch (Exception ex)
            {
                // Code 1000023 is also used by CheckSysRoleInUse, so the code alone does not tell
                // which of the two calls failed.
                throw new BusinessException(1000023, Messages.GetMessageByKey(1000023), ex);
            }
        }

        /// <summary>
        /// return true if roleName is existed in DB, otherwisse, return false
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool CheckSysRoleNameExisted(string connectString, int accountID, string sessionID, string roleName)
        {
            // Stays false when the procedure returns no rows.
            bool isNameExisted = false;
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                {
                    new SqlParameter("@AccountId", accountID),
                    new SqlParameter("@Session", sessionID),
                    new SqlParameter("@RoleName", roleName), 
                    outErrParam
                };

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Only the presence of rows matters here; no column of the result is read.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_CheckIsSysRoleNameExisted]", CommandType.StoredProcedure, sqlParameters);
                    // Any row flips the flag, so one match and many matches both give true. The
                    // loop still drains all rows before the reader is closed.
                    while (reader.Read())
                    {
                        isNameExisted = true;
                    }
                    // Closed before the return code is read, for the same reason as in
                    // GetSysMenus.
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors pass through with their own code.
                throw be;
            }
            catch (Exception ex)
            {
                // Other failures of the name check are reported as 1000024.
                throw new BusinessException(1000024, Messages.GetMessageByKey(1000024), ex);
            }
            // A business error thrown by the status check exits before this line, so a true or
            // false result is returned only when the return code passed.
            return isNameExisted;
        }

        /// <summary>
        /// Check if there is a account assigned to the role, for management only
        /// return TRUE if have an account assigned to the role. otherwise FALSE;
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="sysRoleID"></param>
        /// <returns></returns>
        public bool CheckSysRoleInUse(string connectString, int accountID, string sessionID, int sysRoleID)
        {
            // False unless the procedure returns at least one row.
            bool isInUsed = false;
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                {
                    new SqlParameter("@AccountId", accountID),
                    new SqlParameter("@Session", sessionID),
                    new SqlParameter("@RoleId", sysRoleID), 
                    outErrParam
                };

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Yields true as soon as usp_CheckRole2Accounts produces any row; the row's
                    // contents are ignored, so the count of linked accounts is not available from
                    // this method.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_CheckRole2Accounts]", CommandType.StoredProcedure, sqlParameters);
                    while (reader.Read())
                    {
                        // Repeated assignment is harmless; the loop keeps reading only to consume
                        // the whole result before closing.
                        isInUsed = true;
                    }
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // Shares code 1000023 with DeleteSysRole.
                throw new BusinessException(1000023, Messages.GetMessageByKey(1000023), ex);
            }
            // Returned only after the return-code check has passed.
            return isInUsed;
        }

        #endregion

        private SqlParameter CreateErrorParameter()
        {
            return new SqlParameter("@errorIndex", SqlDbType.BigInt)
            {
                Direction = ParameterDirection.ReturnValue
            };
        }

        #region departments

        /// <summary>
        /// get all the department with hierarchical levels from the database.
        /// </summary>
        /// <returns>department list</returns>
        public List<Department> GetAllDepartments(string connectString, int accountID, string sessionID)
        {
            // Returned empty when the procedure yields no rows.
            List<Department> departs = new List<Department>();
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Sends the caller's account and session; which departments are visible is decided
                // inside usp_getDepartments.
                List<SqlParameter> sqlParameters = new List<SqlParameter> { 
                    new SqlParameter("@accountid", accountID), 
                    new SqlParameter("@session", sessionID), 
                    outErrParam };

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The procedure name has no schema prefix, unlike the role calls, so SQL
                    // Server resolves it through the connecting user's default schema before dbo.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getDepartments", CommandType.StoredProcedure, sqlParameters);
                    while (reader.Read())
                    {
                        Department department = new Department();
                        // This is the widest department mapping in the file, including parent
                        // names in both languages, direction and SMS/NOC contact fields. The other
                        // read methods fill only subsets and leave the remaining properties at
                        // their defaults.
                        department.ID = FunctionFactory.NullToZero(reader["ID"]);
                        department.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        department.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        department.LocLang1 = FunctionFactory.NullToEmpty(reader["locLang1"]);
                        department.LocLang2 = FunctionFactory.NullToEmpty(reader["locLang2"]);
                        department.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        department.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        department.DepartName = FunctionFactory.NullToEmpty(reader["parentid"]);
                        department.ParentNameLang1 = FunctionFactory.NullToEmpty(reader["pNameLang1"]);
                        department.ParentNameLang2 = FunctionFactory.NullToEmpty(reader["pNameLang2"]);
                        department.ParentID = FunctionFactory.NullToZero(reader["parentid"]);
                        department.DirectionKey = FunctionFactory.NullToZero(reader["directionKey"]);
                        department.DirectionName = FunctionFactory.NullToEmpty(reader["DirectionName"]);
                        department.SMS_AreaCode = FunctionFactory.NullToEmpty(reader["SMS_AreaCode"]);
                        department.SMS_PhoneNumber = FunctionFactory.NullToEmpty(reader["SMS_PhoneNumber"]);
                        department.SMS_IP = FunctionFactory.NullToEmpty(reader["SMS_IP"]);
                        department.NOC_Email = FunctionFactory.NullToEmpty(reader["NOC_Email"]);
                        departs.Add(department);
                    }
                    // Closed before the return code is read, for the same reason as in
                    // GetSysMenus.
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                // There is no separate BusinessException catch in this method. A business error
                // from the status check is caught here too and replaced by code 1046, with the
                // original as inner exception and the return code passed as the extra argument.
                throw new BusinessException(1046, Messages.GetMessageByKey(1046), ex, FunctionFactory.NullToZero(outErrParam.Value));
            }

            // Reached only when no exception escaped.
            return departs;
        }

        /// <summary>
        /// query sp for getting department list based on account id
        /// </summary>
        /// <param name="accountID">a specific account id</param>
        /// <param name="sessionID">session id for permission check</param>
        /// <returns>a list of department, empty in case none was found</returns>
        public List<Department> GetDepartsByAccountID(string connectString, int accountID, string sessionID)
        {
            // Empty list when the account has no departments visible to it.
            List<Department> departs = new List<Department>();
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Sends one account id and the session; the four-argument overload separates the
                // queried account from the current user's account and session.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                { 
                    new SqlParameter("@accountid", accountID), 
                    new SqlParameter("@session", sessionID), 
                    outErrParam 
                };

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Uses usp_getDepts, a different procedure from both GetAllDepartments and the
                    // four-argument overload, so the result columns differ as well.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getDepts", CommandType.StoredProcedure, sqlParameters);
                    while (reader.Read())
                    {
                        Department department = new Department();
                        department.ID = FunctionFactory.NullToZero(reader["ID"]);
                        // Text fields use the NullToEmptyTrimEnd helper rather than the
                        // NullToEmpty used in GetAllDepartments, so the same department can carry
                        // differently converted names depending on which method loaded it.
                        department.NameLang1 = FunctionFactory.NullToEmptyTrimEnd(reader["nameLang1"]);
                        department.NameLang2 = FunctionFactory.NullToEmptyTrimEnd(reader["nameLang2"]);
                        // DepartmentLevel is filled from the hlevel column; GetAllDepartments
                        // leaves this property unset.
                        department.DepartmentLevel = FunctionFactory.NullToZero(reader["hlevel"]);
                        department.ParentID = FunctionFactory.NullToZero(reader["parentid"]);
                        // Only one parent name column is returned, and it goes into
                        // ParentNameLang1; ParentNameLang2 keeps its default.
                        department.ParentNameLang1 = FunctionFactory.NullToEmptyTrimEnd(reader["parentName"]);
                        department.DescLang1 = FunctionFactory.NullToEmptyTrimEnd(reader["descLang1"]);
                        department.DescLang2 = FunctionFactory.NullToEmptyTrimEnd(reader["descLang2"]);
                        departs.Add(department);
                    }
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // All other failures become code 1008.
                throw new BusinessException(1008, Messages.GetMessageByKey(1008), ex);
            }

            return departs;
        }

        /// <summary>
        /// query sp for getting department list based on account id
        /// </summary>
        /// <param name="accountID">a specific account id</param>
        /// <param name="currSessionID">session id for permission check</param>
        /// <param name="currAccountId">account id of the current user</param>
        /// <returns>a list of department, empty in case none was found</returns>
        public List<Department> GetDepartsByAccountID(string connectString, int accountID, string currSessionID, int currAccountId)
        {
            // Empty when no department matches.
            List<Department> departs = new List<Department>();
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Three identities are sent: @accountid is the account whose departments are
                // listed, while @currsession and @curraccountid describe the user making the
                // request.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                { 
                    new SqlParameter("@accountid", accountID), 
                    new SqlParameter("@currsession", currSessionID),
                    new SqlParameter("@curraccountid", currAccountId),
                    outErrParam 
                };

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The result is read over a connection owned by the using block, and the
                    // reader is closed before the return code is parsed.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getDepartmentsByAccountID", CommandType.StoredProcedure, sqlParameters);
                    while (reader.Read())
                    {
                        Department department = new Department();
                        // Only id, both names and level are mapped. Parent, description, location
                        // and contact properties stay at their defaults.
                        department.ID = FunctionFactory.NullToZero(reader["ID"]);
                        department.NameLang1 = FunctionFactory.NullToEmptyTrimEnd(reader["nameLang1"]);
                        department.NameLang2 = FunctionFactory.NullToEmptyTrimEnd(reader["nameLang2"]);
                        department.DepartmentLevel = FunctionFactory.NullToZero(reader["hlevel"]);
                        departs.Add(department);
                    }
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // Same code 1008 as the three-argument overload, so the two are indistinguishable
                // by code.
                throw new BusinessException(1008, Messages.GetMessageByKey(1008), ex);
            }
            return departs;
        }

        /// <summary>
        /// query sp for getting department list based on a specific department id
        /// </summary>
        /// <param name="departmentID">a specific department id</param>
        /// <returns>a list of department, empty in case none was found</returns>
        public List<Department> GetChildByDepartmentID(string connectString, int departmentID)
        {
            // Empty when the department has no matching rows.
            List<Department> departs = new List<Department>();
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // Takes only the department id; no account or session is sent, so this lookup is
                // not tied to a caller's session.
                List<SqlParameter> sqlParameters = new List<SqlParameter> { new SqlParameter("@deptid", departmentID), outErrParam };

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Procedure call with a single input plus the return-value parameter.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getDeptsByDeptID", CommandType.StoredProcedure, sqlParameters);
                    while (reader.Read())
                    {
                        Department department = new Department();
                        department.ID = FunctionFactory.NullToZero(reader["ID"]);
                        department.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        department.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        department.ParentID = FunctionFactory.NullToZero(reader["parentid"]);
                        // Column names differ from GetAllDepartments (PName1, Descr1, Location1,
                        // LevelNumber), so each mapping must follow its own procedure's result set
                        // rather than a shared column list.
                        department.ParentNameLang1 = FunctionFactory.NullToEmpty(reader["PName1"]);
                        department.ParentNameLang2 = FunctionFactory.NullToEmpty(reader["PName2"]);
                        department.DescLang1 = FunctionFactory.NullToEmpty(reader["Descr1"]);
                        department.DescLang2 = FunctionFactory.NullToEmpty(reader["Descr2"]);
                        department.LocLang1 = FunctionFactory.NullToEmpty(reader["Location1"]);
                        department.LocLang2 = FunctionFactory.NullToEmpty(reader["Location2"]);
                        department.DepartmentLevel = FunctionFactory.NullToZero(reader["LevelNumber"]);
                        department.DirectionKey = FunctionFactory.NullToZero(reader["directionKey"]);
                        department.DirectionName = FunctionFactory.NullToEmpty(reader["DirectionName"]);
                        department.SMS_AreaCode = FunctionFactory.NullToEmpty(reader["SMS_AreaCode"]);
                        department.SMS_PhoneNumber = FunctionFactory.NullToEmpty(reader["SMS_PhoneNumber"]);
                        department.SMS_IP = FunctionFactory.NullToEmpty(reader["SMS_IP"]);
                        department.NOC_Email = FunctionFactory.NullToEmpty(reader["NOC_Email"]);
                        departs.Add(department);
                    }
                    // Closed before the return code is read, for the same reason as in
                    // GetSysMenus.
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // The handler adds the procedure's return value as an extra argument. It holds
                // whatever status was set before the failure, or 0 when none was set.
                throw new BusinessException(1021, Messages.GetMessageByKey(1021), ex, FunctionFactory.NullToZero(outErrParam.Value));
            }
            // Returned only after the status check passed.
            return departs;
        }

        /// <summary>
        /// Query the full list of ancestors for the current department id
        /// </summary>
        /// <param name="departmentID"></param>
        /// <param name="isIncludeChild"></param>
        /// <returns></returns>
        public List<Department> GetParentDeptsByChildDeptID(string connectString, int departmentID, bool isIncludeChild)
        {
            // Empty when the query returns no rows.
            List<Department> deptList = new List<Department>();
            SqlParameter outErrParam = CreateErrorParameter();
            try
            {
                // The same @deptid parameter is referenced twice in the exclusive query below; one
                // SqlParameter covers both uses because SQL Server binds parameters by name.
                List<SqlParameter> sqlParameters = new List<SqlParameter> { new SqlParameter("@deptid", departmentID), outErrParam };


                // Chooses between two queries over the table function. For example, with
                // departmentID 7 and isIncludeChild true, the row with ID 7 comes back together
                // with the function's other rows. With false, the WHERE ID!=@deptid clause drops
                // that row and leaves only the others.
                string sqlText = isIncludeChild ?
                "SELECT ID,NameLang1,StatusId,ParentId FROM dbo.ufn_GetInvertedTreeByDeptId(@deptid)"
                : "SELECT ID,NameLang1,StatusId,ParentId FROM dbo.ufn_GetInvertedTreeByDeptId(@deptid) WHERE ID!=@deptid";

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // This is the only call in the file that uses CommandType.Text. The
                    // return-value parameter is still attached and its value is parsed afterwards,
                    // as for the procedure calls.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, sqlText, CommandType.Text, sqlParameters);
                    while (reader.Read())
                    {
                        Department department = new Department();
                        // StatusId is selected but never mapped; only id, name and parent id are
                        // set on each Department.
                        department.ID = FunctionFactory.NullToZero(reader["ID"]);
                        department.NameLang1 = FunctionFactory.NullToEmpty(reader["NameLang1"]);
                        department.NameLang2 = FunctionFactory.NullToEmpty(reader["NameLang1"]);
                        department.ParentID = FunctionFactory.NullToZero(reader["ParentId"]);
                        deptList.Add(department);
                    }
                    // Closed before the return code is read, as in the other reader methods.
                    reader.Close();

                    //check business error, throwexception
                    FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // Uses code 1021, the same as GetChildByDepartmentID.
                throw new BusinessException(1021, Messages.GetMessageByKey(1021), ex, FunctionFactory.NullToZero(outErrParam.Value));
            }
            // Returned only when no exception escaped.
            return deptList;
        }

        /// <summary>
        /// New a department for declaration
        /// </summary>
        /// <param name="depart"></param>
        public void InsertNewDepart(string connectString, Department depart)
        {
            // Fresh return-value parameter for this command.
            SqlParameter outErrParam = CreateErrorParameter();
            try
            {
                // Account and session come from the Department object, so depart.AccountID and
                // depart.SessionID must be set before calling; ModifyDepartment takes them as
                // arguments instead. Both location parameters are always sent as empty strings,
                // whatever LocLang1 and LocLang2 hold.
                List<SqlParameter> sqlParameters = new List<SqlParameter> { 
                    new SqlParameter("@accountid", depart.AccountID), 
                    new SqlParameter("@session", depart.SessionID), 
                    new SqlParameter("@parentid", depart.ParentID), 
                    new SqlParameter("@namelang1", depart.NameLang1), 
                    new SqlParameter("@namelang2", depart.NameLang2), 
                    new SqlParameter("@descLang1", depart.DescLang1), 
                    new SqlParameter("@descLang2", depart.DescLang2), 
                    new SqlParameter("@locLang1", string.Empty),
                    new SqlParameter("@locLang2", string.Empty),
                    new SqlParameter("@directionName", depart.DirectionName),
                    new SqlParameter("@SMS_AreaCode", depart.SMS_AreaCode),
                    new SqlParameter("@SMS_PhoneNumber", depart.SMS_PhoneNumber),
                    new SqlParameter("@SMS_IP", depart.SMS_IP),
                    new SqlParameter("@NOC_Email", depart.NOC_Email),
                    outErrParam 
                };

                // The result of ExecuteCommand is not used and depart is not updated, so the new
                // department's id is not available from this call.
                DBHelper.ExecuteCommand(connectString, "usp_createDept", CommandType.StoredProcedure, sqlParameters);

                //check business error, throwexception
                FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // All other failures become code 1009.
                throw new BusinessException(1009, Messages.GetMessageByKey(1009), ex);
            }
        }

        /// <summary>
        /// modify the fields of department
        /// </summary>
        /// <param name="depart"></param>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        public void ModifyDepartment(string connectString, Department depart, int accountID, string sessionID)
        {
            // Fresh return-value parameter for this command.
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // An empty or null DirectionName is replaced by a single space so the parameter
                // always carries a value; a SqlParameter whose Value is null is not sent at all.
                // The location parameters are again forced to empty strings, so an update
                // overwrites any stored locations with empty text.
                List<SqlParameter> sqlParameters = new List<SqlParameter> 
                { 
                    new SqlParameter("@accountid", accountID), 
                    new SqlParameter("@session", sessionID),
                    new SqlParameter("@deptid", depart.ID),
                    new SqlParameter("@directionName", string.IsNullOrEmpty(depart.DirectionName)? " ": depart.DirectionName),
                    new SqlParameter("@parentid", depart.ParentID), 
                    new SqlParameter("@namelang1", depart.NameLang1), 
                    new SqlParameter("@namelang2", depart.NameLang2), 
                    new SqlParameter("@descLang1", depart.DescLang1), 
                    new SqlParameter("@descLang2", depart.DescLang2), 
                    new SqlParameter("@locLang1", string.Empty),
                    new SqlParameter("@locLang2", string.Empty),
                    new SqlParameter("@SMS_AreaCode", depart.SMS_AreaCode),
                    new SqlParameter("@SMS_PhoneNumber", depart.SMS_PhoneNumber),
                    new SqlParameter("@SMS_IP", depart.SMS_IP),
                    new SqlParameter("@NOC_Email", depart.NOC_Email),
                    outErrParam 
                };

                // depart.ID selects the row to update; the other fields replace its stored values
                // as sent.
                DBHelper.ExecuteCommand(connectString, "usp_updateDept", CommandType.StoredProcedure, sqlParameters);

                //check business error, throwexception
                FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // All other failures become code 1010.
                throw new BusinessException(1010, Messages.GetMessageByKey(1010), ex);
            }
        }

        /// <summary>
        /// delete a department you wanted to delete based on the condition
        /// if {no attached customers} && {no sub children} need to be checked first
        /// </summary>
        /// <param name="depart"></param>
        public void DeleteDepartment(string connectString, Department depart)
        {
            // Fresh return-value parameter for this command.
            SqlParameter outErrParam = CreateErrorParameter();

            try
            {
                // build parameters and execute db sp
                List<SqlParameter> sqlParameters = new List<SqlParameter>{
                    new SqlParameter("@accountId", depart.AccountID),
                    new SqlParameter("@session", depart.SessionID),
                    new SqlParameter("@deptid",depart.ID),
                    outErrParam
                };

                // This method checks neither attached customers nor child departments before the
                // call; the only feedback it acts on is usp_deleteDept's return code and any
                // exception.
                DBHelper.ExecuteCommand(connectString, "usp_deleteDept", CommandType.StoredProcedure, sqlParameters);

                //check business error, throwexception
                FunctionFactory.GetBusinessException(int.Parse(outErrParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                // Business errors pass through unchanged.
                throw be;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the message is the inner exception's own text instead
                // of a Messages lookup, and the extra argument is fixed at 0 rather than taken
                // from the return-value parameter.
                throw new BusinessException(1016,  ex.Message, ex, 0);
            }
        }

        #endregion
    }
}
