/*
 * Runs the stored procedures that create, update, delete and query key groups and key users, and
 * those that store key users' access rights, for the CommandsManager data-access class. Most
 * methods follow the same path: build a list of SqlParameter values plus a status parameter, run
 * the procedure through DBHelper, then parse the status back to an int and hand it to
 * FunctionFactory.GetBusinessException. A BusinessException is rethrown as is. Apart from
 * RemoveKeyUser and CheckIsKeyUserExisted, any other exception is wrapped in a new
 * BusinessException whose code and message come from a per-method key. The read methods stream
 * rows into KeyUser objects, using NullToZero and NullToEmpty so database nulls become 0 or "".
 * The two writers of key users hash a non-empty password before sending it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dormenia.Common.Entities;
using System.Data.SqlClient;
using Dormenia.Common;
using System.Data;
using Dormenia.Common.DataObjects;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        /// <summary>
        /// Sends the group's owner account, session, department and both language variants of name
        /// and description to usp_createKeygroup. Nothing is returned, so the caller learns of
        /// failure only through a BusinessException.
        /// </summary>
        public void InsertNewKeyGroup(string connectString, KeyGroup keyGroup)
        {
            // The status parameter comes from CreateErrorParameter, shared by most methods in the
            // class; this method reads only its value after execution.
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", keyGroup.CUserID));
                listPara.Add(new SqlParameter("@session", keyGroup.SessionID));
                listPara.Add(new SqlParameter("@deptid", keyGroup.DepartID));
                listPara.Add(new SqlParameter("@namelang1", keyGroup.NameLang1));
                listPara.Add(new SqlParameter("@namelang2", keyGroup.NameLang2));
                listPara.Add(new SqlParameter("@desclang1", keyGroup.DescLang1));
                listPara.Add(new SqlParameter("@desclang2", keyGroup.DescLang2));
                listPara.Add(errorParam);
                // DBHelper.ExecuteCommand receives the connection string, not an open connection,
                // so connection handling stays inside DBHelper.
                DBHelper.ExecuteCommand(connectString, "usp_createKeygroup"
                    , CommandType.StoredProcedure, listPara);

                // The status is read only after ExecuteCommand has returned. A missing value makes
                // ToString or int.Parse throw, and that exception lands in the generic catch
                // below.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                // Lets a BusinessException from the status check or from DBHelper reach the caller
                // without being wrapped again under 1013.
                throw ex;
            }
            catch (Exception ex)
            {
                // Every other exception, including a failed status parse, becomes a
                // BusinessException with key 1013; its message text comes from
                // Messages.GetMessageByKey(1013) and the original is kept as the inner exception.
                throw new BusinessException(1013, Messages.GetMessageByKey(1013), ex);
            }
        }

        public void ModifyKeyGroup(string connectString, KeyGroup keyGroup)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@keygroupid", keyGroup.ID));
                listPara.Add(new SqlParameter("@accountid", keyGroup.CUserID));
                listPara.Add(new SqlParameter("@session", keyGroup.SessionID));
                listPara.Add(new SqlParameter("@deptid", keyGroup.DepartID));
                listPara.Add(new SqlParameter("@namelang1", keyGroup.NameLang1));
                listPara.Add(new SqlParameter("@namelang2", keyGroup.NameLang2));
                listPara.Add(new SqlParameter("@desclang1", keyGroup.DescLang1));
                listPara.Add(new SqlParameter("@desclang2", keyGroup.DescLang2));
                listPara.Add(errorParam);
                DBHelper.ExecuteCommand(connectString, "usp_updateKeygroup"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1014, Messages.GetMessageByKey(1014), ex);
            }
        }

        /// <summary>
        /// Deletes by group id alone, with the account and session passed along as in every other
        /// call. Wrapped failures use key 1015.
        /// </summary>
        public void DeleteKeyGroup(string connectString, int accountID, string session, int keyGroupID)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountId", accountID));
                listPara.Add(new SqlParameter("@session", session));
                listPara.Add(new SqlParameter("@keygroupid", keyGroupID));
                listPara.Add(errorParam);
                DBHelper.ExecuteCommand(connectString, "usp_deleteKeygroup"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1015, Messages.GetMessageByKey(1015), ex);
            }
        }

        /// <summary>
        /// Returns the int that usp_CheckKeyGroupNameExist yields as its scalar, or 0 when it
        /// yields nothing. The two names and keygroupId are passed straight through, and how they
        /// are compared is left to the procedure.
        /// </summary>
        public int CheckKeyGroupNameIsExist(string connectString, int accountID, string session,
            string nameLang1, string nameLang2, int keygroupId)
        {
            SqlParameter errorParam = CreateErrorParameter();
            int exist = 0;
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", session));
                listPara.Add(new SqlParameter("@namelang1", nameLang1));
                listPara.Add(new SqlParameter("@namelang2", nameLang2));
                listPara.Add(new SqlParameter("@keygroupid", keygroupId));
                listPara.Add(errorParam);
                // ExecuteScalar returns the first column of the first row, so the procedure must
                // put an int there for the cast below to succeed.
                object result = DBHelper.ExecuteScalar(connectString, "usp_CheckKeyGroupNameExist"
                    , CommandType.StoredProcedure, listPara);
                // Both null (no row) and DBNull.Value (a NULL column) leave exist at 0. Any other
                // value is unboxed directly, so a non-int column type throws InvalidCastException,
                // which is wrapped under 1001.
                if (result != null && result != DBNull.Value)
                {
                    exist = (int)result;
                }

                // The scalar is stored before the status is checked, but if the status check
                // throws, exist is never returned.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1001, Messages.GetMessageByKey(1001), ex);
            }

            return exist; 
        }

        /// <summary>
        /// Lists key users returned by usp_getFreeKeyUsers, filling only UserID and the two
        /// first-name fields. Unlike the other readers it sends no status parameter, so no status
        /// check happens here.
        /// </summary>
        public List<KeyUser> GetFreeKeyUsers(string connectString, int userID, string sessionID)
        {
            List<KeyUser> lstUser = new List<KeyUser>();

            try
            {
                List<SqlParameter> sqlParamList = new List<SqlParameter>();
                sqlParamList.Add(new SqlParameter("@accountid", userID));
                sqlParamList.Add(new SqlParameter("@session", sessionID));

                // Get data from DB
                using (SqlConnection sqlConn= new SqlConnection(connectString))
                {
                    // The reader is tied to sqlConn, so every row is consumed inside the using
                    // block before the connection is disposed.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(sqlConn
                       , "usp_getFreeKeyUsers"
                       , CommandType.StoredProcedure
                       , sqlParamList);

                    while (reader.Read())
                    {
                        KeyUser user = new KeyUser();
                        // Column names such as "keyuserId" must match the procedure's result set.
                        // A NULL id becomes 0 and NULL names become "".
                        user.UserID = FunctionFactory.NullToZero(reader["keyuserId"]);
                        user.FnameLang1 = FunctionFactory.NullToEmpty(reader["fnamelang1"]);
                        user.FnameLang2 = FunctionFactory.NullToEmpty(reader["fnameLang2"]);

                        lstUser.Add(user);
                    }
                    // An empty result set returns an empty list, not null.
                    reader.Close();
                }

            }
            catch (Exception ex)
            {
                // This catch also captures BusinessException, since there is no separate catch for
                // it, so any failure here comes out as a BusinessException with key 1007.
                throw new BusinessException(1007, Messages.GetMessageByKey(1007), ex);
            }

            return lstUser;
        }

        /// <summary>
        /// Creates a key user through usp_createKeyUser and writes the new id into output. Key-user
        /// fields go in as given, except Password, which is hashed first.
        /// </summary>
        public void InsertNewKeyUser(string connectString, KeyUser keyUser, ref int output)
        {
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", keyUser.AccountID));
                listPara.Add(new SqlParameter("@session", keyUser.SessionID));
                listPara.Add(new SqlParameter("@telephone", keyUser.Telephone));
                listPara.Add(new SqlParameter("@email", keyUser.Email));
                listPara.Add(new SqlParameter("@positionLang1", keyUser.PositionLang1));
                listPara.Add(new SqlParameter("@positionLang2", keyUser.PositionLang2));
                listPara.Add(new SqlParameter("@fnameLang1", keyUser.FnameLang1));
                listPara.Add(new SqlParameter("@fnameLang2", keyUser.FnameLang2));
                listPara.Add(new SqlParameter("@lnameLang1", keyUser.LnameLang1));
                listPara.Add(new SqlParameter("@lnameLang2", keyUser.LnameLang2));
                listPara.Add(new SqlParameter("@photo", keyUser.Photo));
                listPara.Add(new SqlParameter("@deptId", keyUser.DepartID));

                listPara.Add(new SqlParameter("@empID", keyUser.EmpID));
                listPara.Add(new SqlParameter("@employer", keyUser.Employer));
                listPara.Add(new SqlParameter("@mgrName", keyUser.MgrName));
                listPara.Add(new SqlParameter("@mgrPhone", keyUser.MgrPhone));
                listPara.Add(new SqlParameter("@mgrEmail", keyUser.MgrEmail));
                listPara.Add(new SqlParameter("@IMEI", keyUser.IMEI));
                listPara.Add(new SqlParameter("@userType", keyUser.UserType));

                // A null or empty Password is sent unchanged. Any other value is replaced by the
                // result of FunctionFactory.GetMD5_32 using the "ASCII" encoding argument.
                string passwordMd5 = keyUser.Password;
                if (!string.IsNullOrEmpty(keyUser.Password))
                    passwordMd5 = FunctionFactory.GetMD5_32(keyUser.Password, "ASCII");

                listPara.Add(new SqlParameter("@password", passwordMd5));
          

                // Output parameter holding the id assigned by the procedure; it starts at 0 before
                // execution.
                SqlParameter outPara = new SqlParameter("@keyuserid", SqlDbType.Int);
                outPara.Direction = ParameterDirection.Output;
                outPara.Value = 0;
                listPara.Add(outPara);

                // Built inline as a ReturnValue parameter, so the status here is the procedure's
                // RETURN value rather than something produced by CreateErrorParameter.
                SqlParameter errorParam = new SqlParameter("@returnvalue", SqlDbType.Int);
                errorParam.Direction = ParameterDirection.ReturnValue;
                listPara.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_createKeyUser"
                    , CommandType.StoredProcedure, listPara);

                // Example: if the procedure sets @keyuserid to 57, output becomes 57. If it leaves
                // it NULL, DBNull's ToString is "", so output keeps whatever the caller passed in.
                if (!string.IsNullOrEmpty(outPara.Value.ToString()))
                    output = int.Parse(outPara.Value.ToString());

                // output is assigned before this check, so the caller's variable can already hold
                // a new id even when the status leads to a BusinessException.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1011, Messages.GetMessageByKey(1011), ex);
            }
        }

        /// <summary>
        /// Returns key users from usp_getKeyUsers, with isActive passed through as an int filter.
        /// This is the fullest mapping of the readers, including department, vendor, photo and
        /// active flag.
        /// </summary>
        public List<KeyUser> GetKeyUsers(string connectString, int accountID, string sessionID, int isActive)
        {
            List<KeyUser> lstKeyUser = new List<KeyUser>();
            // Declared outside the try so the generic catch can still read whatever status value
            // came back.
            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", sessionID));
                listPara.Add(new SqlParameter("@isActive", isActive));
                listPara.Add(errorParam);

                // Get data from DB
                using (SqlConnection sqlConn = new SqlConnection(connectString))
                {
                    // Rows are read one by one into new KeyUser objects in the order the procedure
                    // returns them.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(sqlConn
                       , "usp_getKeyUsers"
                       , CommandType.StoredProcedure
                       , listPara);

                    while (reader.Read())
                    {
                        KeyUser user = new KeyUser();
                        user.UserID = FunctionFactory.NullToZero(reader["ID"]);
                        user.Telephone = FunctionFactory.NullToEmpty(reader["telephone"]);
                        user.Email = FunctionFactory.NullToEmpty(reader["email"]);
                        user.PositionLang1 = FunctionFactory.NullToEmpty(reader["positionLang1"]);
                        user.PositionLang2 = FunctionFactory.NullToEmpty(reader["positionLang2"]);
                        user.FnameLang1 = FunctionFactory.NullToEmpty(reader["fnameLang1"]);
                        user.FnameLang2 = FunctionFactory.NullToEmpty(reader["fnameLang2"]);
                        user.LnameLang1 = FunctionFactory.NullToEmpty(reader["lnameLang1"]);
                        user.LnameLang2 = FunctionFactory.NullToEmpty(reader["lnameLang2"]);
                        user.Password = FunctionFactory.NullToEmpty(reader["pwd"]);
                        // Both Password and ConfirmPassword get the same stored "pwd" value, so
                        // the pair always matches on a loaded user.
                        user.ConfirmPassword = FunctionFactory.NullToEmpty(reader["pwd"]);
                        user.UserType = FunctionFactory.NullToEmpty(reader["UserType"]);

                        // Photo is assigned only for a non-NULL column, so a user without a photo
                        // keeps the KeyUser default for Photo. A non-NULL value must be
                        // varbinary-like to cast to byte[].
                        if (reader["photo"] != null && reader["photo"] != DBNull.Value)
                        {
                            user.Photo = (byte[])reader["photo"];
                        }

                        user.EmpID = FunctionFactory.NullToEmpty(reader["EmpID"]);
                        user.Employer = FunctionFactory.NullToEmpty(reader["Employer"]);
                        user.MgrName = FunctionFactory.NullToEmpty(reader["MgrName"]);
                        user.MgrPhone = FunctionFactory.NullToEmpty(reader["MgrPhone"]);
                        user.MgrEmail = FunctionFactory.NullToEmpty(reader["MgrEmail"]);
                        user.IMEI = FunctionFactory.NullToEmpty(reader["IMEI"]);
                        user.DepartID = FunctionFactory.NullToZero(reader["DeptId"]);
                        user.DeptName = FunctionFactory.NullToEmpty(reader["DeptName"]);
                        user.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                        user.IsActive = FunctionFactory.NullToZero(reader["IsActive"]);

                        lstKeyUser.Add(user);
                    }
                    reader.Close();
                    // The status is read after reader.Close() because ADO.NET fills output and
                    // return parameters only once the data reader has been closed.
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Besides key 1056 and the inner exception, the status value read so far (0 if
                // null) is attached to the wrapped exception.
                throw new BusinessException(1056, Messages.GetMessageByKey(1056), ex, FunctionFactory.NullToZero(errorParam.Value));
            }

            return lstKeyUser;
        }

        /// <summary>
        /// Same flow as GetKeyUsers against usp_getInactiveKeyUsers, with no isActive filter. Only
        /// identity, contact, name, position, photo and password columns are mapped; UserType,
        /// department, manager, IMEI and IsActive stay at KeyUser defaults.
        /// </summary>
        public List<KeyUser> GetInactiveKeyUsers(string connectString, int accountID, string sessionID)
        {
            List<KeyUser> lstKeyUser = new List<KeyUser>();
            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", sessionID));
                listPara.Add(errorParam);

                // Get data from DB
                using (SqlConnection sqlConn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(sqlConn
                       , "usp_getInactiveKeyUsers"
                       , CommandType.StoredProcedure
                       , listPara);

                    while (reader.Read())
                    {
                        KeyUser user = new KeyUser();
                        user.UserID = FunctionFactory.NullToZero(reader["ID"]);
                        user.Telephone = FunctionFactory.NullToEmpty(reader["telephone"]);
                        user.Email = FunctionFactory.NullToEmpty(reader["email"]);
                        user.PositionLang1 = FunctionFactory.NullToEmpty(reader["positionLang1"]);
                        user.PositionLang2 = FunctionFactory.NullToEmpty(reader["positionLang2"]);
                        user.FnameLang1 = FunctionFactory.NullToEmpty(reader["fnameLang1"]);
                        user.FnameLang2 = FunctionFactory.NullToEmpty(reader["fnameLang2"]);
                        user.LnameLang1 = FunctionFactory.NullToEmpty(reader["lnameLang1"]);
                        user.LnameLang2 = FunctionFactory.NullToEmpty(reader["lnameLang2"]);

                        if (reader["photo"] != null && reader["photo"] != DBNull.Value)
                        {
                            user.Photo = (byte[])reader["photo"];
                        }

                        // Password and ConfirmPassword are both taken from "pwd", as in
                        // GetKeyUsers.
                        user.Password = FunctionFactory.NullToEmpty(reader["pwd"]);
                        user.ConfirmPassword = FunctionFactory.NullToEmpty(reader["pwd"]);

                        lstKeyUser.Add(user);
                    }
                    reader.Close();


                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1056, Messages.GetMessageByKey(1056), ex, FunctionFactory.NullToZero(errorParam.Value));

            }

            return lstKeyUser;
        }

        /// <summary>
        /// Keyword search over inactive key users; the keyword string is passed to the procedure
        /// unchanged, and the matching is done there. Photo, password, UserType, VendorName and
        /// IsActive are not mapped by this reader.
        /// </summary>
        public List<KeyUser> GelInactiveKeyUsersByKeyword(string connectString, int accountID, string sessionID, string keyword)
        {
            List<KeyUser> lstKeyUser = new List<KeyUser>();
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", sessionID));
                listPara.Add(new SqlParameter("@keyword", keyword));
                listPara.Add(errorParam);

                // Get data from DB
                using (SqlConnection sqlConn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(sqlConn
                       , "usp_getInactiveKeyUsersByKeyword"
                       , CommandType.StoredProcedure
                       , listPara);

                    while (reader.Read())
                    {
                        KeyUser user = new KeyUser();
                        user.UserID = FunctionFactory.NullToZero(reader["ID"]);
                        user.Telephone = FunctionFactory.NullToEmpty(reader["telephone"]);
                        user.Email = FunctionFactory.NullToEmpty(reader["email"]);
                        user.PositionLang1 = FunctionFactory.NullToEmpty(reader["positionLang1"]);
                        user.PositionLang2 = FunctionFactory.NullToEmpty(reader["positionLang2"]);
                        user.FnameLang1 = FunctionFactory.NullToEmpty(reader["fnameLang1"]);
                        user.FnameLang2 = FunctionFactory.NullToEmpty(reader["fnameLang2"]);
                        user.LnameLang1 = FunctionFactory.NullToEmpty(reader["lnameLang1"]);
                        user.LnameLang2 = FunctionFactory.NullToEmpty(reader["lnameLang2"]);
                        user.EmpID = FunctionFactory.NullToEmpty(reader["EmpID"]);
                        user.Employer = FunctionFactory.NullToEmpty(reader["Employer"]);
                        user.MgrName = FunctionFactory.NullToEmpty(reader["MgrName"]);
                        user.MgrPhone = FunctionFactory.NullToEmpty(reader["MgrPhone"]);
                        user.MgrEmail = FunctionFactory.NullToEmpty(reader["MgrEmail"]);
                        user.IMEI = FunctionFactory.NullToEmpty(reader["IMEI"]);
                        user.DepartID = FunctionFactory.NullToZero(reader["DeptId"]);
                        user.DeptName = FunctionFactory.NullToEmpty(reader["DeptName"]);
                        // Every row becomes one list entry. No duplicate filtering is done here,
                        // so duplicate rows from the procedure show up as duplicate users.
                        lstKeyUser.Add(user);

                    }
                    reader.Close();

                    // As in the other readers, the status is checked only after the reader is
                    // closed, and after all rows have been collected.
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1056, Messages.GetMessageByKey(1056), ex, FunctionFactory.NullToZero(errorParam.Value));

            }

            return lstKeyUser;
        }

        /// <summary>
        /// Updates every editable key-user field through usp_updateKeyuser, identified by
        /// keyUser.UserID. Wrapped failures use key 1054.
        /// </summary>
        public void ModifyKeyUser(string connectString, KeyUser keyUser)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                // The status parameter is added first here and last in most other methods. Its
                // position does not matter because SqlClient binds stored-procedure parameters by
                // name.
                listPara.Add(errorParam);
                listPara.Add(new SqlParameter("@accountId", keyUser.AccountID));
                listPara.Add(new SqlParameter("@session", keyUser.SessionID));
                listPara.Add(new SqlParameter("@keyuserid", keyUser.UserID));
                listPara.Add(new SqlParameter("@telephone", keyUser.Telephone));
                listPara.Add(new SqlParameter("@email", keyUser.Email));
                listPara.Add(new SqlParameter("@positionlang1", keyUser.PositionLang1));
                listPara.Add(new SqlParameter("@positionlang2", keyUser.PositionLang2));
                listPara.Add(new SqlParameter("@fnamelang1", keyUser.FnameLang1));
                listPara.Add(new SqlParameter("@fnamelang2", keyUser.FnameLang2));
                listPara.Add(new SqlParameter("@lnamelang1", keyUser.LnameLang1));
                listPara.Add(new SqlParameter("@lnamelang2", keyUser.LnameLang2));
                listPara.Add(new SqlParameter("@userType", keyUser.UserType));
                listPara.Add(new SqlParameter("@photo", keyUser.Photo));

                listPara.Add(new SqlParameter("@deptId", keyUser.DepartID));
                listPara.Add(new SqlParameter("@empID", keyUser.EmpID));
                listPara.Add(new SqlParameter("@employer", keyUser.Employer));
                listPara.Add(new SqlParameter("@mgrName", keyUser.MgrName));
                listPara.Add(new SqlParameter("@mgrPhone", keyUser.MgrPhone));
                listPara.Add(new SqlParameter("@mgrEmail", keyUser.MgrEmail));
                listPara.Add(new SqlParameter("@IMEI", keyUser.IMEI));


                // Hash password
                string passwordMd5 = keyUser.Password;
                // Same rule as InsertNewKeyUser: a null or empty Password goes through unhashed,
                // any other value is hashed with GetMD5_32 and "ASCII".
                if (!string.IsNullOrEmpty(keyUser.Password))
                    passwordMd5 = FunctionFactory.GetMD5_32(keyUser.Password, "ASCII");

                // The update procedure takes the password as @pwd, while the create procedure
                // takes it as @password.
                listPara.Add(new SqlParameter("@pwd", passwordMd5));

                DBHelper.ExecuteCommand(connectString, "usp_updateKeyuser"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1054, Messages.GetMessageByKey(1054), ex);
            }
        }

        /// <summary>
        /// Deletes one key user by id through usp_deleteKeyuser. Wrapped failures use key 1055.
        /// </summary>
        public void DeleteKeyUser(string connectString, int accountID, string session, int keyUserID)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(errorParam);
                listPara.Add(new SqlParameter("@accountId", accountID));
                listPara.Add(new SqlParameter("@session", session));
                listPara.Add(new SqlParameter("@keyuserid", keyUserID));

                DBHelper.ExecuteCommand(connectString, "usp_deleteKeyuser"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1055, Messages.GetMessageByKey(1055), ex);
            }
        }
        
        /// <summary>
        /// Runs usp_RemoveKeyUserAfterKeyFailed2Init for the given keyId, with the same status
        /// handling as the other writers.
        /// </summary>
        public void RemoveKeyUser(string connectString, int accountID, string session, int keyId)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(errorParam);
                listPara.Add(new SqlParameter("@AccountId", accountID));
                listPara.Add(new SqlParameter("@Session", session));
                listPara.Add(new SqlParameter("@KeyId", keyId));

                // The procedure name is passed with its schema and brackets, and DBHelper uses it
                // as the command text as given.
                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_RemoveKeyUserAfterKeyFailed2Init]"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                // Only BusinessException is caught, so a SqlException or a failed status parse
                // reaches the caller without being wrapped.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the int scalar from usp_CheckIsKeyUserExisted, or 0 when the query returns no
        /// row. employeeId, chkType and keyUserId are forwarded without being interpreted here.
        /// </summary>
        public int CheckIsKeyUserExisted(string connectString, int accountID, string session,
            string employeeId, int chkType, int keyUserId)
        {

            SqlParameter errorParam = CreateErrorParameter();
            int result = 0;
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", session));
                listPara.Add(new SqlParameter("@employeeId", employeeId));
                listPara.Add(new SqlParameter("@CheckType", chkType));
                listPara.Add(new SqlParameter("@KeyUserId", keyUserId));

                listPara.Add(errorParam);

                object rslt = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_CheckIsKeyUserExisted]"
                        , CommandType.StoredProcedure, listPara);
                // Only a null scalar (no row) is handled. Any returned value is unboxed as int, so
                // the procedure's first column must be an int.
                if (rslt != null)
                {
                    result = (int)rslt;
                }

                // With no generic catch, exceptions other than BusinessException, including a
                // failed parse of the status, propagate unchanged.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }

            return result;
        }

        public void InsertKeyUserAccessRight(string connectString, int accountID, string session, int keyId, string xmlRights)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", session));
                listPara.Add(new SqlParameter("@keyId", keyId));
                listPara.Add(new SqlParameter("@rights", xmlRights));

                listPara.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_InsertUserAccessRight"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1226, Messages.GetMessageByKey(1226), ex);
            }
        }

        public void UpdateKeyUserAccessRight(string connectString, int accountID, string session, 
            int keyUserId, string xmlRights)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> listPara = new List<SqlParameter>();
                listPara.Add(new SqlParameter("@accountid", accountID));
                listPara.Add(new SqlParameter("@session", session));
                listPara.Add(new SqlParameter("@keyUserId", keyUserId));
                listPara.Add(new SqlParameter("@rights", xmlRights));

                listPara.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_UpdateUserAccessRight"
                    , CommandType.StoredProcedure, listPara);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1227, Messages.GetMessageByKey(1227), ex);
            }
        }
    }
}
