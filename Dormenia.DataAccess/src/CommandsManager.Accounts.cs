/*
 * Wraps stored procedures and a few SQL queries that create, read, update and delete accounts,
 * check databases, manage backup settings, list asset types and roles, and look up login data.
 * Most methods build a SqlParameter list that includes the error parameter from
 * CreateErrorParameter, run the call through DBHelper, and then pass the parsed output to
 * FunctionFactory.GetBusinessException. A BusinessException is rethrown as is, and most other
 * exceptions are wrapped in a BusinessException with a CommandException code and a localized
 * message. Reader methods map named columns into entity objects one row at a time. ModifyAccount
 * calls GetAccountPassword and relies on GetAllAccounts having put the stored password into
 * Account.Password. The login helpers rethrow every exception without wrapping it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using Dormenia.Common;
using Dormenia.Common.Entities;
using System.Linq.Expressions;

namespace Dormenia.DataAccess {
    public partial class CommandsManager {

        /// <summary>
        /// Creates the new account.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="account">The account.</param>
        /// <exception cref="Dormenia.Common.BusinessException">1064 - Create account error.</exception>
        public void InsertNewAccount(string connectString, int accountID, string sessionID, Account account) {
            // The same parameter object goes into the list and is read back after the call, so the
            // procedure's value for it is what GetBusinessException checks.
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                // accountID and sessionID are sent alongside the Account object, not taken from
                // it; the new account's own data comes only from the Account fields below.
                plist.Add(new SqlParameter("@accountid", accountID));
                plist.Add(new SqlParameter("@session", sessionID));

                plist.Add(new SqlParameter("@typeid", account.AccountTypeID));
                plist.Add(new SqlParameter("@deptid", account.DepartmentID));
                plist.Add(new SqlParameter("@login", account.Login));
                // The plain-text password is hashed with GetMD5_32 over ASCII before sending.
                // ModifyAccount, IsValidLogin and UserId hash the same way, so all of them must
                // keep the same arguments or a password set here will no longer match.
                plist.Add(new SqlParameter("@pwd", FunctionFactory.GetMD5_32(account.Password, "ASCII")));
                // Parameter names must match the stored procedure's declared names exactly, so
                // they are kept exactly as written.
                plist.Add(new SqlParameter("@picuture", account.Picture));
                plist.Add(new SqlParameter("@fnameLang1", account.FnameLang1));
                plist.Add(new SqlParameter("@fnameLang2", account.FnameLang2));
                plist.Add(new SqlParameter("@lnameLang1", account.LnameLang1));
                plist.Add(new SqlParameter("@lnameLang2", account.LnameLang2));
                plist.Add(new SqlParameter("@titleLang1", account.JobTitleLang1));
                plist.Add(new SqlParameter("@titleLang2", account.JobTitleLang2));
                plist.Add(new SqlParameter("@email", account.Email));
                plist.Add(pErrDes);

                DBHelper.ExecuteCommand(connectString, "usp_createAccount", CommandType.StoredProcedure, plist);
                // The error output is turned into a string and parsed as an int. A null Value
                // makes ToString throw and non-numeric text makes int.Parse throw; either case
                // falls to the general catch and surfaces as CreateAccountError.
                FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
            }
            catch (BusinessException ex) {
                // BusinessException is caught first, so a code raised by the procedure check keeps
                // its own code instead of being wrapped again by the handler below.
                throw ex;
            }
            catch (Exception ex) {
                // Any other failure, such as a connection or SQL error or an unparsable error
                // output, is wrapped with the CreateAccountError code and its localized message,
                // and the original is kept as the inner exception.
                throw new BusinessException(CommandException.CreateAccountError, Messages.GetMessageByKey(CommandException.CreateAccountError.ToString()), ex);
            }
        }

        /// <summary>
        /// Gets all accounts.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <returns>List of Account</returns>
        /// <exception cref="Dormenia.Common.BusinessException">1063 - Get all accounts error.</exception>
        public List<Account> GetAllAccounts(string connectString, int accountID, string sessionID) {
            // Starts empty, so a procedure that returns no rows yields an empty list, not null.
            List<Account> returnList = new List<Account>();
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                // Init store procedure parameters
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@accountid", accountID));
                plist.Add(new SqlParameter("@session", sessionID));
                plist.Add(pErrDes);

                // The using block disposes the connection on every exit path, including
                // exceptions, and the reader is bound to this connection, so all rows must be
                // consumed inside the block.
                using (SqlConnection conn = new SqlConnection(connectString)) {
                    // The reader is read to the end and closed before pErrDes is examined, because
                    // SqlClient fills output parameters only after the data reader is closed.
                    SqlDataReader sdr = DBHelper.ExecuteDataReader(conn, "usp_getAccounts", CommandType.StoredProcedure, plist);

                    // Read data into model and add into list
                    while (sdr.Read()) {
                        Account model = new Account();

                        // Columns are read by name, so the procedure's result set must contain
                        // every column named here or the SqlDataReader indexer throws, which ends
                        // in GetAllAccountsError.
                        model.ID = FunctionFactory.NullToZero(sdr["ID"]);
                        model.AccountTypeID = FunctionFactory.NullToZero(sdr["typeId"]);
                        model.AccountTypeName = FunctionFactory.NullToEmpty(sdr["typeName"]);

                        // assign account type to 'super admin' instead of 'Administrator' (for 'super admin' usring: login id=1....., fixed)
                        if (model.AccountTypeID == 1) {
                            // For type ID 1 the typeName column is ignored and the displayed name
                            // comes from Messages under a fixed key.
                            model.AccountTypeName = Messages.GetMessageByKey("4939");
                        }

                        model.DepartmentID = FunctionFactory.NullToZero(sdr["deptId"]);

                        // get date of 'nameLang1'
                        string nameLang1 = FunctionFactory.NullToEmpty(sdr["nameLang1"]);
                        // A NULL or empty nameLang1 leaves DepartNameLang1 at whatever default
                        // Account gives it.
                        if (!string.IsNullOrEmpty(nameLang1)) {
                            model.DepartNameLang1 = nameLang1;
                            if (nameLang1.Contains("/")) {
                                // Only one trailing slash is trimmed: "Sales/" becomes "Sales",
                                // "Sales/East" stays as it is because its last slash is not at the
                                // end, "A//" becomes "A/", and "/" alone stays because its index 0
                                // fails firstIndex > 0.
                                int firstIndex = nameLang1.LastIndexOf('/');
                                if (firstIndex > 0 && firstIndex == nameLang1.Length - 1) {
                                    model.DepartNameLang1 = nameLang1.Substring(0, firstIndex);
                                }
                            }
                        }



                        // The Lang2 department name is copied without the trailing-slash trimming
                        // applied to Lang1.
                        model.DepartNameLang2 = FunctionFactory.NullToEmpty(sdr["nameLang2"]);

                        model.Login = FunctionFactory.NullToEmpty(sdr["login"]);
                        // Password receives the pwd column exactly as the procedure returns it.
                        // ModifyAccount depends on this: an Account sent back with this value
                        // unchanged is not hashed again.
                        model.Password = FunctionFactory.NullToEmpty(sdr["pwd"]);
                        // ConfirmPassword is set to the same stored value, so the two fields start
                        // equal.
                        model.ConfirmPassword = model.Password;

                        // Picture stays unset when the column is NULL. Otherwise the value is cast
                        // directly to byte[], and a column of any other type throws
                        // InvalidCastException.
                        if (sdr["picuture"] != null && sdr["picuture"] != DBNull.Value) {
                            model.Picture = (byte[])(sdr["picuture"]);
                        }

                        model.FnameLang1 = FunctionFactory.NullToEmpty(sdr["fnameLang1"]);
                        model.FnameLang2 = FunctionFactory.NullToEmpty(sdr["fnameLang2"]);
                        model.LnameLang1 = FunctionFactory.NullToEmpty(sdr["lnameLang1"]);
                        model.LnameLang2 = FunctionFactory.NullToEmpty(sdr["lnameLang2"]);
                        model.JobTitleLang1 = FunctionFactory.NullToEmpty(sdr["jobtitleLang1"]);
                        model.JobTitleLang2 = FunctionFactory.NullToEmpty(sdr["jobtitleLang2"]);
                        model.Email = FunctionFactory.NullToEmpty(sdr["email"]);

                        // Each row becomes a new Account, so the list follows the procedure's row
                        // order.
                        returnList.Add(model);
                    }

                    // Close resource
                    sdr.Close();

                    // Get error code from store procedure
                    FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
                }
            }
            catch (BusinessException ex) {
                // Codes raised by GetBusinessException pass through without being wrapped again.
                throw ex;
            }
            catch (Exception ex) {
                // Unlike the other wrapped errors here, this one also carries the error output
                // converted by NullToZero, so any code the procedure set is kept when the failure
                // happens later, for example while mapping a row.
                throw new BusinessException(CommandException.GetAllAccountsError, Messages.GetMessageByKey(CommandException.GetAllAccountsError.ToString()), ex, FunctionFactory.NullToZero(pErrDes.Value));
            }

            // Reached only when no exception was thrown; a failure never returns a partial list.
            return returnList;
        }


        /// <summary>
        /// Modifies the account.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="account">The account.</param>
        /// <exception cref="Dormenia.Common.BusinessException">1065 - Modify accoutn error.</exception>
        public void ModifyAccount(string connectString, Account account) {
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                // Stored procedure parameters are bound by name, so putting the error parameter
                // first does not change how the procedure receives the values.
                plist.Add(pErrDes);
                // Unlike InsertNewAccount, the caller's ID and session come from the Account
                // itself as AccountID and SessionID, while ID is sent as @id and is also the
                // account whose stored password is fetched below.
                plist.Add(new SqlParameter("@accountId", account.AccountID));
                plist.Add(new SqlParameter("@session", account.SessionID));

                plist.Add(new SqlParameter("@id", account.ID));
                plist.Add(new SqlParameter("@typeid", account.AccountTypeID));
                plist.Add(new SqlParameter("@deptId", account.DepartmentID));
                plist.Add(new SqlParameter("@login", account.Login));

                // A separate round trip made before the update. If it fails, its BusinessException
                // keeps GetAllAccountsError and the first catch rethrows it unchanged, so it is
                // not reported as UpdateAccountError.
                string oldPassword = GetAccountPassword(connectString, account.AccountID, account.SessionID, account.ID);
                // An incoming Password equal to the stored value is taken as unchanged, for
                // example as loaded by GetAllAccounts, and is sent untouched; anything else is
                // treated as new plain text and hashed. Example: stored H with Password H sends H;
                // Password "secret" sends GetMD5_32("secret").
                if (oldPassword.Equals(account.Password)) {
                    plist.Add(new SqlParameter("@pwd", account.Password));
                }
                else {
                    plist.Add(new SqlParameter("@pwd", FunctionFactory.GetMD5_32(account.Password, "ASCII")));
                }

                plist.Add(new SqlParameter("@picuture", account.Picture));
                plist.Add(new SqlParameter("@fnameLang1", account.FnameLang1));
                plist.Add(new SqlParameter("@fnameLang2", account.FnameLang2));
                plist.Add(new SqlParameter("@lnameLang1", account.LnameLang1));
                plist.Add(new SqlParameter("@lnameLang2", account.LnameLang2));
                // This procedure expects @jobtitleLang1 and @jobtitleLang2, while InsertNewAccount
                // sends @titleLang1 and @titleLang2; each name must match its own procedure.
                plist.Add(new SqlParameter("@jobtitleLang1", account.JobTitleLang1));
                plist.Add(new SqlParameter("@jobtitleLang2", account.JobTitleLang2));
                plist.Add(new SqlParameter("@email", account.Email));

                DBHelper.ExecuteCommand(connectString, "usp_updateAccount", CommandType.StoredProcedure, plist);
                // The procedure's error output is checked as in InsertNewAccount; a null or
                // non-numeric value ends in UpdateAccountError.
                FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Non-business failures, including those from hashing or building parameters, are
                // reported as UpdateAccountError.
                throw new BusinessException(CommandException.UpdateAccountError, Messages.GetMessageByKey(CommandException.UpdateAccountError.ToString()), ex);
            }
        }

        /// <summary>
        /// Gets the account password.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="loginUserID">The login user ID.</param>
        /// <returns></returns>
        /// <exception cref="Dormenia.Common.BusinessException">1063 - Get all accounts error.</exception>
        public string GetAccountPassword(string connectString, int accountID, string sessionID, int loginUserID) {
            // Stays empty when the procedure returns no row, and an empty string is what
            // ModifyAccount then compares against.
            string returnValue = string.Empty;
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                // Init store procedure parameters
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@accountid", accountID));
                plist.Add(new SqlParameter("@session", sessionID));
                // loginUserID selects whose password is read; ModifyAccount passes Account.ID
                // here.
                plist.Add(new SqlParameter("@loginUserId", loginUserID));
                plist.Add(pErrDes);

                using (SqlConnection conn = new SqlConnection(connectString)) {
                    SqlDataReader sdr = DBHelper.ExecuteDataReader(conn, "usp_getAccountPasswordById", CommandType.StoredProcedure, plist);

                    // Read the stored password
                    while (sdr.Read()) {
                        // If several rows come back, the last row's pwd is the one returned.
                        returnValue = FunctionFactory.NullToEmpty(sdr["pwd"]);
                    }

                    // Close resource
                    sdr.Close();

                    // Get error code from store procedure
                    FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
                }
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Failures carry the GetAllAccountsError code and message together with the
                // procedure's error output converted by NullToZero, the same as GetAllAccounts.
                throw new BusinessException(CommandException.GetAllAccountsError, Messages.GetMessageByKey(CommandException.GetAllAccountsError.ToString()), ex, FunctionFactory.NullToZero(pErrDes.Value));
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes the account.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="session">The session.</param>
        /// <param name="id">The id.</param>
        /// <exception cref="Dormenia.Common.BusinessException">1066 - Delete account error.</exception>
        public void DeleteAccount(string connectString, int accountID, string session, int id) {
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                // Parameters are bound by name, so their order in this list does not matter to the
                // procedure.
                plist.Add(pErrDes);
                plist.Add(new SqlParameter("@accountId", accountID));
                plist.Add(new SqlParameter("@session", session));

                // id is sent as @id, separate from the caller's accountID and session.
                plist.Add(new SqlParameter("@id", id));

                DBHelper.ExecuteCommand(connectString, "usp_deleteAccount", CommandType.StoredProcedure, plist);
                // As in the other write methods, the error output decides whether a
                // BusinessException follows the non-query call.
                FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Any non-business failure becomes DeleteAccountError, with the original kept as
                // the inner exception.
                throw new BusinessException(CommandException.DeleteAccountError, Messages.GetMessageByKey(CommandException.DeleteAccountError.ToString()), ex);
            }
        }

        /// <summary>
        /// 验证数据库连接有效性
        /// 涉及到创建资产库检查有效性不能用 Master 库验证
        /// </summary>
        /// <param name="connectString">连接字符串</param>
        /// <returns>数据库可用返回 true 否则 false</returns>
        public bool ValidateDatabase(string connectString) {
            int ret = 0;
            string retValue = string.Empty;

            List<SqlParameter> list = null;
            try {
                list = new List<SqlParameter>();
                // Runs first with an empty parameter list. If it throws, the second procedure is
                // never called and control goes straight to the catch.
                DBHelper.ExecuteCommand(connectString, "usp_setTrustworthyValue", CommandType.StoredProcedure, list);

                // A new list is built because the second procedure takes different parameters: an
                // integer return value and an output string.
                list = new List<SqlParameter>();
                SqlParameter returnParam = new SqlParameter("@returnvalue", SqlDbType.Int);
                returnParam.Direction = ParameterDirection.ReturnValue;
                list.Add(returnParam);
                // Size 1 holds a single character, which is what the final comparison with "1"
                // expects.
                SqlParameter retValueParam = new SqlParameter("@retValue", SqlDbType.NVarChar, 1);
                retValueParam.Direction = ParameterDirection.Output;
                list.Add(retValueParam);

                DBHelper.ExecuteCommand(connectString, "usp_worker67A9", CommandType.StoredProcedure, list);

                if (returnParam.Value != null && returnParam.Value != DBNull.Value)
                    ret = Convert.ToInt32(returnParam.Value);

                // A DBNull output gives an empty string from ToString, so retValue stays empty and
                // the method returns false.
                if (!string.IsNullOrEmpty(retValueParam.Value.ToString()))
                    retValue = retValueParam.Value.ToString();
            }
            catch (Exception) {
                retValue = "1";
            }

            // The result is true only when retValue is exactly "1"; "0", an empty string or any
            // other character gives false.
            return (retValue == "1");
        }

        /// <summary>
        /// 验证是否为有效数据库
        /// </summary>
        /// <param name="connectString"></param>
        /// <returns></returns>
        public bool IsValidDatabase(string connectString) {
            // -1 marks a failed or empty check, so it yields false below.
            int result = -1;
            try {
                List<SqlParameter> list = new List<SqlParameter>();
                // A plain-text count over the settings table. The result is true only when the
                // table has at least one row, and a missing table makes the query throw, which
                // becomes false.
                object objRes = DBHelper.ExecuteScalar(connectString, "select count(1) from settings",
                    CommandType.Text, list);

                if (objRes != null && objRes != DBNull.Value) {
                    // count(1) comes back as a SQL int, so unboxing directly to int matches the
                    // boxed type.
                    result = (int)objRes;
                }
            }
            catch (Exception) {
                result = -1;
            }

            return (result > 0);
        }

        /// <summary>
        /// 重设计划和设置
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="backupPath"></param>
        /// <param name="frequentType"></param>
        /// <param name="backupDays"></param>
        /// <param name="backupTime"></param>
        public void ResetBackupSettingsAndJob(string connectString, string backupPath,
            string frequentType, byte backupDays, int backupTime) {
            SqlParameter pErrDes = CreateErrorParameter();

            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(pErrDes);
                // Values are forwarded without checks; backupDays is a byte, so only 0 to 255 can
                // be passed.
                plist.Add(new SqlParameter("@bkPath", backupPath));
                plist.Add(new SqlParameter("@freqType", frequentType));
                plist.Add(new SqlParameter("@bkDay", backupDays));
                plist.Add(new SqlParameter("@bkTime", backupTime));

                DBHelper.ExecuteCommand(connectString, "usp_ResetBackupSettingsAndJob",
                    CommandType.StoredProcedure, plist);
                // The error output is checked as in the account methods.
                FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // The enum code is cast to int for this constructor call, and the message is
                // looked up by the enum's name.
                throw new BusinessException((int)CommandException.ResetBackupSettingsAndJobError,
                    Messages.GetMessageByKey(CommandException.ResetBackupSettingsAndJobError.ToString()), ex);
            }
        }

        /// <summary>
        /// 获取数据库备份设置
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="backupPath"></param>
        /// <param name="frequentType"></param>
        /// <param name="backupDays"></param>
        /// <param name="backupTime"></param>
        public void GetBackupDBSettings(string connectString, ref string backupPath,
            ref string frequentType, ref byte backupDays, ref int backupTime) {
            // No error parameter is sent and the parameter list is null, so no procedure error
            // code is checked here.
            try {

                using (SqlConnection conn = new SqlConnection(connectString)) {
                    SqlDataReader sdr = DBHelper.ExecuteDataReader(conn,
                        "usp_GetBackupSettings", CommandType.StoredProcedure, null);

                    // Read data into model
                    if (sdr.Read()) {
                        backupPath = FunctionFactory.NullToEmpty(sdr["backupPath"]);
                        frequentType = FunctionFactory.NullToEmpty(sdr["frequentType"]);
                        // The int from NullToZero is cast to byte; in the default unchecked
                        // context, values above 255 keep only their low 8 bits, so 300 becomes 44.
                        backupDays = (byte)FunctionFactory.NullToZero(sdr["backupDays"]);
                        backupTime = FunctionFactory.NullToZero(sdr["backupTime"]);
                    }

                    // Close resource
                    sdr.Close();
                }
            }
            catch (Exception ex) {
                // There is no separate BusinessException catch, so every exception, whatever its
                // type, is wrapped as GetBackupDBSettingsError.
                throw new BusinessException((int)CommandException.GetBackupDBSettingsError,
                    Messages.GetMessageByKey(CommandException.GetBackupDBSettingsError.ToString()), ex);
            }
        }

        /// <summary>
        /// Gets the asset types.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="session">The session.</param>
        /// <param name="keyword">The keyword.</param>
        /// <param name="hasLevel">The has level</param>
        /// <returns>List of AssetType</returns>
        /// <exception cref="Dormenia.Common.BusinessException">100010 - Asset Type error.</exception>
        public List<AssetType> GetAssetTypes(string connectString, int accountID, string session, string keyword, int hasLevel) {
            List<AssetType> returnList = new List<AssetType>();
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                // Init store procedure parameters
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@AccountId", accountID));
                plist.Add(new SqlParameter("@Session", session));
                plist.Add(new SqlParameter("@Keywords", keyword));
                plist.Add(new SqlParameter("@HasLevel", hasLevel));
                plist.Add(pErrDes);

                using (SqlConnection conn = new SqlConnection(connectString)) {
                    // The procedure name is schema-qualified, as it is for the other asset type
                    // and role procedures.
                    SqlDataReader sdr = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetAssetTypes]", CommandType.StoredProcedure, plist);

                    // Read data into model and add into list
                    while (sdr.Read()) {
                        AssetType model = new AssetType();

                        model.ID = FunctionFactory.NullToZero(sdr["ID"]);
                        model.Name = FunctionFactory.NullToEmpty(sdr["TypeName"]);
                        model.ShortName = FunctionFactory.NullToEmpty(sdr["ShortName"]);
                        model.Descriptions = FunctionFactory.NullToEmpty(sdr["TypeDescr"]);
                        model.LevelNumber = FunctionFactory.NullToZero(sdr["LevelNumber"]);
                        model.ParentId = FunctionFactory.NullToZero(sdr["ParentId"]);
                        model.ParentName = FunctionFactory.NullToEmpty(sdr["ParentTypeName"]);

                        // For IDs 1 and 2, the fixed English words in the name and description are
                        // replaced with localized text. Replace is case-sensitive, so "Front Gate
                        // Main" becomes the localized text plus " Main", while "front gate" stays
                        // as it is.
                        if (model.ID == 1) {
                            model.Name = model.Name.Replace("Front Gate", Messages.GetMessageByKey("AssetType_FrontGate"));
                            model.Descriptions = model.Descriptions.Replace("Front Gate", Messages.GetMessageByKey("AssetType_FrontGate"));
                        }
                        else if (model.ID == 2) {
                            model.Name = model.Name.Replace("Guard", Messages.GetMessageByKey("AssetType_Guard"));
                            model.Descriptions = model.Descriptions.Replace("Guard", Messages.GetMessageByKey("AssetType_Guard"));
                        }

                        // For children of type 1 the whole parent name is replaced, not just a
                        // substring as for the type's own name.
                        if (model.ParentId == 1) {
                            model.ParentName = Messages.GetMessageByKey("AssetType_FrontGate");
                        }

                        returnList.Add(model);
                    }

                    // Close resource
                    sdr.Close();

                    // Get error code from store procedure
                    FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
                }
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Unlike GetAllAccounts, the procedure's error output is not attached to the
                // wrapped exception.
                throw new BusinessException(CommandException.GetAssetTypesError, Messages.GetMessageByKey(CommandException.GetAssetTypesError.ToString()), ex);
            }

            return returnList;
        }

        /// <summary>
        /// Updates the asset type.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="assetTypeID">The asset type ID.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="shortName">Name of the short.</param>
        /// <param name="typeDescr">The type descr.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="action">The action.</param>
        /// <exception cref="Dormenia.Common.BusinessException">100011 - Update asset type error.</exception>
        public void UpdateAssetType(string connectString, int accountID, string sessionID, int assetTypeID, string typeName, string shortName, string typeDescr, int parentId, int action) {
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                // Every argument is forwarded unchanged to one procedure, which receives the ID,
                // names, parent and action value together.
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@AccountId", accountID));
                plist.Add(new SqlParameter("@Session", sessionID));
                plist.Add(new SqlParameter("@ID", assetTypeID));
                plist.Add(new SqlParameter("@TypeName", typeName));
                plist.Add(new SqlParameter("@ShortName", shortName));
                plist.Add(new SqlParameter("@TypeDescr", typeDescr));
                plist.Add(new SqlParameter("@ParentId", parentId));
                plist.Add(new SqlParameter("@Action", action));
                plist.Add(pErrDes);

                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_UpdateAssetTypes]", CommandType.StoredProcedure, plist);
                // The error output is checked as in the other write methods.
                FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Non-business failures become UpdateAssetTypesError.
                throw new BusinessException(CommandException.UpdateAssetTypesError, Messages.GetMessageByKey(CommandException.UpdateAssetTypesError.ToString()), ex);
            }
        }

        /// <summary>
        /// userName, password validate
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public DataTable IsValidLogin(string connectString, string username, string password) {

            string result = string.Empty;
            DataTable dtResult = new DataTable();
            SqlParameter pErrDes = CreateErrorParameter();

            try {
                // Hashed the same way as in InsertNewAccount, so a password stored there matches
                // this lookup.
                string passwordMD5 = FunctionFactory.GetMD5_32(password, "ASCII");

                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@userName", username));
                plist.Add(new SqlParameter("@password", passwordMD5));

                //Establish the connection
                DataTableReader dt = DBHelper.updateExecuteDataReader(connectString, "DormeniaXConnect_IsValidLogin",
                    CommandType.StoredProcedure, plist);

                //Check to retrieve any record
                if (dt != null) {
                    // With no rows, Load is never called and the returned table is empty with no
                    // columns; callers get an empty table, not null, when the login does not
                    // match.
                    if (dt.HasRows) {
                        // Load copies both the schema and the rows from the reader into dtResult.
                        dtResult.Load(dt);
                    }
                }
            }
            catch (BusinessException be) {
                // The login helpers rethrow every exception without wrapping it in a
                // CommandException code.
                throw be;
            }
            catch (Exception ex) {
                throw ex;
            }

            return dtResult;
        }


        public int UserId(string connectString, string username, string password) {
            int Result = 0;
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                // The password is hashed as in IsValidLogin, so the same credentials match both
                // procedures.
                string passwordMD5 = FunctionFactory.GetMD5_32(password, "ASCII");
                plist.Add(new SqlParameter("@userName", username));
                plist.Add(new SqlParameter("@password", passwordMD5));
                plist.Add(pErrDes);
                DataTableReader dt = DBHelper.updateExecuteDataReader(connectString, "DormeniaXConnect_GetUserID", CommandType.StoredProcedure, plist);
                if (dt != null) {
                    // The last row's UserID wins; no rows or a NULL UserID leaves the result at 0.
                    while (dt.Read()) {
                        if ((dt["UserID"] != null) && (dt["UserID"] != DBNull.Value))
                            Result = Convert.ToInt32(dt["UserID"]);
                    }
                    dt.Close();
                }
            }
            catch (BusinessException be) {
                throw be;
            }
            catch (Exception ex) {
                throw ex;
            }
            return Result;
        }
        public string UserFullName(string connectString, int UserId) {
            string fullName = string.Empty;
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@UserId", UserId));
                plist.Add(pErrDes);
                DataTableReader dt = DBHelper.updateExecuteDataReader(connectString, "DormeniaXConnect_GetFNameLName", CommandType.StoredProcedure, plist);

                if (dt != null) {
                    while (dt.Read()) {
                        // The result stays empty when no row comes back or FullName is NULL;
                        // otherwise the last non-NULL value is kept.
                        if ((dt["FullName"] != null) && (dt["FullName"] != DBNull.Value))
                            fullName = dt["FullName"].ToString();
                    }
                    dt.Close();
                }
            }
            catch (BusinessException be) {
                throw be;
            }
            catch (Exception ex) {
                throw ex;
            }
            return fullName;
        }
        public int UserClientId(string connectString, int UserId) {
            int ClientId = 0;
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@UserId", UserId));
                plist.Add(pErrDes);
                DataTableReader dt = DBHelper.updateExecuteDataReader(connectString, "DormeniaXConnect_GetClientIdbyUserId", CommandType.StoredProcedure, plist);

                if (dt != null) {
                    while (dt.Read()) {
                        // Convert.ToInt16 throws OverflowException for values outside -32768 to
                        // 32767, and that exception propagates to the caller.
                        if ((dt["ClientId"] != null) && (dt["ClientId"] != DBNull.Value))
                            ClientId = Convert.ToInt16(dt["ClientId"]);
                    }
                    dt.Close();
                }
                // A constant 0 is passed instead of pErrDes, so this check does not depend on
                // anything the procedure writes.
                FunctionFactory.GetBusinessException(int.Parse("0"));
            }
            catch (BusinessException be) {
                throw be;
            }
            catch (Exception ex) {
                throw ex;
            }
            return ClientId;
        }
        public string GetLanguage(string connectString, int ClientId) {
            string Language = string.Empty;
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@ClientID", ClientId));
                plist.Add(pErrDes);
                // The procedure name is used exactly as written and must match the database.
                DataTableReader dt = DBHelper.updateExecuteDataReader(connectString, "DormeniaX_GetLanuageByClient", CommandType.StoredProcedure, plist);

                if (dt != null) {
                    while (dt.Read()) {
                        // The language is read from a column named "value"; the last non-NULL row
                        // wins and no row leaves it empty.
                        if ((dt["value"] != null) && (dt["value"] != DBNull.Value))
                            Language = Convert.ToString(dt["value"]);
                    }
                    dt.Close();
                }
            }
            catch (BusinessException be) {
                throw be;
            }
            catch (Exception ex) {
                throw ex;
            }
            return Language;
        }
        public string GetLangOnLogin(string connectString) {
            string result = string.Empty;
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(pErrDes);
                // Only the error parameter is sent, so the result cannot depend on any user or
                // client.
                DataTableReader dt = DBHelper.updateExecuteDataReader(connectString, "DormeniaX_GetLangOnLogin", CommandType.StoredProcedure, plist);

                if (dt != null) {
                    while (dt.Read()) {
                        // The last non-NULL Language value is returned; no row leaves it empty.
                        if ((dt["Language"] != null) && (dt["Language"] != DBNull.Value))
                            result = Convert.ToString(dt["Language"]);
                    }
                    dt.Close();
                }
            }
            catch (BusinessException be) {
                throw be;
            }
            catch (Exception ex) {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Gets the system roles.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="session">The session.</param>
        /// <param name="keyword">The keyword.</param>
        /// <returns></returns>
        /// <exception cref="Dormenia.Common.BusinessException">1000020 - Sys role error.</exception>
        public List<SysRole> GetSysRoles(string connectString, int accountID, string session, string keyword) {
            // Starts empty, so no matching roles give an empty list.
            List<SysRole> returnList = new List<SysRole>();
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                // Init store procedure parameters
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@AccountId", accountID));
                plist.Add(new SqlParameter("@Session", session));
                plist.Add(new SqlParameter("@Keywords", keyword));
                plist.Add(pErrDes);

                using (SqlConnection conn = new SqlConnection(connectString)) {
                    // The reader is closed before the error output is read, for the same reason as
                    // in GetAllAccounts.
                    SqlDataReader sdr = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetSysRoles]", CommandType.StoredProcedure, plist);

                    // Read data into model and add into list
                    while (sdr.Read()) {
                        SysRole role = new SysRole();
                        role.ID = FunctionFactory.NullToZero(sdr["ID"]);
                        role.RoleName = FunctionFactory.NullToEmpty(sdr["RoleName"]);
                        role.Descriptions = FunctionFactory.NullToEmpty(sdr["Descriptions"]);

                        returnList.Add(role);
                    }

                    // Close resource
                    sdr.Close();

                    // Get error code from store procedure
                    FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
                }
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Non-business failures become GetSysRolesError, without the procedure's error
                // output.
                throw new BusinessException(CommandException.GetSysRolesError, Messages.GetMessageByKey(CommandException.GetSysRolesError.ToString()), ex);
            }

            return returnList;
        }

        /// <summary>
        /// Gets the system role permissions.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="session">The session.</param>
        /// <param name="roleId">The role id.</param>
        /// <returns></returns>
        public List<SysRolePermission> GetSysRolePermissions(string connectString, int accountID, string session, int roleId = 0) {
            // When roleId is omitted, 0 is sent as @RoleId; how the procedure treats 0 is decided
            // in the database.
            List<SysRolePermission> returnList = new List<SysRolePermission>();
            SqlParameter pErrDes = CreateErrorParameter();
            try {
                // Init store procedure parameters
                List<SqlParameter> plist = new List<SqlParameter>();
                plist.Add(new SqlParameter("@AccountId", accountID));
                plist.Add(new SqlParameter("@Session", session));
                plist.Add(new SqlParameter("@RoleId", roleId));
                plist.Add(pErrDes);

                using (SqlConnection conn = new SqlConnection(connectString)) {
                    SqlDataReader sdr = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetSysRolePermissions]", CommandType.StoredProcedure, plist);

                    // Read data into model and add into list
                    while (sdr.Read()) {
                        SysRolePermission model = new SysRolePermission();

                        model.ID = FunctionFactory.NullToZero(sdr["ID"]);
                        model.RoleID = FunctionFactory.NullToZero(sdr["RoleID"]);
                        model.MenuID = FunctionFactory.NullToZero(sdr["MenuID"]);
                        model.MenuName = FunctionFactory.NullToEmpty(sdr["MenuName"]);
                        model.MenuParentID = FunctionFactory.NullToZero(sdr["ParentID"]);
                        model.MenuLevelID = FunctionFactory.NullToZero(sdr["LevelID"]);
                        // Menu fields come from the joined ParentID, LevelID and PlatformType
                        // columns, each read by name.
                        model.MenuPlatformType = FunctionFactory.NullToZero(sdr["PlatformType"]);

                        returnList.Add(model);
                    }

                    // Close resource
                    sdr.Close();

                    // Get error code from store procedure
                    FunctionFactory.GetBusinessException(int.Parse(pErrDes.Value.ToString()));
                }
            }
            catch (BusinessException ex) {
                throw ex;
            }
            catch (Exception ex) {
                // Non-business failures become GetSysRolePermissionssError, without the
                // procedure's error output.
                throw new BusinessException(CommandException.GetSysRolePermissionssError, Messages.GetMessageByKey(CommandException.GetSysRolePermissionssError.ToString()), ex);
            }

            return returnList;
        }
    }
}
