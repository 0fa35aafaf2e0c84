/*
 * Runs the login, session and account-check stored procedures for CommandsManager, and turns a
 * weekly set of time slots into report rows. The database methods each build a SqlParameter list
 * that ends with the error parameter from CreateErrorParameter. Each then runs a procedure through
 * DBHelper and reads rows, a scalar or nothing. All except GetSessionStatus then pass the integer
 * parsed from that parameter's Value to FunctionFactory.GetBusinessException. Those same methods
 * rethrow a BusinessException unchanged and wrap any other exception in a new BusinessException,
 * whose code is fixed per method and whose message is looked up by that code; GetSessionStatus
 * returns a code instead. Login, CheckPasswordByAccountUserId and ChangeLoginPasswordById hash
 * passwords with FunctionFactory.GetMD5_32 over ASCII, so all three send the database the same
 * form of a given password.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dormenia.Common;
using Dormenia.Common.Entities;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        /// <summary>
        /// Builds one row per slot category of dailySlots that holds at least one slot, all tagged
        /// with rightID, and puts a column-number header row first. Categories go in a fixed order:
        /// Monday through Sunday, then Everyday, Weekdays and Weekends. A category with an empty
        /// list produces no row.
        /// </summary>
        private List<ListOfDailySlots> GenerateReportSlots(int rightID, DailySlots dailySlots)
        {
            List<ListOfDailySlots> result = new List<ListOfDailySlots>();
            ListOfDailySlots item = null;
            // Separator placed between each slot's StartTime and EndTime when a slot is rendered
            // as one cell string.
            string symbol = "-";
            // LanguageType picks how day labels are built: "single" looks labels up under the
            // Language value alone, and any other value builds a two-part label from language1 and
            // language2.
            string language = ParameterSender.GetParameterValue("LanguageType").ToString();
            string langValue = ParameterSender.GetParameterValue("Language").ToString();
            // Defaults used as the two language keys when LanguageType is neither "single" nor
            // "multi".
            string language1 = "English";
            string language2 = "Chinese";
            // In "multi" mode the Language value is read as two keys separated by '/'; a value
            // without '/' makes index 1 throw IndexOutOfRangeException, and anything after a
            // second '/' is ignored.
            if (language == "multi")
            {
                language1 = langValue.Split('/')[0];
                language2 = langValue.Split('/')[1];
            }
            // Each category block has the same shape: Slot1 always takes element 0, and Slot2 to
            // Slot5 take elements 1 to 4 only when Count is large enough, otherwise string.Empty.
            // Elements past the fifth are not shown. For example, if two Monday slots render as
            // 08:00 to 12:00 and 13:00 to 17:00, the row has Slot1 "08:00-12:00", Slot2
            // "13:00-17:00" and empty Slot3 to Slot5.
            if (dailySlots.Monday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                // The label is the message for key "mon" in the single language, or both
                // languages' messages joined by '/', such as the first language's text, a slash,
                // then the second language's text.
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "mon") : Messages.GetMessageByKey(language1, "mon") + "/" + Messages.GetMessageByKey(language2, "mon");
                item.Slot1 = dailySlots.Monday[0].StartTime + symbol + dailySlots.Monday[0].EndTime;
                item.Slot2 = dailySlots.Monday.Count > 1 ? dailySlots.Monday[1].StartTime + symbol + dailySlots.Monday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Monday.Count > 2 ? dailySlots.Monday[2].StartTime + symbol + dailySlots.Monday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Monday.Count > 3 ? dailySlots.Monday[3].StartTime + symbol + dailySlots.Monday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Monday.Count > 4 ? dailySlots.Monday[4].StartTime + symbol + dailySlots.Monday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Tuesday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "tue") : Messages.GetMessageByKey(language1, "tue") + "/" + Messages.GetMessageByKey(language2, "tue");
                item.Slot1 = dailySlots.Tuesday[0].StartTime + symbol + dailySlots.Tuesday[0].EndTime;
                item.Slot2 = dailySlots.Tuesday.Count > 1 ? dailySlots.Tuesday[1].StartTime + symbol + dailySlots.Tuesday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Tuesday.Count > 2 ? dailySlots.Tuesday[2].StartTime + symbol + dailySlots.Tuesday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Tuesday.Count > 3 ? dailySlots.Tuesday[3].StartTime + symbol + dailySlots.Tuesday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Tuesday.Count > 4 ? dailySlots.Tuesday[4].StartTime + symbol + dailySlots.Tuesday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Wednesday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "wed") : Messages.GetMessageByKey(language1, "wed") + "/" + Messages.GetMessageByKey(language2, "wed");
                item.Slot1 = dailySlots.Wednesday[0].StartTime + symbol + dailySlots.Wednesday[0].EndTime;
                item.Slot2 = dailySlots.Wednesday.Count > 1 ? dailySlots.Wednesday[1].StartTime + symbol + dailySlots.Wednesday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Wednesday.Count > 2 ? dailySlots.Wednesday[2].StartTime + symbol + dailySlots.Wednesday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Wednesday.Count > 3 ? dailySlots.Wednesday[3].StartTime + symbol + dailySlots.Wednesday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Wednesday.Count > 4 ? dailySlots.Wednesday[4].StartTime + symbol + dailySlots.Wednesday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Thursday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "thu") : Messages.GetMessageByKey(language1, "thu") + "/" + Messages.GetMessageByKey(language2, "thu");
                item.Slot1 = dailySlots.Thursday[0].StartTime + symbol + dailySlots.Thursday[0].EndTime;
                item.Slot2 = dailySlots.Thursday.Count > 1 ? dailySlots.Thursday[1].StartTime + symbol + dailySlots.Thursday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Thursday.Count > 2 ? dailySlots.Thursday[2].StartTime + symbol + dailySlots.Thursday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Thursday.Count > 3 ? dailySlots.Thursday[3].StartTime + symbol + dailySlots.Thursday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Thursday.Count > 4 ? dailySlots.Thursday[4].StartTime + symbol + dailySlots.Thursday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Friday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "fri") : Messages.GetMessageByKey(language1, "fri") + "/" + Messages.GetMessageByKey(language2, "fri");
                item.Slot1 = dailySlots.Friday[0].StartTime + symbol + dailySlots.Friday[0].EndTime;
                item.Slot2 = dailySlots.Friday.Count > 1 ? dailySlots.Friday[1].StartTime + symbol + dailySlots.Friday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Friday.Count > 2 ? dailySlots.Friday[2].StartTime + symbol + dailySlots.Friday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Friday.Count > 3 ? dailySlots.Friday[3].StartTime + symbol + dailySlots.Friday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Friday.Count > 4 ? dailySlots.Friday[4].StartTime + symbol + dailySlots.Friday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Saturday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "sat") : Messages.GetMessageByKey(language1, "sat") + "/" + Messages.GetMessageByKey(language2, "sat");
                item.Slot1 = dailySlots.Saturday[0].StartTime + symbol + dailySlots.Saturday[0].EndTime;
                item.Slot2 = dailySlots.Saturday.Count > 1 ? dailySlots.Saturday[1].StartTime + symbol + dailySlots.Saturday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Saturday.Count > 2 ? dailySlots.Saturday[2].StartTime + symbol + dailySlots.Saturday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Saturday.Count > 3 ? dailySlots.Saturday[3].StartTime + symbol + dailySlots.Saturday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Saturday.Count > 4 ? dailySlots.Saturday[4].StartTime + symbol + dailySlots.Saturday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Sunday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "sun") : Messages.GetMessageByKey(language1, "sun") + "/" + Messages.GetMessageByKey(language2, "sun");
                item.Slot1 = dailySlots.Sunday[0].StartTime + symbol + dailySlots.Sunday[0].EndTime;
                item.Slot2 = dailySlots.Sunday.Count > 1 ? dailySlots.Sunday[1].StartTime + symbol + dailySlots.Sunday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Sunday.Count > 2 ? dailySlots.Sunday[2].StartTime + symbol + dailySlots.Sunday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Sunday.Count > 3 ? dailySlots.Sunday[3].StartTime + symbol + dailySlots.Sunday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Sunday.Count > 4 ? dailySlots.Sunday[4].StartTime + symbol + dailySlots.Sunday[4].EndTime : string.Empty;
                result.Add(item);
            }
            // The grouped categories come after the seven single days. A schedule stored under
            // both Monday and Weekdays therefore produces two separate rows.
            if (dailySlots.Everyday.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "everyday") : Messages.GetMessageByKey(language1, "everyday") + "/" + Messages.GetMessageByKey(language2, "everyday");
                item.Slot1 = dailySlots.Everyday[0].StartTime + symbol + dailySlots.Everyday[0].EndTime;
                item.Slot2 = dailySlots.Everyday.Count > 1 ? dailySlots.Everyday[1].StartTime + symbol + dailySlots.Everyday[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Everyday.Count > 2 ? dailySlots.Everyday[2].StartTime + symbol + dailySlots.Everyday[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Everyday.Count > 3 ? dailySlots.Everyday[3].StartTime + symbol + dailySlots.Everyday[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Everyday.Count > 4 ? dailySlots.Everyday[4].StartTime + symbol + dailySlots.Everyday[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Weekdays.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "weekdays") : Messages.GetMessageByKey(language1, "weekdays") + "/" + Messages.GetMessageByKey(language2, "weekdays");
                item.Slot1 = dailySlots.Weekdays[0].StartTime + symbol + dailySlots.Weekdays[0].EndTime;
                item.Slot2 = dailySlots.Weekdays.Count > 1 ? dailySlots.Weekdays[1].StartTime + symbol + dailySlots.Weekdays[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Weekdays.Count > 2 ? dailySlots.Weekdays[2].StartTime + symbol + dailySlots.Weekdays[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Weekdays.Count > 3 ? dailySlots.Weekdays[3].StartTime + symbol + dailySlots.Weekdays[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Weekdays.Count > 4 ? dailySlots.Weekdays[4].StartTime + symbol + dailySlots.Weekdays[4].EndTime : string.Empty;
                result.Add(item);
            }
            if (dailySlots.Weekends.Count > 0)
            {
                item = new ListOfDailySlots();
                item.ARID = rightID;
                item.WeekDay = (language == "single") ? Messages.GetMessageByKey(langValue, "weekends") : Messages.GetMessageByKey(language1, "weekends") + "/" + Messages.GetMessageByKey(language2, "weekends");
                item.Slot1 = dailySlots.Weekends[0].StartTime + symbol + dailySlots.Weekends[0].EndTime;
                item.Slot2 = dailySlots.Weekends.Count > 1 ? dailySlots.Weekends[1].StartTime + symbol + dailySlots.Weekends[1].EndTime : string.Empty;
                item.Slot3 = dailySlots.Weekends.Count > 2 ? dailySlots.Weekends[2].StartTime + symbol + dailySlots.Weekends[2].EndTime : string.Empty;
                item.Slot4 = dailySlots.Weekends.Count > 3 ? dailySlots.Weekends[3].StartTime + symbol + dailySlots.Weekends[3].EndTime : string.Empty;
                item.Slot5 = dailySlots.Weekends.Count > 4 ? dailySlots.Weekends[4].StartTime + symbol + dailySlots.Weekends[4].EndTime : string.Empty;
                result.Add(item);
            }

            // The header is added only when at least one data row exists, so an empty schedule
            // returns an empty list rather than a lone header. Inserting at index 0 puts it ahead
            // of all day rows. Its WeekDay is empty and its slot cells hold the numbers 1 to 5 as
            // column titles.
            if (result.Count > 0)
            {
                ListOfDailySlots header = new ListOfDailySlots();
                header.ARID = rightID;
                header.WeekDay = string.Empty;
                header.Slot1 = "1";
                header.Slot2 = "2";
                header.Slot3 = "3";
                header.Slot4 = "4";
                header.Slot5 = "5";
                result.Insert(0, header);
            }
            return result;

        }

        /// <summary>
        /// Returns true when usp_CheckCPUHardDisk returns at least one row for the given CPU and
        /// hard disk IDs. The returned columns are never read.
        /// </summary>
        public bool CheckCPUHardDisk(string connectString, string cpuId, string hddId)
        {
            bool returnValue = false;
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@cpuID",cpuId ));
                parameters.Add(new SqlParameter("@hddID", hddId));

                parameters.Add(errorParam);
                using (SqlConnection cn = new SqlConnection(connectString))
                {
                    SqlDataReader dr = DBHelper.ExecuteDataReader(cn, "[dbo].[usp_CheckCPUHardDisk]", CommandType.StoredProcedure, parameters);

                    // The loop only records that a row exists. It reads through all rows so the
                    // reader is fully consumed before it is closed.
                    while (dr.Read())
                    {
                        returnValue = true;
                    }
                    // The reader must be closed before the output parameter is read, because
                    // ADO.NET fills output parameters of a command only once its data reader is
                    // closed.
                    dr.Close();

                    // A null Value on the error parameter, or one that is not an integer, makes
                    // this throw before GetBusinessException runs. The general catch below then
                    // reports it as code 999.
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }
            }
            catch (BusinessException bex)
            {
                // This catch keeps a BusinessException from GetBusinessException out of the
                // general catch below. Without it, the exception would be rewrapped and its
                // specific code replaced by 999.
                throw bex;
            }
            catch( Exception ex)
            {
                throw new BusinessException(999, Messages.GetMessageByKey(999), ex);
            }

            return returnValue;
        }
        /// <summary>
        /// Authenticates userName against usp_login and fills the caller's account in place, using
        /// only the first row returned. It returns true only when a row came back and the error
        /// code raised nothing. When no row comes back, account is left untouched and false is
        /// returned, unless the error check throws.
        /// </summary>
        public bool  Login(string connectString, string cpuId, string hddId, string userName, string password, bool kickoff, int platformType, string timezone, ref Account account)
        {
            bool returnValue = false;
            SqlDataReader dr = null;
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@cpuID",cpuId));
                parameters.Add(new SqlParameter("@hddID",hddId ));
                parameters.Add(new SqlParameter("@login",userName ));
                // The password is sent as its GetMD5_32 hash of the ASCII form.
                // CheckPasswordByAccountUserId and ChangeLoginPasswordById hash the same way, so a
                // password set through one is matched by the others.
                string pwd = FunctionFactory.GetMD5_32(password,"ASCII");
                parameters.Add(new SqlParameter("@pwd", pwd));
                parameters.Add(new SqlParameter("@kickoff", kickoff));
                parameters.Add(new SqlParameter("@platformType", platformType));
                parameters.Add(new SqlParameter("@timezone", timezone));
                parameters.Add(errorParam);


                using (SqlConnection cn = new SqlConnection(connectString))
                {
                    dr = DBHelper.ExecuteDataReader(cn, "usp_login", CommandType.StoredProcedure, parameters);
                    // The if reads only the first row, and any further rows are ignored.
                    if (dr.Read())
                    {                       
                        account.AccountID = FunctionFactory.NullToZero(dr["accountId"]);
                        // Login is copied from the userName argument rather than read from the
                        // result set.
                        account.Login = userName;
                        account.SessionID = FunctionFactory.NullToEmpty(dr["session"]);
                        account.AccountTypeID = FunctionFactory.NullToZero(dr["typeId"]);
                        account.AccountTypeName = FunctionFactory.NullToEmpty(dr["typeName"]);                        
                        // For account type ID 1, the type name from the database is replaced by
                        // the localized message with key "4939".
                        if (account.AccountTypeID == 1)
                        {
                            account.AccountTypeName = Messages.GetMessageByKey("4939");
                        }

                        account.DepartName = FunctionFactory.NullToEmpty(dr["deptName"]);
                        account.DepartmentID = FunctionFactory.NullToZero(dr["deptId"]);
                        account.FName = FunctionFactory.NullToEmpty(dr["fname"]);
                        account.LName = FunctionFactory.NullToEmpty(dr["lname"]);
                        account.Email = FunctionFactory.NullToEmpty(dr["email"]);
                        // LastLogin starts at 1900-01-01 and is replaced only when the lastlogin
                        // column is non-empty. A NULL or empty value therefore leaves this fixed
                        // date in place.
                        account.LastLogin = new DateTime(1900,1,1);
                        string lastLogin =FunctionFactory.NullToEmpty( dr["lastlogin"]);
                        if (!string.IsNullOrEmpty(lastLogin))
                        { account.LastLogin = FunctionFactory.NullToNow(dr["lastlogin"]); }

                        account.Language = FunctionFactory.NullToEmpty(dr["language"]);
                        returnValue = true;
                    }

                    // Closed before the error parameter is read so that its output value is
                    // available.
                    dr.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
               }
            }
            catch (BusinessException bex)
            { throw bex; }
            catch (Exception ex)
            {
                // Failures that are not already a BusinessException are reported as code 1000.
                // This includes connection errors and a missing column name in the reader.
                throw new BusinessException(1000, Messages.GetMessageByKey(1000), ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the integer from the error parameter after usp_verifySession runs, instead of
        /// raising it as an exception. Callers compare this code themselves, and the scalar result
        /// is discarded. No connection is opened here; DBHelper is given the connection string.
        /// </summary>
        public int GetSessionStatus(string connectString, int accountId, string session)
        {
            SqlParameter errorParam = CreateErrorParameter();
            int returnValue = 0; 
            try
            {   
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountId", accountId));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(errorParam);
                DBHelper.ExecuteScalar(connectString, "[dbo].[usp_verifySession]", CommandType.StoredProcedure, parameters);
                // If the parameter's Value is null or not an integer, this parse throws. The catch
                // then returns 1000228 like any other failure.
                returnValue = int.Parse(errorParam.Value.ToString());
            }
            catch (Exception)
            {returnValue = 1000228;}

            return returnValue;
            
        }

        /// <summary>
        /// Ends the session for accountID on the given platform through usp_logout. It returns
        /// nothing; a nonzero error code surfaces only through GetBusinessException.
        /// </summary>
        public void  Logout(string connectString, int accountID, string sessionId, int  platformType)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            { 
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionId));
                parameters.Add(new SqlParameter("@platformType", platformType));
                parameters.Add(errorParam);
                DBHelper.ExecuteCommand(connectString, "usp_logout", CommandType.StoredProcedure, parameters);

                // ExecuteCommand has finished before this line, so the output value can be read
                // here without closing a reader first.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
              }
            catch (BusinessException bex)
            { throw bex; }
            catch (Exception ex)
            {
                throw new BusinessException(1004, Messages.GetMessageByKey(1004), ex);
            }
            
        }

        /// <summary>
        /// Lists account types with their permission flags from usp_getAccountTypes, one
        /// AccountType per returned row. An empty result yields an empty list, not null.
        /// </summary>
        public List<AccountType> GetAccountTypes(string connectString, int accountID, string session)
        {
            List<AccountType> returnValue = new List<AccountType>();
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(errorParam);

                using (SqlConnection cn = new SqlConnection(connectString))
                {

                    SqlDataReader dr = DBHelper.ExecuteDataReader(cn, "usp_getAccountTypes", CommandType.StoredProcedure, parameters);

                    while (dr.Read())
                    {
                        AccountType item = new AccountType();
                        item.ID = FunctionFactory.NullToZero(dr["id"]);
                        item.Name = FunctionFactory.NullToEmpty(dr["name"]);
                        item.Description = FunctionFactory.NullToEmpty(dr["desc"]);
                        // Each permission flag is true whenever its column is not DBNull, whatever
                        // the value. A row holding 0 in accountManagement still yields true, and
                        // only a NULL yields false.
                        item.AccountManagement = dr["accountManagement"] == DBNull.Value ? false : true;
                        item.TransKeyManagement = dr["transKeyManagement"] == DBNull.Value ? false : true;
                        item.DormeniaConnectManagement = dr["dormeniaConnectManagement"] == DBNull.Value ? false : true;
                        item.DepartmentManagement = dr["departmentManagement"] == DBNull.Value ? false : true;
                        item.SystemSettings = dr["systemSettings"] == DBNull.Value ? false : true;
                        item.ClientMachineSettings = dr["clientMachineSettings"] == DBNull.Value ? false : true;
                        returnValue.Add(item);
                    }

                    dr.Close();

                    // The error code is checked after all rows are read. A nonzero code can
                    // therefore throw even though the list was already filled, and the caller then
                    // receives no list.
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }
            }
            catch (BusinessException bex)
            {                
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1062, Messages.GetMessageByKey(1062), ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the scalar from usp_CheckAccountUserNameExist for userName, with id passed
        /// through unchanged. The result is 0 when the procedure returns no value or NULL.
        /// </summary>
        public int CheckAccountUserNameIsExist(string connectString, int accountID, string session, string userName, int id)
        {
            SqlParameter errorParam = CreateErrorParameter();
            int returnValue = 0; 
            try
            {   
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@username", userName));
                parameters.Add(new SqlParameter("@id", id));
                parameters.Add(errorParam);
                object executeResult = DBHelper.ExecuteScalar(connectString, "usp_CheckAccountUserNameExist", CommandType.StoredProcedure, parameters);
                // The (int) cast unboxes, so the scalar must be a 32-bit int. Any other numeric
                // type throws InvalidCastException, which is reported as code 1063.
                if (executeResult != null && executeResult != DBNull.Value)
                { returnValue = (int)executeResult; }
                // The error check runs after returnValue is set. A nonzero code that throws
                // discards that value.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1063, Messages.GetMessageByKey(1063), ex);
            }
            return returnValue;
        }

    /// <summary>
    /// Same flow as CheckAccountUserNameIsExist, but it sends first and last names in two languages
    /// to usp_CheckAccountFirstLastNameExist. It reports non-business failures with the same code
    /// 1063.
    /// </summary>
    public int CheckAccountFirstLastNameIsExist(string connectString, int accountID, string session, string fNameLang1, string fNameLang2, string lNameLang1, string lNameLang2, int id)
        {
            SqlParameter errorParam = CreateErrorParameter();
            int returnValue = 0; 
            try
            {   
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@fnamelang1", fNameLang1));
                parameters.Add(new SqlParameter("@fnamelang2", fNameLang2));
                parameters.Add(new SqlParameter("@lnamelang1", lNameLang1));
                parameters.Add(new SqlParameter("@lnamelang2", lNameLang2));
                parameters.Add(new SqlParameter("@id", id));
                parameters.Add(errorParam);
                object executeResult = DBHelper.ExecuteScalar(connectString, "usp_CheckAccountFirstLastNameExist", CommandType.StoredProcedure, parameters);
                if (executeResult != null && executeResult != DBNull.Value)
                { returnValue = (int)executeResult; }
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1063, Messages.GetMessageByKey(1063), ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Fetches lock and expiry status for user loginUsrId through usp_GetAccountUserStatus. It
        /// always returns a new Account: when no row comes back, ID and every status field keep
        /// their defaults.
        /// </summary>
        public Account GetAccountUserStatus(string connectString, int accountID, string session, int loginUsrId)
        {
            SqlParameter errorParam = CreateErrorParameter();
            Account account = new Account();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@accUsrId", loginUsrId));
                parameters.Add(errorParam);

                using (SqlConnection cn = new SqlConnection(connectString))
                {

                    SqlDataReader dr = DBHelper.ExecuteDataReader(cn, "[dbo].[usp_GetAccountUserStatus]", CommandType.StoredProcedure, parameters);

                    // With several rows each one overwrites the fields, so the last row wins. ID
                    // is set only inside the loop, so it stays at its default when nothing is
                    // returned.
                    while (dr.Read())
                    {
                        account.ID = loginUsrId;
                        account.IsLocked = FunctionFactory.NullToZero(dr["IsLocked"]);
                        account.IsExpired = FunctionFactory.NullToZero(dr["IsExpired"]);
                        string expiredDate = FunctionFactory.NullToEmpty(dr["ExpiredDate"]);
                        // ExpiredDate is parsed from the string form of the column with
                        // Convert.ToDateTime, which uses the current culture. A NULL column leaves
                        // ExpiredDate at its default.
                        if (!string.IsNullOrEmpty(expiredDate))
                        {  account.ExpiredDate = Convert.ToDateTime(expiredDate); }
                        account.ExpiredDays = FunctionFactory.NullToZero(dr["ExpiredDays"]);
                        account.DaysLeftBeforeExpiredDate = FunctionFactory.NullToZero(dr["DaysLeftBeforeExp"]);
                    }

                    dr.Close();

                    // Closing the reader first makes the output error code readable here.
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }
            }
            catch (BusinessException bex)
            { throw bex; }
            catch (Exception ex)
            {
                throw new BusinessException(1000229, Messages.GetMessageByKey(1000229), ex);
            }
            return account;
        }

        /// <summary>
        /// Returns the scalar from usp_CheckPasswordByAccountUserId after sending currentPassword
        /// for loginUsrId as a hash. The result is 0 when the procedure returns nothing or NULL.
        /// </summary>
        public int CheckPasswordByAccountUserId(string connectString, int accountID, string session, int loginUsrId,string currentPassword)
        {
            SqlParameter errorParam = CreateErrorParameter();
            int returnValue = 0; 
            try
            {   
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@accUsrId", loginUsrId));
                // Hashed exactly as in Login, with GetMD5_32 over ASCII, so the value can match
                // what was stored for this user.
                parameters.Add(new SqlParameter("@password", FunctionFactory.GetMD5_32(currentPassword,"ASCII")));
                parameters.Add(errorParam);
                object executeResult = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_CheckPasswordByAccountUserId]", CommandType.StoredProcedure, parameters);
                if (executeResult != null && executeResult != DBNull.Value)
                { returnValue = (int)executeResult; }
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                // Non-business failures use code 1000228. GetSessionStatus returns this same value
                // when it fails.
                throw new BusinessException(1000228, Messages.GetMessageByKey(1000228), ex);
            }
            return returnValue;
        }
            

        /// <summary>
        /// Stores newPassword for loginUsrId through usp_ChangeLoginPasswordById and returns the
        /// procedure's scalar, or 0 when it is NULL or missing.
        /// </summary>
        public int  ChangeLoginPasswordById(string connectString, int accountID, string session, int loginUsrId,  string newPassword)
        {
            SqlParameter errorParam = CreateErrorParameter();
            int returnValue = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@accUsrId", loginUsrId));
                // The new password gets the same GetMD5_32 ASCII hash that Login and
                // CheckPasswordByAccountUserId send. Hashing it any other way would keep the new
                // password from matching at the next login.
                parameters.Add(new SqlParameter("@newPassword", FunctionFactory.GetMD5_32(newPassword,"ASCII")));
                parameters.Add(errorParam);
                object executeResult = DBHelper.ExecuteScalar(connectString, "usp_ChangeLoginPasswordById", CommandType.StoredProcedure, parameters);
                if (executeResult != null && executeResult != DBNull.Value)
                { returnValue = (int)executeResult; }
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                // Failures other than a BusinessException are reported as code 1000227, with the
                // message looked up for that code.
                throw new BusinessException(1000227, Messages.GetMessageByKey(1000227), ex);
            }
            return returnValue;
        }
        

    }
}
