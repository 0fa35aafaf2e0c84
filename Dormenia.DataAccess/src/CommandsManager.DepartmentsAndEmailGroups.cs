/*
 * Each public method runs one stored procedure for departments, operational areas, email and SMS
 * settings, report email groups or email users. All follow one pattern: build a parameter list
 * that includes a fresh error parameter from CreateErrorParameter, run it through DBHelper as a
 * reader, scalar or command, and map columns with the FunctionFactory null helpers. Then the
 * parsed error code goes to FunctionFactory.GetBusinessException. BusinessException is rethrown as
 * is, and any other exception is wrapped in a BusinessException under a per-method message key.
 * The methods share no state, and GetUserGroupReports alone folds flat rows into nested objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        #region Deptartment
        #region GetDepartmentDetail
        /// <summary>
        /// Get department detail by department id
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="departID"></param>
        /// <returns></returns>
        public Department GetDepartmentDetail(string connectString, int accountID, string sessionID, int departID)
        {
            // Created before the query and returned even when the procedure yields no row, so the
            // caller then gets a Department with default fields rather than null, unlike
            // GetEmailSettings.
            Department department = new Department();
            // A new error parameter is made on every call; its Value is read only after the
            // procedure has run and is parsed as an int to decide whether a business error
            // follows.
            SqlParameter errerCodeParamter = CreateErrorParameter();
            try
            {
                // The error parameter goes into the same list as the inputs so the procedure can
                // hand back a code through it.
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@deptid", departID));
                parameters.Add(errerCodeParamter);
                // The whole reader is consumed inside this block, because a SqlDataReader cannot
                // be read once its connection has been disposed at the end of the using.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getDeptInfo", CommandType.StoredProcedure, parameters);
                    // Only the first row is used; any further rows are ignored.
                    if (reader.Read())
                    {
                        // ID, SessionID and AccountID are copied from the arguments rather than
                        // read from the result, and only when a row came back.
                        department.ID = departID;
                        department.SessionID = sessionID;
                        department.AccountID = accountID;
                        // NullToEmpty and NullToZero turn database NULLs into empty strings or 0.
                        // A column name missing from the result makes the indexer throw
                        // IndexOutOfRangeException, which ends as error 1012.
                        department.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        department.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        department.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        department.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        department.LocLang1 = FunctionFactory.NullToEmpty(reader["locLang1"]);
                        department.LocLang2 = FunctionFactory.NullToEmpty(reader["locLang2"]);
                        department.ParentID = FunctionFactory.NullToZero(reader["parentid"]);
                        department.DepartmentLevel = FunctionFactory.NullToZero(reader["LevelNumber"]);
                        department.SMS_AreaCode = FunctionFactory.NullToEmpty(reader["SMS_AreaCode"]);
                        department.SMS_PhoneNumber = FunctionFactory.NullToEmpty(reader["SMS_PhoneNumber"]);
                        department.SMS_IP = FunctionFactory.NullToEmpty(reader["SMS_IP"]);
                        department.NOC_Email = FunctionFactory.NullToEmpty(reader["NOC_Email"]);
                    }
                    // Closing comes before reading the error parameter, because SqlClient fills
                    // output parameters only once the data reader is closed; reading earlier would
                    // see the value from before execution.
                    reader.Close();
                    // A null Value makes ToString throw NullReferenceException, and DBNull gives
                    // an empty string that int.Parse rejects with FormatException. Both land in
                    // the general catch and become error 1012.
                    FunctionFactory.GetBusinessException(int.Parse(errerCodeParamter.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                // Business errors, including one raised from the returned code, pass through so
                // that their own code reaches the caller instead of 1012.
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1012, Messages.GetMessageByKey(1012), e);
            }
            // Reached only when GetBusinessException returned normally for the error code.
            return department;
        }
        #endregion

        #region CheckDepartmentNameIsExist
        /// <summary>
        /// Check department name is exist.
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="session"></param>
        /// <param name="nameLang1"></param>
        /// <param name="nameLang2"></param>
        /// <param name="departId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public int CheckDepartmentNameIsExist(string connectString, int accountID, string session, string nameLang1, string nameLang2, int departId, int parentId)
        {
            // Returns the integer scalar from usp_CheckDepartmentNameExist, or 0 when it returns
            // no row or NULL; what a non-zero value means is left to the procedure and the
            // callers.
            SqlParameter errorCodeParamter = CreateErrorParameter();
            int result = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                // Both language names and both ids go into the single call, so one round trip
                // checks them together.
                parameters.Add(new SqlParameter("@namelang1", nameLang1));
                parameters.Add(new SqlParameter("@namelang2", nameLang2));
                parameters.Add(new SqlParameter("@departmentid", departId));
                parameters.Add(new SqlParameter("@ParentId", parentId));
                parameters.Add(errorCodeParamter);

                // ExecuteScalar receives the connection string, not a connection, so opening and
                // closing the connection happen inside DBHelper for this call.
                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckDepartmentNameExist", CommandType.StoredProcedure, parameters);
                // null means the query returned no rows and DBNull means the first column was
                // NULL; both leave result at 0.
                if (obj != null && obj != DBNull.Value)
                {
                    // This is an unboxing cast, so the scalar must be exactly an Int32. A bigint
                    // or decimal column throws InvalidCastException, which the general catch turns
                    // into error 1008.
                    result = (int)obj;
                }
                // Checked after the scalar has been taken, so a raised error code discards a value
                // already read.
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                // Wraps connection failures, cast errors and the like, keeping the original as the
                // inner exception.
                throw new BusinessException(1008, Messages.GetMessageByKey(1008), e);
            }

            return result;
        }
        #endregion

        #region GetDepartsByAccountIDForDoubleLanguage
        /// <summary>
        /// Get department List by account id for double language and every upload user see department only
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public List<Department> GetDepartsByAccountIDForDoubleLanguage(string connectString, int accountID, string sessionID)
        {
            // Starts empty, so a procedure that returns no rows gives an empty list, never null.
            List<Department> deptList = new List<Department>();
            SqlParameter errerCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(errerCodeParamter);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getDepts", CommandType.StoredProcedure, parameters);
                    // One Department per row, in the order the procedure returns them.
                    while (reader.Read())
                    {
                        Department deptment = new Department();
                        // Only ID and the two language names are mapped here; every other
                        // Department field stays at its default, so a full record needs
                        // GetDepartmentDetail.
                        deptment.ID = FunctionFactory.NullToZero(reader["ID"]);
                        deptment.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        deptment.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);
                        deptList.Add(deptment);
                    }
                    // Same order as in GetDepartmentDetail: the reader is closed first, then the
                    // error code is read.
                    reader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errerCodeParamter.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1008, Messages.GetMessageByKey(1008), e);
            }
            return deptList;
        }
        #endregion
        #endregion

        #region Effective Areas
        /// <summary>
        /// Get Operational Areas
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public List<OperationalArea> GetOperationalAreas(string connectString, int accountID, string session)
        {
            // An empty list is returned when the procedure returns no rows.
            var result = new List<OperationalArea>();
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@AccountId", accountID));
                parameters.Add(new SqlParameter("@Session", session));
                parameters.Add(errorCodeParamter);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The procedure name is schema-qualified, and unexpected failures for this
                    // call map to message key 1000028.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetOperationalAreas]", CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        var item = new OperationalArea();
                        // ID and Name are the only columns read; a NULL ID becomes 0 and a NULL
                        // Name becomes an empty string.
                        item.ID = FunctionFactory.NullToZero(reader["ID"]);
                        item.Name = FunctionFactory.NullToEmpty(reader["Name"]);
                        result.Add(item);
                    }
                    // Closed before the error parameter is read, for the output-parameter reason
                    // given in GetDepartmentDetail.
                    reader.Close();

                    FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1000028, Messages.GetMessageByKey(1000028), e);
            }
            return result;
        }

        #endregion 

        #region Email

        /// <summary>
        /// Reset Email Settings
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="serverName"></param>
        /// <param name="serverPort"></param>
        /// <param name="logonAccount"></param>
        /// <param name="logonPassword"></param>
        /// <param name="from"></param>
        public void ResetEmailSettings(string connectString, string serverName, int serverPort, string logonAccount, string logonPassword, bool isEnableSsl,
                                       string from, string replyContent,
                                       string smsGatewayIP,
                                       bool isEnableEmailServer, bool isEnableSMSGateway
                                       )
        {
            // No account or session goes to the procedure; the settings are written in one call
            // with one error check afterwards.
            SqlParameter errerCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errerCodeParamter);
                parameters.Add(new SqlParameter("@emailServerName", serverName));
                parameters.Add(new SqlParameter("@emailServerPort", serverPort));
                parameters.Add(new SqlParameter("@emailAccountName", logonAccount));
                parameters.Add(new SqlParameter("@emailAccountPwd", logonPassword));
                // SSL is sent as the integer 1 or 0, while the two enable flags below are sent as
                // bool values, which SqlParameter infers as SqlDbType.Bit.
                parameters.Add(new SqlParameter("@enableSsl", isEnableSsl ? 1 : 0));
                parameters.Add(new SqlParameter("@emailFrom", from));
                // GetEmailSettings also returns TriggerTime, NotificationTime,
                // SmsGatewayMobileNumber and ResendNoticeTime, none of which this method sends.
                parameters.Add(new SqlParameter("@replyContent", replyContent));
                parameters.Add(new SqlParameter("@smsGatewayIP", smsGatewayIP));
                parameters.Add(new SqlParameter("@isEnableEmailServer", isEnableEmailServer));
                parameters.Add(new SqlParameter("@isEnableSMSGateway", isEnableSMSGateway));

                // No result of the command is used, so success is judged only by the error
                // parameter read next.
                DBHelper.ExecuteCommand(connectString, "usp_UpdateEmailSettings", CommandType.StoredProcedure, parameters);

                // A null or DBNull error value makes the parse fail, and the call ends as error
                // 1201.
                FunctionFactory.GetBusinessException(int.Parse(errerCodeParamter.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1201, Messages.GetMessageByKey(1201), e);
            }
        }

        /// <summary>
        /// Get Email Settings.
        /// </summary>
        /// <returns></returns>
        public EmailSettings GetEmailSettings(string connectString)
        {
            // Stays null when the procedure returns no row, so callers must handle a null result.
            EmailSettings emailSettings = null;
            SqlParameter errerCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errerCodeParamter);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_GetEmailSettings", CommandType.StoredProcedure, parameters);
                    // Only the first row is read; further rows are ignored.
                    if (reader.Read())
                    {
                        emailSettings = new EmailSettings();
                        emailSettings.ServerName = FunctionFactory.NullToEmpty(reader["emailServer"]);
                        // NullToZero makes a NULL port come back as 0; the same applies to
                        // ResendNoticeTime below.
                        emailSettings.ServerPort = FunctionFactory.NullToZero(reader["emailServerPort"]);
                        emailSettings.ServerAccount = FunctionFactory.NullToEmpty(reader["emailLogonAccount"]);
                        emailSettings.ServerPassword = FunctionFactory.NullToEmpty(reader["emailLogonPassword"]);
                        // NullToFalse maps a NULL flag column to false, so unset switches read as
                        // disabled; the two enable flags below work the same way.
                        emailSettings.IsEnableSsl = FunctionFactory.NullToFalse(reader["isEnableSsl"]);
                        emailSettings.From = FunctionFactory.NullToEmpty(reader["emailServerFrom"]);
                        emailSettings.Content = FunctionFactory.NullToEmpty(reader["emailServerContent"]);

                        // The trigger and notification times are kept as the strings stored in the
                        // database and are not parsed here.
                        emailSettings.TriggerTime = FunctionFactory.NullToEmpty(reader["emailServerTriggerTime"]);
                        emailSettings.NotificationTime = FunctionFactory.NullToEmpty(reader["emailServerNotificationTime"]);
                        emailSettings.SmsGatewayIP = FunctionFactory.NullToEmpty(reader["smsGatewayIP"]);
                        emailSettings.SmsGatewayMobileNumber = FunctionFactory.NullToEmpty(reader["smsGatewayMobile"]);
                        emailSettings.ResendNoticeTime = FunctionFactory.NullToZero(reader["resendNoticeMinutes"]);
                        emailSettings.IsEnableEmailServer = FunctionFactory.NullToFalse(reader["isEnableEmailServer"]);
                        emailSettings.IsEnableSMSGateway = FunctionFactory.NullToFalse(reader["isEnableSMSGateway"]);
                    }
                    reader.Close();
                }
                // Read after the using block has closed the reader and disposed the connection;
                // the output value remains on the parameter object.
                FunctionFactory.GetBusinessException(int.Parse(errerCodeParamter.Value.ToString()));
                // Returned inside the try, after the error check, so a raised code never hands
                // back partly read settings.
                return emailSettings;
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1202, Messages.GetMessageByKey(1202), e);
            }
        }

        /// <summary>
        /// Get User Group Reports that the sheduled report every hour or every day or every week or every month.
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="scheduleType"></param>
        /// <param name="reportIds"></param>
        /// <returns></returns>
        public List<Dormenia.Common.Entities.EmailUserGroups> GetUserGroupReports(string connectString,  string scheduleType, ref List<int> reportIds)
        {
            // The pre values remember the previous row, so rows are merged only when they follow
            // each other. The rows must therefore be sorted by user and, within one user, by
            // group. Starting at -1 sends the first row into the new-user branch unless its userId
            // is -1.
            int preUserId = -1, curUserId = -1, preGroupId = -1;
            int curGroupId = -1, curReportId = -1;
            // userGroup and reportGroup point at the user and group being filled, and they carry
            // over from one row to the next.
            EmailUserGroups userGroup = null;
            EmailGroup reportGroup = null;
            // One ReportCollection serves every lookup; GetReportById turns each row's reportId
            // into the report object stored in a group.
            ReportCollection reportCollection = new ReportCollection();
            List<EmailUserGroups> users = new List<EmailUserGroups>();
            SqlParameter errerCodeParamter = CreateErrorParameter();

            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errerCodeParamter);
                // The schedule type is sent as the string the caller gives; the procedure uses it
                // to choose which rows come back.
                parameters.Add(new SqlParameter("@scheduleType", scheduleType));
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_GetGroupUserReports", CommandType.StoredProcedure, parameters);
                    // Rows (u1,g1,r5), (u1,g1,r7), (u1,g2,r5), (u2,g1,r7) give u1 with g1 holding
                    // r5 and r7 and g2 holding r5, plus u2 with g1 holding r7; reportIds gains 5
                    // then 7.
                    while (reader.Read())
                    {
                        curUserId = FunctionFactory.NullToZero(reader["userId"]);
                        // Only the previous row is compared, so a user whose rows resume after
                        // another user's rows gets a second entry in the result.
                        if (curUserId != preUserId)
                        {
                            // User and Groups are used without being assigned, so the
                            // EmailUserGroups constructor must create them.
                            userGroup = new EmailUserGroups();
                            userGroup.User.UserId = curUserId;
                            userGroup.User.FirstName = FunctionFactory.NullToEmpty(reader["firstName"]);
                            userGroup.User.LastName = FunctionFactory.NullToEmpty(reader["lastName"]);
                            userGroup.User.EmailAddress = FunctionFactory.NullToEmpty(reader["emailAddress"]);

                            curGroupId = FunctionFactory.NullToZero(reader["groupId"]);
                            // reportGroup is replaced only when the user has no group with this id
                            // yet; otherwise the report below goes into the reportGroup left from
                            // earlier rows.
                            if (userGroup.Groups.Find(g => g.GroupId == curGroupId) == null)
                            {
                                reportGroup = new Dormenia.Common.Entities.EmailGroup();
                                reportGroup.GroupId = FunctionFactory.NullToZero(reader["groupId"]);
                                reportGroup.GroupName = FunctionFactory.NullToEmpty(reader["groupName"]);
                                userGroup.Groups.Add(reportGroup);
                            }

                            curReportId = FunctionFactory.NullToZero(reader["reportId"]);
                            // A report is added only if the group holds no report with the same
                            // ReportID, so repeated rows do not duplicate it.
                            if (reportGroup.Reports.Find(t=>t.ReportID == curReportId)==null)
                            {
                                reportGroup.Reports.Add(
                                    reportCollection.GetReportById(curReportId)) ;
                            }

                            preGroupId = curGroupId;
                            preUserId = curUserId;
                            // The user enters the result on its first row; later rows for the same
                            // user change this same object, already in the list.
                            users.Add(userGroup);
                        }
                        else
                        {
                                // Same user as the previous row: a different group id starts a new
                                // EmailGroup that receives this row's report.
                                curGroupId = FunctionFactory.NullToZero(reader["groupId"]);
                                if (curGroupId!=preGroupId)
                                {
                                    reportGroup = new Dormenia.Common.Entities.EmailGroup();
                                    reportGroup.GroupId = FunctionFactory.NullToZero(reader["groupId"]);
                                    reportGroup.GroupName = FunctionFactory.NullToEmpty(reader["groupName"]);
                                    curReportId = FunctionFactory.NullToZero(reader["reportId"]);
                                    if (reportGroup.Reports.Find(t=>t.ReportID==curReportId)==null)
                                    {
                                        reportGroup.Reports.Add(
                                            reportCollection.GetReportById(curReportId));
                                    }
                                    preGroupId = curGroupId;
                                    // The new group is attached only if the user has no group with
                                    // this id yet.
                                    if (userGroup.Groups.Find(g=>g.GroupId==curGroupId)==null)
                                    {
                                        userGroup.Groups.Add(reportGroup);
                                    }
                                    
                                }
                                else
                                { 
                                    // Same user and same group as the previous row: only the
                                    // report is added, if it is not already present.
                                    curReportId = FunctionFactory.NullToZero(reader["reportId"]);
                                    if (reportGroup.Reports.Find(r=>r.ReportID==curReportId)==null)
                                    {
                                        reportGroup.Reports.Add(
                                            reportCollection.GetReportById(curReportId));
                                    }
                                }
                        }

                        // Runs for every row and collects distinct report ids across all users in
                        // first-seen order; ids the caller's list already holds are kept and not
                        // repeated.
                        if (!reportIds.Contains(curReportId))
                        {
                            reportIds.Add(curReportId);
                        }
                    }
                    reader.Close();
                }
                // Checked after the reader is closed; on an error the collected users are not
                // returned.
                FunctionFactory.GetBusinessException(int.Parse(errerCodeParamter.Value.ToString()));
                return users;
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1203, Messages.GetMessageByKey(1203), e);
            }
        }

        /// <summary>
        /// Checks the name of the report group is exist by group name
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="session"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public int CheckReportGroupNameIsExist(string connectString, int accountID, string session, string groupName)
        {
            // Same scalar pattern as CheckDepartmentNameIsExist: 0 for no row or NULL, otherwise
            // the Int32 result, and unexpected failures become error 1206.
            SqlParameter errorCodeParamter = CreateErrorParameter();
            int result = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@groupName", groupName));
                parameters.Add(errorCodeParamter);

                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckReportGroupNameExist", CommandType.StoredProcedure, parameters);
                if (obj != null && obj != DBNull.Value)
                {
                    // An unboxing cast, so a scalar of any type other than Int32 throws and is
                    // wrapped as error 1206.
                    result = (int)obj;
                }
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1206, Messages.GetMessageByKey(1206), e);
            }

            return result;
        }

        /// <summary>
        /// Inserts the new email groups.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="sqlXml">The SQL XML.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        public void InsertNewEmailGroups(string connectString, SqlXml sqlXml, int accountID, string sessionID)
        {
            // Creates one or more email groups from a single XML document in one procedure call,
            // then checks the error code.
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                // SqlXml.Value throws SqlNullValueException when the instance holds SQL NULL, and
                // a null sqlXml throws NullReferenceException; both happen before any database
                // call and become error 1207.
                parameters.Add(new SqlParameter("@reportgroups", sqlXml.Value));
                parameters.Add(errorCodeParamter);

                DBHelper.ExecuteCommand(connectString, "usp_createEmailgroups", CommandType.StoredProcedure, parameters);
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1207, Messages.GetMessageByKey(1207), e);
            }
        }

        /// <summary>
        /// Gets the Email groups.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="keyword">The keyword.</param>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        public List<EmailGroup> GetEmailGroups(string connectString, int accountID, string sessionID, string keyword, int userId=-1)
        {
            // Empty when no groups match; never null on a normal return.
            List<EmailGroup> emailGroups = new List<EmailGroup>();
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errorCodeParamter);
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));

                // The default userId of -1 selects search by keyword; any other value selects
                // search by user, and the keyword is not sent at all.
                if (userId == -1)
                    parameters.Add(new SqlParameter("@keyword", keyword));
                else
                    parameters.Add(new SqlParameter("@userId", userId));

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The procedure choice repeats the test above, and both must stay in step,
                    // because each procedure is given only one of @keyword or @userId.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, userId == -1? "usp_getReportGroups" : "usp_getReportGroupsByUserId", CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        Dormenia.Common.Entities.EmailGroup group = new Dormenia.Common.Entities.EmailGroup();
                        // Here the group id comes from the column id, while
                        // usp_GetGroupUserReports supplies it as groupId.
                        group.GroupId = FunctionFactory.NullToZero(reader["id"]);
                        group.GroupName = FunctionFactory.NullToEmpty(reader["groupName"]);
                        group.GroupEmailAddress = FunctionFactory.NullToEmpty(reader["emailAddress"]);
                        group.Description = FunctionFactory.NullToEmpty(reader["groupDescription"]);
                        // Enum.Parse accepts a member name or a numeric string. Anything else,
                        // including NULL whose ToString is empty, throws ArgumentException and
                        // fails the whole call as error 1206.
                        group.ScheduleType = (EnumEmailScheduleType)Enum.Parse(typeof(EnumEmailScheduleType), reader["scheduleType"].ToString());
                        emailGroups.Add(group);
                    }
                    reader.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
                return emailGroups;
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1206, Messages.GetMessageByKey(1206), e);
            }
        }

        public List<EmailGroup> GetEmailGroupsByKeyword(string connectString, int accountID, string sessionID, string keyword)
        {
            // Leaves userId at its default of -1, so the keyword path and usp_getReportGroups are
            // used.
            return GetEmailGroups(connectString, accountID, sessionID, keyword);
        }

        public List<EmailGroup> GetEmailGroupsByUserId(string connectString, int accountID, string sessionID, int userId)
        {
            // keyword is null and goes unused because any userId other than -1 takes the per-user
            // path; passing -1 here would instead search with a null keyword.
            return GetEmailGroups(connectString, accountID, sessionID, null, userId);
        }

        /// <summary>
        /// Gets the reports by group ID.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public List<int> GetReportsByGroupId(string connectString, int accountID, string sessionID, int groupId)
        {
            // Report ids come back in row order; a NULL id becomes 0 and duplicates are kept.
            List<int> reportIds = new List<int>();
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errorCodeParamter);
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@groupId", groupId));

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // No report objects are built here, only their ids; the same error key 1206 is
                    // used as for the other group reads.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getReportIdsByGroupId", CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        reportIds.Add(FunctionFactory.NullToZero(reader["reportId"]));
                    }
                    reader.Close();
                }
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
                return reportIds;
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1206, Messages.GetMessageByKey(1206), e);
            }
        }

        /// <summary>
        /// Upadtes the report group
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="group"></param>
        public void ModifyEmailGroup(string connectString, int accountID, string sessionID, EmailGroup group)
        {
            // Updates the group's fields and its report list in one call; a null group throws
            // NullReferenceException and becomes error 1208.
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errorCodeParamter);
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@groupId", group.GroupId));
                parameters.Add(new SqlParameter("@groupName", group.GroupName));   
                parameters.Add(new SqlParameter("@groupEmail", group.GroupEmailAddress));   
                // ScheduleType is stored as its enum member name, the form that GetEmailGroups
                // parses back with Enum.Parse.
                parameters.Add(new SqlParameter("@scheduleType", group.ScheduleType.ToString()));
                parameters.Add(new SqlParameter("@description", group.Description));
                parameters.Add(new SqlParameter("@reportIds", group.ReportIds));
                // As with the other writes, success is decided only by the error parameter checked
                // after the command.
                DBHelper.ExecuteCommand(connectString, "usp_UpdateEmailGroup", CommandType.StoredProcedure, parameters);
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1208, Messages.GetMessageByKey(1208), e);
            }
        }

        /// <summary>
        /// Checks the email users by group id.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns></returns>
        public bool CheckEmailUsersByGroupId(string connectString, int accountID, string sessionID, int groupId)
        {
            // Becomes true only when the procedure's scalar parses as an integer greater than 0.
            bool result = false;
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errorCodeParamter);
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@groupId", groupId));

                object obj = DBHelper.ExecuteScalar(connectString, "usp_getGroupUsers", CommandType.StoredProcedure, parameters);
                // null (no rows) and DBNull (empty ToString) both give false; a scalar of 3 gives
                // true and 0 gives false; a non-numeric value makes int.Parse throw, ending as
                // error 1206.
                if (obj != null && obj.ToString() != string.Empty && int.Parse(obj.ToString()) > 0)
                    result = true;

                // The error code is checked even when result was already decided, and a raised
                // code wins over the boolean.
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
                return result;
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1206, Messages.GetMessageByKey(1206), e);
            }
        }

        /// <summary>
        /// Deletes the email groups.
        /// </summary>
        /// <param name="connectString">The connect string.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="groups">The groups.</param>
        public void DeleteEmailGroups(string connectString, int accountID, string sessionID, List<EmailGroup> groups)
        {
            SqlParameter errorCodeParamter = CreateErrorParameter();
            try
            {
                // Builds a comma-separated id list: groups with ids 3, 8 and 12 give "3,8,12",
                // with a comma after every id but the last.
                string groupIds = string.Empty;
                if (groups != null && groups.Count > 0)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        groupIds += i < groups.Count - 1 ? groups[i].GroupId.ToString() + "," : groups[i].GroupId.ToString();
                    }
                }
                // A null or empty list leaves groupIds empty, so no procedure runs and the method
                // returns without error.
                if (!string.IsNullOrEmpty(groupIds))
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters.Add(errorCodeParamter);
                    parameters.Add(new SqlParameter("@accountid", accountID));
                    parameters.Add(new SqlParameter("@session", sessionID));
                    parameters.Add(new SqlParameter("@groupIds", groupIds));

                    // All listed groups are deleted in one procedure call, and a single error code
                    // covers the whole batch.
                    DBHelper.ExecuteCommand(connectString, "usp_deleteReportGroups", CommandType.StoredProcedure, parameters);
                    FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
                }
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                //push the exception to the application to deal
                throw new BusinessException(1211, Messages.GetMessageByKey(1211), e);
            }
        }

        #region CheckEmailUserNameAndEmailIsExist
        /// <summary>
        /// Check Email user name or email is exist.
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="accountID"></param>
        /// <param name="session"></param>
        /// <param name="firstname"></param>
        /// <param name="lastname"></param>
        /// <param name="email"></param>
        /// <param name="IsCheckName"></param>
        /// <returns></returns>
        public int CheckEmailUserNameAndEmailIsExist(string connectString, int accountID, string session, string firstname, string lastname, string email,bool IsCheckName)
        {
            // Same scalar pattern as the other existence checks: 0 for no row or NULL, otherwise
            // the Int32 result.
            SqlParameter errorCodeParamter = CreateErrorParameter();
            int result = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@firstName", firstname));
                parameters.Add(new SqlParameter("@lastName", lastname));
                parameters.Add(new SqlParameter("@email", email));
                // IsCheckName goes as a bool, inferred as bit, alongside both names and the email,
                // and the procedure decides how it affects the check.
                parameters.Add(new SqlParameter("@isCheckName", IsCheckName));
                parameters.Add(errorCodeParamter);

                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckEmailUserNameAndEmailExist", CommandType.StoredProcedure, parameters);
                if (obj != null && obj != DBNull.Value)
                {
                    // Unboxing cast again: the scalar must be an Int32, or the call fails as error
                    // 1213.
                    result = (int)obj;
                }
                FunctionFactory.GetBusinessException(int.Parse(errorCodeParamter.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception e)
            {
                // Anything other than a BusinessException, such as a failed cast or a connection
                // error, becomes error 1213 with the original kept as the inner exception.
                throw new BusinessException(1213, Messages.GetMessageByKey(1213), e);
            }

            return result;
        }
        #endregion
        #endregion

    }
}
