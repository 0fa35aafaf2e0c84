/*
 * Sits between callers and the database helper classes. It reads log and user rows into entity
 * lists, issues access codes once a key and PIN pass, sends sync data to stored procedures as XML,
 * and passes many app requests straight through. Most methods read the ConnectString setting and
 * make their own helper object, and the class has no fields, so no state is shared between calls.
 * Most row readers turn NULL columns into empty strings, zero or the current time through
 * FunctionFactory, while the sync methods parse columns directly and have no catch. RequestCGSCode
 * first sends the serial number and encrypted PIN to the helper and only on its success value
 * picks a code builder from the firmware; it writes a request log on both outcomes. SerializeToXml
 * turns each sync list into one XML string, with one element per item.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using Dormenia.Common;
using CyvaNex.DataAccess;


namespace CyvaNex.BusinessHandlers.Managers
{
    /// <summary>
    /// The class has no fields, so each call stands alone and depends on nothing left by an earlier
    /// call on the same instance.
    /// </summary>
    public class CyvaNexManager
    {
        /// <summary>
        /// Maps each row to a log entry. NULL text columns become empty strings, NULL numbers
        /// become 0, and a NULL EventTime becomes the current time.
        /// </summary>
        public List<CgsCodeRequestLog> GetCgsCodeRequestLogs(string firstname, string lastname, string startDate, string endDate)
        {
            // The list is made before the query, so the caller gets an empty list, not null, when
            // the helper returns no table.
            var logs = new List<CgsCodeRequestLog>();
            // The helper owns the query and its filters; this method only maps the columns of the
            // table it gets back.
            var db = new CgsUserKeyHelper();

            // The using block disposes the table once every row has been mapped into a log object.
            using (var dt = db.GetCgsCodeRequestLogs(firstname, lastname, startDate, endDate))
            {
                // A null table means there is nothing to map, and the empty list is returned.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var log = new CgsCodeRequestLog();
                        // Column names must match the helper's result set exactly. A missing
                        // column makes the DataRow indexer throw ArgumentException, and with no
                        // catch here it reaches the caller.
                        log.LogId = FunctionFactory.NullToZero(dt.Rows[i]["LogId"]);

                        // A new name object is made for each row, so names from one row never
                        // carry over to the next.
                        log.KeyUser = new KeyUserName();
                        // Only the first-language name columns are read here, unlike the
                        // access-log reader, which chooses between language slots.
                        log.KeyUser.FirstName = FunctionFactory.NullToEmpty(dt.Rows[i]["fnameLang1"]);
                        log.KeyUser.LastName = FunctionFactory.NullToEmpty(dt.Rows[i]["lnameLang1"]);
                        // The time is written with a 24-hour clock, so an event at 2:05:09 in the
                        // afternoon shows as "14:05:09" after the date.
                        log.EventTime = FunctionFactory.NullToNow(dt.Rows[i]["EventTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                        log.CodeType = FunctionFactory.NullToEmpty(dt.Rows[i]["CodeType"]);
                        log.SiteId = FunctionFactory.NullToEmpty(dt.Rows[i]["SiteId"]);
                        log.SiteName = FunctionFactory.NullToEmpty(dt.Rows[i]["SiteName"]);
                        log.LockName = FunctionFactory.NullToEmpty(dt.Rows[i]["LockName"]);
                        log.LockSerialNumber = FunctionFactory.NullToEmpty(dt.Rows[i]["LockSerialNum"]);
                        log.OperationType = FunctionFactory.NullToEmpty(dt.Rows[i]["OperationType"]);
                        log.ServiceType = FunctionFactory.NullToEmpty(dt.Rows[i]["ServiceType"]);
                        // A NULL error index becomes 0, so a missing value cannot be told apart
                        // from a real zero.
                        log.ErrorIndex = FunctionFactory.NullToZero(dt.Rows[i]["ErrorIndex"]);

                        logs.Add(log);
                    }
                }
            }
            // With no rows, the list built before the query comes back empty.
            return logs;
        }


        /// <summary>
        /// Same mapping as GetCgsCodeRequestLogs, plus ErrorDescription, which is taken from the
        /// CgsCode column.
        /// </summary>
        public List<CgsCodeRequestLog> GetCgsCodeRequestLogsInIDs(int logID)
        {
            // As in the search above, the list exists before the query, so the result is never
            // null.
            var logs = new List<CgsCodeRequestLog>();
            var db = new CgsUserKeyHelper();

            // The helper is given a single log id, but the loop below still maps every row it
            // returns.
            using (var dt = db.GetCgsCodeRequestLogsInIDs(logID))
            {
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var log = new CgsCodeRequestLog();
                        // The same column names as the search above are expected, plus CgsCode
                        // further down.
                        log.LogId = FunctionFactory.NullToZero(dt.Rows[i]["LogId"]);

                        log.KeyUser = new KeyUserName();
                        log.KeyUser.FirstName = FunctionFactory.NullToEmpty(dt.Rows[i]["fnameLang1"]);
                        log.KeyUser.LastName = FunctionFactory.NullToEmpty(dt.Rows[i]["lnameLang1"]);
                        log.EventTime = FunctionFactory.NullToNow(dt.Rows[i]["EventTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                        log.CodeType = FunctionFactory.NullToEmpty(dt.Rows[i]["CodeType"]);
                        log.SiteId = FunctionFactory.NullToEmpty(dt.Rows[i]["SiteId"]);
                        log.SiteName = FunctionFactory.NullToEmpty(dt.Rows[i]["SiteName"]);
                        log.LockName = FunctionFactory.NullToEmpty(dt.Rows[i]["LockName"]);
                        log.LockSerialNumber = FunctionFactory.NullToEmpty(dt.Rows[i]["LockSerialNum"]);
                        log.OperationType = FunctionFactory.NullToEmpty(dt.Rows[i]["OperationType"]);
                        log.ServiceType = FunctionFactory.NullToEmpty(dt.Rows[i]["ServiceType"]);
                        log.ErrorIndex = FunctionFactory.NullToZero(dt.Rows[i]["ErrorIndex"]);
                        log.ErrorDescription = FunctionFactory.NullToEmpty(dt.Rows[i]["CgsCode"]);

                        logs.Add(log);
                    }
                }
            }

            // An empty list is returned when the table is null or has no rows.
            return logs;
        }


        /// <summary>
        /// Returns null, not an empty list, when there are no rows or the query fails. The error is
        /// only logged.
        /// </summary>
        public List<KeyUserName> GetAllActivedKeyUsers()
        {
            // The list is made only inside the HasRows branch. If an exception is thrown partway
            // through reading, the catch returns the rows added so far instead of null.
            List<KeyUserName> users = null;
            var language1 = "English";
            var language2 = "English";
            try
            {
                // The setting is read on every call, so a changed config value takes effect
                // without making a new manager.
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                // All reading happens inside this block, before the connection is disposed at its
                // end.
                using (var conn = new SqlConnection(connectString))
                {
                    var db = new CgsUserKeyHelper();
                    // The helper is handed the connection and returns a reader over the active key
                    // users.
                    var reader = db.GetAllActivedKeyUsers(conn);
                    if (reader != null && reader.HasRows)
                    {
                        users = new List<KeyUserName>();
                        while (reader.Read())
                        {
                            var user = new KeyUserName();
                            // DBNull.ToString() gives an empty string, so a row whose
                            // first-language names are both NULL gives exactly "|".
                            var keyUserInfo = reader["fnameLang1"].ToString() + "|" + reader["lnameLang1"].ToString();
                            var keyUserInfo1 = reader["fnameLang2"].ToString() + "|" + reader["lnameLang2"].ToString();
                            // Both language variables are always "English", so the first-language
                            // name is taken unless both of its parts are empty, which leaves just
                            // "|". In that case the second-language name is used.
                            var keyUserInfo2 = language1 == language2 ? keyUserInfo.Trim() == "|" ? keyUserInfo1 : keyUserInfo : keyUserInfo1.Trim() == "|" ? keyUserInfo : keyUserInfo1;

                            // Joining with "|" and splitting again keeps first and last name
                            // paired from the same language slot.
                            user.FirstName = keyUserInfo2.Split('|')[0];
                            // Index 1 always exists because the joined string always holds at
                            // least one '|'.
                            user.LastName = keyUserInfo2.Split('|')[1];
                            users.Add(user);
                        }
                    }
                }
            }
            catch (Exception esp)
            {
                // Only the stack trace is logged, so the caller learns nothing of the error except
                // through the null or partial list.
                LoggerWritter.WriteLine(esp.StackTrace,false);
            }

            return users;
        }


        /// <summary>
        /// Searches key access logs and picks each row's names from the language slot that matches
        /// the requested language. With the defaults, slot 1 is English and slot 2 is Chinese. The
        /// status text of the result is "success", the row-limit message or the exception message.
        /// </summary>
        public RequestLogResult GetKeyUserAccessLogs(string firstName, string lastName, string startDate, string endDate,
            string language = "English", string language1 = "English", string language2 = "Chinese")
        {
            // This placeholder result is what is returned when the reader is null or has no rows
            // and no limit code comes back.
            var result = new RequestLogResult();
            // The success result starts with a null log list. It is replaced by an empty list only
            // when the reader has rows, so an empty search returns null Logs.
            result.Initialize("success", null);
            try
            {
                // The setting is read inside the try, so a config failure becomes an
                // exception-message result rather than reaching the caller.
                var connectString = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
                var parameters = new List<SqlParameter>();
                // Dates are passed as text. SqlParameter infers a string type from a string value,
                // so converting them is left to the procedure.
                parameters.Add(new SqlParameter("@firstName", firstName));
                parameters.Add(new SqlParameter("@lastName", lastName));
                parameters.Add(new SqlParameter("@startTime", startDate));
                parameters.Add(new SqlParameter("@endTime", endDate));
                // The return-value parameter is read after the reader is closed, because ADO.NET
                // fills return and output parameters only then.
                SqlParameter returnCodeValue = new SqlParameter("@returnValue", SqlDbType.BigInt);
                returnCodeValue.Direction = ParameterDirection.ReturnValue;
                parameters.Add(returnCodeValue);

                using (var conn = new SqlConnection(connectString))
                {
                    var db = new CgsUserKeyHelper();
                    // The helper runs the query with these parameters and hands back a reader, or
                    // null.
                    var reader = db.GetUserAccessLogs(conn, parameters);
                    if (reader != null && reader.HasRows)
                    {
                        // The placeholder is replaced by a result with an empty list that the loop
                        // fills.
                        result = new RequestLogResult();
                        result.Initialize("success", new List<KeyUserAccessLog>());

                        // The requested language is compared with both language slots, ignoring
                        // case and spaces. When it matches slot 1, the slot 1 name is used and
                        // slot 2 is the fallback. When it matches slot 2, the order is reversed.
                        var languageEqual1 = language.Trim().ToLower() == language1.Trim().ToLower();
                        var languageEqual2 = language.Trim().ToLower() == language2.Trim().ToLower();

                        while (reader.Read())
                        {
                            var log = new KeyUserAccessLog();
                            // A NULL log time shows as the current time, in 24-hour form.
                            log.AccessDateTime = FunctionFactory.NullToNow(reader["logDateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                            // openResultId is numbered from 1 in the database while
                            // EnumKeyAccessResult starts at 0, so 1 maps to the first enum member.
                            // A value of 0 would wrap round to 255 when cast to byte.
                            log.AccessResult = (EnumKeyAccessResult)(byte)(byte.Parse(reader["openResultId"].ToString()) - 1);
                            // The description is looked up in the requested language, with the
                            // enum member name as the message key.
                            log.AccessResultDescription = Common.MessageReader.GetMessageByKey(language, log.AccessResult.ToString());

                            // NullToEmpty keeps NULL names as empty strings, so the empty checks
                            // below treat NULL and empty alike.
                            var fullName1 = FunctionFactory.NullToEmpty(reader["username1"]);
                            var fullName2 = FunctionFactory.NullToEmpty(reader["username2"]);
                            var fullName = string.Empty;
                            if (languageEqual1)
                            {
                                // For example, with language "English", an empty username1 and
                                // username2 "Chan,Peter", the slot 2 name is used.
                                fullName = string.IsNullOrEmpty(fullName1) ? fullName2 : fullName1;
                            }
                            else if (languageEqual2)
                            {
                                fullName = string.IsNullOrEmpty(fullName2) ? fullName1 : fullName2;
                            }
                            else
                            {
                                // When neither slot matches, slot 1 is used with no fallback, so
                                // an empty slot 1 name stays empty.
                                fullName = fullName1;
                            }

                            // Names stored as "Last,First" are split on the comma. For example,
                            // "Chan,Peter" gives FirstName "Peter" and LastName "Chan". A name
                            // without a comma goes wholly into FirstName.
                            if (fullName.Contains(','))
                            {
                                // With more than one comma, parts after the second are dropped.
                                // For example, "Chan,Peter,Jr" gives FirstName "Peter" and
                                // LastName "Chan".
                                log.FirstName = fullName.Split(',')[1];
                                log.LastName = fullName.Split(',')[0];
                            }
                            else
                            {
                                log.FirstName = fullName;
                                log.LastName = string.Empty;
                            }

                            // Lock name, group and description are chosen by the same rule. Slot 1
                            // is used only when the language matches slot 1; any other language
                            // prefers slot 2. An empty value falls back to the other slot.
                            log.LockName = languageEqual1 ? string.IsNullOrEmpty(reader["lockname1"].ToString()) ? reader["lockname2"].ToString() : reader["lockname1"].ToString()
                                : string.IsNullOrEmpty(reader["lockname2"].ToString()) ? reader["lockname1"].ToString() : reader["lockname2"].ToString();
                            // DBNull.ToString() gives an empty string, so a NULL group name falls
                            // back to the other slot just as an empty one does.
                            log.LockGroupName = languageEqual1 ? string.IsNullOrEmpty(reader["lockGroup1"].ToString()) ? reader["lockGroup2"].ToString() : reader["lockGroup1"].ToString()
                                : string.IsNullOrEmpty(reader["lockGroup2"].ToString()) ? reader["lockGroup1"].ToString() : reader["lockGroup2"].ToString();
                            // The description uses NullToEmpty rather than ToString, and the
                            // result for a NULL column is the same empty fallback.
                            log.LockDescription = languageEqual1 ? string.IsNullOrEmpty(FunctionFactory.NullToEmpty(reader["descLang1"])) ? FunctionFactory.NullToEmpty(reader["descLang2"]) : FunctionFactory.NullToEmpty(reader["descLang1"])
                                : string.IsNullOrEmpty(FunctionFactory.NullToEmpty(reader["descLang2"])) ? FunctionFactory.NullToEmpty(reader["descLang1"]) : FunctionFactory.NullToEmpty(reader["descLang2"]);

                            // Logs is the list set by Initialize above, so rows are added to the
                            // result that is returned.
                            result.Logs.Add(log);
                        }
                        reader.Close();
                    }
                    // This close covers the no-rows case, where the branch above did not close the
                    // reader. The reader must be closed before the return value below is read.
                    if (reader != null) reader.Close();

                    // A null return value counts as 0, which leaves the built result as it is.
                    var apiResult = int.Parse(returnCodeValue.Value == null ? "0" : returnCodeValue.Value.ToString());
                    // A return value of 300 means the query would give more than 10000 rows. Any
                    // logs already read are dropped and only the message is returned.
                    if (apiResult == 300)
                    {
                        var returnCodeMessage = "The request records exceed to 10000 records, please repeat to choose the filter condition.";
                        result = new RequestLogResult();
                        result.Initialize(returnCodeMessage,null);
                        // The limit message is written to the log as well as being set as the
                        // status text.
                        LoggerWritter.WriteLine(returnCodeMessage,false);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces the result, and its message is shown as the status text.
                result = new RequestLogResult();
                result.Initialize(ex.Message, null);
                // Only the stack trace goes to the log, while the message goes to the caller in
                // the result.
                LoggerWritter.WriteLine(ex.StackTrace,false);
            }

            // The caller must tell success from failure by the status text, because Logs is null
            // in every failure case and for an empty search.
            return result;
        }


        /// <summary>
        /// Works the same way as GetAllActivedKeyUsers but fills CGSKeyUserInfo. It returns null
        /// when there are no rows or on error.
        /// </summary>
        public List<CGSKeyUserInfo> GetAllActivedCGSKeyUsers()
        {
            // The list stays null unless the reader has rows. On an error partway through, the
            // rows read so far are returned.
            List<CGSKeyUserInfo> users = null;
            var language1 = "English";
            var language2 = "English";
            try
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                using (var conn = new SqlConnection(connectString))
                {
                    var db = new CgsUserKeyHelper();
                    // The query differs from GetAllActivedKeyUsers, but the columns read are the
                    // same four name columns.
                    var reader = db.GetAllActivedCGSKeyUsers(conn);
                    if (reader != null && reader.HasRows)
                    {
                        users = new List<CGSKeyUserInfo>();
                        while (reader.Read())
                        {
                            var user = new CGSKeyUserInfo();
                            // NULL name parts become empty through ToString, so a row with no
                            // first-language name gives "|".
                            var keyUserInfo = reader["fnameLang1"].ToString() + "|" + reader["lnameLang1"].ToString();
                            var keyUserInfo1 = reader["fnameLang2"].ToString() + "|" + reader["lnameLang2"].ToString();
                            // With both language variables fixed to "English", the first-language
                            // name always wins unless it is empty.
                            var keyUserInfo2 = language1 == language2 ? keyUserInfo.Trim() == "|" ? keyUserInfo1 : keyUserInfo : keyUserInfo1.Trim() == "|" ? keyUserInfo : keyUserInfo1;

                            // Index 1 always exists because the joined text always contains '|'.
                            user.FirstName = keyUserInfo2.Split('|')[0];
                            user.LastName = keyUserInfo2.Split('|')[1];
                            users.Add(user);
                        }
                    }
                }
            }
            catch (Exception esp)
            {
                // The error is only logged, and the caller gets null or a partial list.
                LoggerWritter.WriteLine(esp.StackTrace,false);
            }

            return users;
        }


        /// <summary>
        /// Issues an access code for the key with this serial number once the PIN checks out. The
        /// code algorithm is picked from the key's firmware type. Any exception leaves the result
        /// as ServerBusy.
        /// </summary>
        public RequestCGSCodeResultExt RequestCGSCode(int codeType, string keySerialNum, string PIN)
        {
            // With no assignment before a failure, the result's fields keep their defaults.
            var result = new RequestCGSCodeResultExt();
            // Messages for this request are always looked up in English.
            var language = "English";
           // The setting is read before the try, so a failure here reaches the caller instead of
           // giving a ServerBusy result.
           var connectString = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                // These values are placeholders. The helper overwrites them through ref with the
                // key's stored data and the server times.
                var serverTime = DateTime.Now;
                var serverUTCTime = DateTime.Now;
                var errorIndex = 0;
                byte[] dtStartPwd = null;
                byte[] dtEndPwd = null;
                string firmVersion = string.Empty;
                string firstName = string.Empty;
                string lastName = string.Empty;

                var db = new CgsUserKeyHelper();
                // The PIN is sent only in encrypted form. The clear PIN is still kept, because one
                // code builder below needs it.
                var requestResultValue = db.RequestCGSCode(connectString,
                    ref errorIndex,
                    keySerialNum,
                    CyvaNex.BusinessHandlers.Common.AesHelper.AesEncrypt(PIN),
                    ref serverTime,
                    ref serverUTCTime,
                    ref dtStartPwd,
                    ref dtEndPwd,
                    ref firmVersion,
                    ref firstName,
                    ref lastName);

                // The unrounded time is kept because the remaining-time span below is measured
                // from it, not from the slot start.
                var beginServerTime = serverTime;
                // The server time is rounded down to the start of its five-minute slot, so every
                // request in the same slot builds from the same time. For example, 10:37:42
                // becomes 10:35:42.
                var remainMint = -(serverTime.Minute % 5);
                serverTime = serverTime.AddMinutes(remainMint);
                // A value of 1 from the helper means the key and PIN passed. Any other value is a
                // failure code.
                if (requestResultValue == 1)
                {
                    // Success is set before the code is built, so an exception below still leaves
                    // it set until the catch replaces it with ServerBusy.
                    result.RequestResult = EnumRequestResult.RequestSuccess;
                    // The key type comes only from the firmware string returned by the helper, not
                    // from anything the caller passes.
                    EnumKeyType keyType = CgsCodeMgr.GetKeyTypeByFirmware(firmVersion);
                    // If the firmware maps to none of these key types, CGSCode stays unset but the
                    // request is still reported as a success.
                    if (keyType == EnumKeyType.CGSKey4)
                    {
                        // Only this four-digit key path writes the slot time to the log.
                        LoggerWritter.WriteLine(string.Format("serverTime = {0}", serverTime.ToString("yyyy/MM/dd hh:mm:ss.fff")),false);
                        // Four-digit keys of this type use the slot start with no extra shift and
                        // only the end password.
                        result.CGSCode = CgsCodeMgr.GetReales1CgsCode(serverTime, dtEndPwd, (EnumCodeType)(byte)codeType);
                    }
                    else if (keyType == EnumKeyType.NewCGSKey4)
                    {
                        // Newer four-digit keys use the slot start moved on by two minutes. For
                        // example, 10:35 becomes 10:37.
                        serverTime = serverTime.AddMinutes(2);
                        result.CGSCode = CgsCodeMgr.GetReales2CgsCode(serverTime, dtStartPwd, dtEndPwd, (EnumCodeType)(byte)codeType, 4);
                    }
                    else if (keyType == EnumKeyType.CGSKey6)
                    {
                        // Six-digit keys use the same two-minute shift as the newer four-digit
                        // keys. They differ only in the digit count passed in.
                        serverTime = serverTime.AddMinutes(2);
                        result.CGSCode = CgsCodeMgr.GetReales2CgsCode(serverTime, dtStartPwd, dtEndPwd, (EnumCodeType)(byte)codeType, 6);
                    }
                    else if (keyType == EnumKeyType.CGSPlus6 || keyType == EnumKeyType.LcdCGSKey6)
                    {
                        // For these keys the code is built from errorIndex and the clear PIN, not
                        // from the server time or stored passwords. These two times are only
                        // filled in by reference.
                        var GenerateCodeTime = DateTime.Now;
                        var localTime = DateTime.Now;
                        result.CGSCode = CgsCodeMgr.GetReales3CgsCode(errorIndex, PIN, (EnumCodeType)(byte)codeType, ref GenerateCodeTime, ref localTime);
                    }

                    // "-10086" is the value the code builder hands back when it fails. Throwing
                    // here sends the request to the catch block, so the caller sees ServerBusy
                    // instead of that value as a code.
                    if (result.CGSCode == "-10086")
                    {
                        // The catch logs only the stack trace, so this message text does not
                        // appear in the log.
                        throw new Exception("Code engiee throw an exception, stop.");
                    }

                    // The names come from the helper's ref outputs for the key's user.
                    result.FirstName = firstName;
                    result.LastName = lastName;
                    // The validity window shown to the user is always now to now plus five
                    // minutes, in local time. It is not worked out from the rounded slot.
                    result.Description =
                        string.Format(Common.MessageReader.GetMessageByKey(language, result.RequestResult.ToString()),
                            result.CGSCode, DateTime.Now.ToString("hh:mm dd/MM/yyyy"),
                            DateTime.Now.AddMinutes(5).ToString("hh:mm dd/MM/yyyy"));
                    // serverUTCTime is filled in by the stored procedure. Subtracting the
                    // unrounded request time gives the time left, shown as HH:mm:ss. For example,
                    // 00:03:18.
                    TimeSpan span = serverUTCTime.Subtract(beginServerTime);
                    // Days are not shown, so a span of 1 day and 3 minutes prints as "00:03:00".
                    // WriteRemedyRequestLog is then passed the helper's return value as its error
                    // index.
                    result.RemainingTime = string.Format("{0}:{1}:{2}", span.Hours.ToString().PadLeft(2, '0'),
                        span.Minutes.ToString().PadLeft(2, '0'),
                        span.Seconds.ToString().PadLeft(2, '0'));
                    //remedy log
                    WriteRemedyRequestLog(codeType, keySerialNum, requestResultValue);
                }
                else
                {
                    // Any value other than 1 is cast directly to EnumRequestResult, so the
                    // procedure's return codes must match that enum's values.
                    result.RequestResult = (EnumRequestResult)(requestResultValue);
                    // On a failure code every text field is set to an empty string, so the caller
                    // sees no null fields on this path.
                    result.CGSCode = string.Empty;
                    result.FirstName = string.Empty;
                    result.LastName = string.Empty;
                    result.RemainingTime = string.Empty;
                    // The failure message is looked up by the enum member name and, unlike the
                    // success message, has no values formatted into it.
                    result.Description = Common.MessageReader.GetMessageByKey(language, result.RequestResult.ToString());
                    //remedy log
                    WriteRemedyRequestLog(codeType, keySerialNum, requestResultValue);
                }
            }
            catch (Exception ex)
            {
                // Fields set before the exception keep their values, and only RequestResult is
                // overwritten. For example, a code of "-10086" stays in CGSCode alongside
                // ServerBusy.
                result.RequestResult = EnumRequestResult.ServerBusy;
                // No request log is written on this path, since both calls to
                // WriteRemedyRequestLog are inside the try.
                LoggerWritter.WriteLine(ex.StackTrace,false);
            }

            // The result is never null. Callers read RequestResult to know whether CGSCode holds a
            // code.
            return result;
        }


        /// <summary>
        /// Searches site visit logs by name and time range, with rowCount passed to the procedure.
        /// Errors are logged and the rows read so far are returned.
        /// </summary>
        public List<SiteRequestLog> GetSiteRequestLogs(string firstName, string lastName, string startDate, string endDate, int rowCount)
        {
            // The list is never null, even when the query fails before any row is read.
            var logs = new List<SiteRequestLog>();
            try
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                var parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@FirstName", firstName));
                parameters.Add(new SqlParameter("@LastName", lastName));
                parameters.Add(new SqlParameter("@StartTime", startDate));
                parameters.Add(new SqlParameter("@EndTime", endDate));
                // The row limit is applied by the procedure, not by this loop, which reads every
                // row the reader gives.
                parameters.Add(new SqlParameter("@RowCount", rowCount));

                using (var conn = new SqlConnection(connectString))
                {
                    var db = new CgsUserKeyHelper();
                    // The helper runs the query with these parameters and returns a reader, or
                    // null.
                    var reader = db.GetSiteRequestLogs(conn, parameters);
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var lg = new SiteRequestLog();
                            // A NULL log id becomes 0.
                            lg.EventID = FunctionFactory.NullToZero(reader["LogId"]);
                            lg.FieldEngineer = new KeyUserName();
                            lg.FieldEngineer.FirstName = FunctionFactory.NullToEmpty(reader["fnameLang1"]);
                            lg.FieldEngineer.LastName = FunctionFactory.NullToEmpty(reader["lnameLang1"]);
                            // The mobile number is shown as stored, with NULL becoming an empty
                            // string.
                            lg.FieldEngineerMobile = FunctionFactory.NullToEmpty(reader["telephone"]);
                            lg.Vendor = FunctionFactory.NullToEmpty(reader["VendorName"]);
                            lg.KeySerialNumber = FunctionFactory.NullToEmpty(reader["serialnumber"]);
                            lg.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                            lg.SiteName = FunctionFactory.NullToEmpty(reader["SiteName"]);
                            lg.EntryTime = FunctionFactory.NullToEmpty(reader["EntryTime"]);
                            // Both times are kept as text and parsed again below using the current
                            // culture. Text that does not parse throws, and the catch returns the
                            // rows read so far.
                            lg.ExitTime = FunctionFactory.NullToEmpty(reader["ExitTime"]);

                            // A visit with no exit time is still open.
                            if (string.IsNullOrEmpty(lg.ExitTime))
                            {
                                lg.Duration = "in progress";
                            }
                            else
                            {
                                // Entry and exit are read as text and parsed back. The duration
                                // keeps only the non-zero parts. For example, 1 day 2 hours 30
                                // minutes gives "1 days 2 hours 30 mins ". A visit under one
                                // minute gives an empty string.
                                var span = (DateTime.Parse(lg.ExitTime) - DateTime.Parse(lg.EntryTime));
                                lg.Duration = string.Empty;
                                if (span.Days > 0) lg.Duration = span.Days.ToString() + " days ";
                                if (span.Hours > 0) lg.Duration = lg.Duration + span.Hours.ToString() + " hours ";
                                // Seconds are dropped, so 2 hours 0 minutes 40 seconds gives "2
                                // hours ".
                                if (span.Minutes > 0) lg.Duration = lg.Duration + span.Minutes.ToString() + " mins ";

                            }

                            logs.Add(lg);
                        }
                        // The reader is closed only when it had rows. The connection itself is
                        // disposed by the using block.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, and the caller cannot tell a failed search from
                // an empty one.
                LoggerWritter.WriteLine(ex.StackTrace,false);
            }

            // Each row gives one log in reader order.
            return logs;
        }


        /// <summary>
        /// Returns null when no requester matches the phone number. Otherwise it returns a result
        /// whose code info is filled only when every check passes.
        /// </summary>
        public RequestCGSPlusCodeResult GetCgsPlusCodeByPhone(string MobileNumber, EnumCodeType codeType, string Operation, string SiteId, string PIN, bool IsApp = false, string language = "English")
        {
            // This stays null unless a requester is found for the number.
            RequestCGSPlusCodeResult res = null;
            string message = string.Empty;
            // If no registered phone contains the given number, the number as passed in is used.
            var phoneNumber = MobileNumber;
            var IMEI = string.Empty;
            // If the requester is found but no branch sets a result, it stays ServerBusy.
            var result = EnumRequestResult.ServerBusy;
            // The code info stays null on every failing check, so it is filled only on the last
            // branch.
            CGSCodeInfo codeInfo = null;
            var mgr = new CgsCommonMgr();
            // The requester lookup by mobile number supplies the key and user data that every
            // check below uses.
            var requester = mgr.GetRequesterInfo(MobileNumber);

            // This helper is used only for the blacklist check.
            var db = new CgsUserKeyHelper();
            if (requester != null)
            {
                var keyID = requester.KeyInfo.ID;
                var keyStatus = requester.KeyInfo.StatusId;
                var pin = requester.KeyInfo.Pin;
                var firmVersion = requester.KeyInfo.FirmVersion;
                // A user may have several phones separated by ';'. The last registered entry that
                // contains the given number is used as the full phone number.
                var registeredPhones = requester.UserInfo.Phone.Split(new char[] { ';' });
                foreach (var phone in registeredPhones)
                {
                    // Contains is a substring test, so "12345" matches a stored "+85212345". The
                    // given number is trimmed but the stored entries are not.
                    if (phone.Contains(MobileNumber.Trim())) phoneNumber = phone;
                }

                // Operation must be "O" or "C" ("OC" itself also passes). The checks below run in
                // a fixed order, so only the first failing one is reported.
                if (!("OC".Contains(Operation.ToString().ToUpper())))
                {
                    result = EnumRequestResult.WrongRequestFormat;
                    message = MessageReader.GetMessageByKey(language, "FailedWrongOperationType");
                }
                else if (string.IsNullOrEmpty(pin))
                {
                    // An empty stored PIN is reported before any key status check.
                    result = EnumRequestResult.EmptyPinCode;
                    message = MessageReader.GetMessageByKey(language, "FailedEmptyPinCode");
                }
                else if (keyStatus != (int)EnumKeyStatus.Actived || string.IsNullOrEmpty(firmVersion))
                {
                    if (db.CheckIsBlacklistedKey(keyID))
                    {
                        result = EnumRequestResult.BlacklistedKey;
                        message = MessageReader.GetMessageByKey(language, "BlacklistedKey");
                    }
                    else
                    {
                        result = EnumRequestResult.IntializeFailedKey;
                        message = MessageReader.GetMessageByKey(language, "NotActivedKey");
                    }
                }
                else if (requester.KeyInfo.Type != EnumKeyType.CGSPlus6)
                {
                    result = EnumRequestResult.IncorrectKeyType;
                    message = MessageReader.GetMessageByKey(language, "FailedNotCGSPlusKey");
                }
                else if (pin != Common.AesHelper.AesEncrypt(PIN.Trim()).ToString())
                {
                    result = EnumRequestResult.IncorrectPin;
                    message = MessageReader.GetMessageByKey(language, "FailedWrongPinCode");
                }
                else
                {
                    // The helper returns a pair whose Key is the request result and whose Value is
                    // the code info.
                    var resultTuple = CGSCodeHelper.GetCgsPlusCodeBySiteIdForCalnorio(keyID, Operation, SiteId, phoneNumber, codeType, language);
                    result = resultTuple.Key;
                    codeInfo = resultTuple.Value;
                }
            }

            // A found requester always gets a result object, even when a check failed.
            if (requester != null)
            {
                res = new RequestCGSPlusCodeResult();
                res.Result = result;
                // The requester is returned with the result, so callers see the key and user data
                // even on failure.
                res.Requester = requester;
                res.CodeInfo = codeInfo;
            }

            // Null here means the phone number matched no requester.
            return res;
        }


        #region for CGS BH sync key, lock, organization, user and site
        /// <summary>
        /// Returns null for a null or empty list. Otherwise it returns one SyncResult per row the
        /// procedure gives back, with the error code turned into an English message.
        /// </summary>
        public List<SyncResult> UpdateOrganizations(List<OrganizationInfo> organizations)
        {
            // The list stays null for empty input, or when the helper returns no reader.
            List<SyncResult> list = null;
            if (organizations != null && organizations.Count > 0)
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                using (var conn = new SqlConnection(connectString))
                {
                    // The whole list is sent as one XML string, so the procedure handles every
                    // organization in a single call.
                    var xml = this.SerializeToXml(organizations);
                    var db = new CgsUserKeyHelper();
                    var reader = db.UpdateOrganizations(conn, xml);
                    // A reader with no rows still gives an empty list, not null.
                    if (reader != null)
                    {
                        list = new List<SyncResult>();
                        while (reader.Read())
                        {
                            SyncResult result = new SyncResult();
                            // id, statusId and errorCode must be present and numeric. A null
                            // column makes int.Parse throw, and no catch is done here.
                            result.SyncEntityID = int.Parse(reader["id"].ToString());
                            // The status id is passed on as a plain number, with no enum check.
                            result.Status = int.Parse(reader["statusId"].ToString());
                            result.ErrorCode = (EnumSyncErrorCode)int.Parse(reader["errorCode"].ToString());
                            // Sync messages are always in English, whatever language the caller
                            // uses.
                            result.Description = MessageReader.GetMessageByKey("English", result.ErrorCode.ToString());
                            list.Add(result);
                        }
                        // There is no catch here, so a parse failure above reaches the caller, and
                        // the using block still disposes the connection.
                        reader.Close();
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Same contract as UpdateOrganizations: null for empty input, one result per row returned.
        /// </summary>
        public List<SyncResult> UpdateSites(List<TelecomSiteInfo> sites)
        {
            // Null is returned for a null or empty list, or when the helper returns no reader.
            List<SyncResult> list = null;
            if (sites != null && sites.Count > 0)
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                using (var conn = new SqlConnection(connectString))
                {
                    // All sites go to the procedure as one XML string.
                    var xml = this.SerializeToXml(sites);
                    var db = new CgsUserKeyHelper();
                    var reader = db.UpdateSites(conn, xml);
                    if (reader != null)
                    {
                        list = new List<SyncResult>();
                        while (reader.Read())
                        {
                            SyncResult result = new SyncResult();
                            // id, statusId and errorCode must be numeric and not NULL, or
                            // int.Parse throws to the caller.
                            result.SyncEntityID = int.Parse(reader["id"].ToString());
                            result.Status = int.Parse(reader["statusId"].ToString());
                            result.ErrorCode = (EnumSyncErrorCode)int.Parse(reader["errorCode"].ToString());
                            result.Description = MessageReader.GetMessageByKey("English", result.ErrorCode.ToString());
                            list.Add(result);
                        }
                        // The connection is disposed by the using block even when parsing throws.
                        reader.Close();
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// Returns the lock changes between the two times. A null column in any numeric field
        /// throws, since these columns are parsed without null handling.
        /// </summary>
        public List<SyncLock> GetSyncLocks(DateTime startTime, DateTime endTime)
        {
            // Unlike the updates, there is no input check. The list is null only when the helper
            // returns no reader.
            List<SyncLock> list = null;
            var connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (var conn = new SqlConnection(connectString))
            {
                var db = new CgsUserKeyHelper();
                // Both times go to the helper as DateTime values, so no text conversion happens
                // here.
                var reader = db.GetSyncLocks(conn,startTime,endTime);
                if (reader != null)
                {
                    list = new List<SyncLock>();
                    while (reader.Read())
                    {
                        SyncLock syncLock = new SyncLock();
                        // The operation column is passed on as a plain number.
                        syncLock.OperateType = int.Parse(reader["operation"].ToString());
                        syncLock.DormeniaLockID = int.Parse(reader["id"].ToString());
                        // Text columns use ToString, so NULL becomes an empty string, while the
                        // numeric columns below throw on NULL.
                        syncLock.LockID = reader["lockCode"].ToString();
                        syncLock.LockName = reader["lockName"].ToString();
                        syncLock.LockDescription = reader["lockDesc"].ToString();
                        syncLock.AssetType = new AssetType();
                        syncLock.AssetType.AssetTypeID = int.Parse(reader["AssetTypeId"].ToString());
                        syncLock.AssetType.AssetTypeName = reader["TypeName"].ToString();
                        syncLock.AssetType.AssetTypeDesc = reader["TypeDescr"].ToString();
                        // The status is cast straight to EnumEntityStatus, with no check that the
                        // number is a defined member.
                        syncLock.AssetType.AssetTypeStatus = (EnumEntityStatus)int.Parse(reader["StatusId"].ToString());
                        syncLock.AssetType.AssetParent = int.Parse(reader["ParentId"].ToString());
                        syncLock.iTOCSiteID = int.Parse(reader["iTocSiteId"].ToString());

                        list.Add(syncLock);
                    }
                    // No catch is done, so any parse error reaches the caller, and the connection
                    // is still disposed.
                    reader.Close();
                }
            }
            return list;
        }


        /// <summary>
        /// Does nothing for a null or empty list. Nothing is returned from the procedure.
        /// </summary>
        public void UpdateSyncLockResult(List<SyncResult> syncResults)
        {
            // Nothing is sent for a null or empty list.
            if (syncResults != null && syncResults.Count > 0)
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                using (var conn = new SqlConnection(connectString))
                {
                    // The results are serialized with the same rules as the other sync lists, so
                    // only properties marked with XmlElement are sent.
                    var xml = this.SerializeToXml(syncResults);
                    var db = new CgsUserKeyHelper();
                    db.UpdateSyncLockResult(conn, xml);
                }
            }
        }


        /// <summary>
        /// Same contract as the other sync updates: null for empty input, one result per row
        /// returned.
        /// </summary>
        public List<SyncResult> UpdateSyncKeys(List<SyncKey> syncKeys)
        {
            // Null is returned for a null or empty list, or when the helper returns no reader.
            List<SyncResult> list = null;
            if (syncKeys != null && syncKeys.Count > 0)
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                using (var conn = new SqlConnection(connectString))
                {
                    var xml = this.SerializeToXml(syncKeys);
                    var db = new CgsUserKeyHelper();
                    // All keys go to the procedure in one XML string, and each row it returns
                    // gives one result.
                    var reader = db.UpdateSyncKeys(conn, xml);
                    if (reader != null)
                    {
                        list = new List<SyncResult>();
                        while (reader.Read())
                        {
                            SyncResult result = new SyncResult();
                            // These columns must be present and numeric, since int.Parse throws on
                            // NULL and nothing catches it here.
                            result.SyncEntityID = int.Parse(reader["id"].ToString());
                            result.Status = int.Parse(reader["statusId"].ToString());
                            result.ErrorCode = (EnumSyncErrorCode)int.Parse(reader["errorCode"].ToString());
                            result.Description = MessageReader.GetMessageByKey("English", result.ErrorCode.ToString());
                            list.Add(result);
                        }
                        reader.Close();
                    }
                }
            }
            return list;
        }

        #endregion


        /// <summary>
        /// The log date is parsed with a day-first long-time pattern and then written out as
        /// yyyy-MM-dd HH:mm. A DBNull value is not null here, so it reaches DateTime.Parse.
        /// </summary>
        public List<KeyUserAccessLog> GetUserAccessLogs(int logID)
        {
            // The list is never null. On an error the rows read so far are returned.
            var logs = new List<KeyUserAccessLog>();
            try
            {
                var connectString = ConfigurationManager.AppSettings["ConnectString"];
                var parameters = new List<SqlParameter>();
                // One log id is passed, but every row the reader returns is mapped.
                parameters.Add(new SqlParameter("@ID", logID));

                using (var conn = new SqlConnection(connectString))
                {
                    var db = new CgsUserKeyHelper();
                    var reader = db.GetUserAccessLogsInIds(conn, parameters);
                    if (reader != null && reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var lg = new KeyUserAccessLog();
                            // A NULL id becomes 0.
                            lg.ID = FunctionFactory.NullToZero(reader["id"]);
                            lg.FirstName = FunctionFactory.NullToEmpty(reader["firstName"]);
                            lg.LastName = FunctionFactory.NullToEmpty(reader["lastName"]);
                            lg.LockName = FunctionFactory.NullToEmpty(reader["lockName"]);
                            // The site columns are put into the lock group and description fields.
                            lg.LockGroupName = FunctionFactory.NullToEmpty(reader["siteInfo"]);
                            lg.LockDescription = FunctionFactory.NullToEmpty(reader["siteParent"]);
                            // A new format provider is built for each row, with the same day-first
                            // pattern each time.
                            var provider = new System.Globalization.DateTimeFormatInfo();
                            provider.LongTimePattern = "dd-MM-yyyy HH:mm";
                            // Seconds are dropped in the output, so a time of 09:05:33 is shown as
                            // 09:05.
                            lg.AccessDateTime = reader["logDateTime"] == null ? string.Empty : DateTime.Parse(reader["logDateTime"].ToString(), provider).ToString("yyyy-MM-dd HH:mm");
                            // As in the other access log reader, the database result id is one
                            // higher than the enum value. A null becomes 0 and wraps round to 255.
                            lg.AccessResult = (EnumKeyAccessResult)(byte)(FunctionFactory.NullToZero(reader["openResultId"]) - 1);
                            // The result description is always in English here, unlike the
                            // searchable access log, which takes a language.
                            lg.AccessResultDescription = Common.MessageReader.GetMessageByKey("English", lg.AccessResult.ToString());

                            logs.Add(lg);
                        }
                        // The reader is closed only on the rows path, and the connection is
                        // disposed by the using block.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, so a failure looks the same as a search with
                // fewer rows.
                LoggerWritter.WriteLine(ex.StackTrace,false);
            }

            return logs;
        }


        /// <summary>
        /// Failures while writing this log are caught and only written to the logger, so they never
        /// reach the code request.
        /// </summary>
        void WriteRemedyRequestLog(int codeType, string keySerialNum, int errorIndex)
        {
            try
            {
                var remedyHandler = new CgsUserKeyHelper();
                // RequestCGSCode passes the helper's request result value as errorIndex, so this
                // log records that value.
                remedyHandler.WriteRequestCGSLog(codeType, keySerialNum, errorIndex);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so a failed request log does not change the code
                // result.
                LoggerWritter.WriteLine(ex.StackTrace,false);
            }
        }


        /// <summary>
        /// Builds the XML passed to the sync procedures. The element name comes from the first
        /// item's XmlType name, or its class name. The root is that name plus "s". For example,
        /// SyncKey items go under "SyncKeys".
        /// </summary>
        private string SerializeToXml<T>(List<T> list)
        {
            string xmlTypeRootName = "Root";
            if (list.Count > 0)
            {
                // The first item's runtime type names every element, so a list of mixed subtypes
                // is written under one name.
                var objType = list[0].GetType();
                var objAttr = objType.GetCustomAttributes(true);
                object xmlTypeAttr = null;
                string xmlRoot = string.Empty;
                // The attribute is found by its type name, so any attribute class named
                // XmlTypeAttribute matches and is then cast to the System.Xml one.
                if (objAttr.Length > 0 && (xmlTypeAttr = objAttr.FirstOrDefault(attribute => attribute.GetType().Name == "XmlTypeAttribute")) != null)
                {
                    xmlRoot = ((System.Xml.Serialization.XmlTypeAttribute)(xmlTypeAttr)).TypeName;
                }
                else
                {
                    // Without an XmlType attribute, the class name itself is used, for example
                    // "SyncResult".
                    xmlRoot = list[0].GetType().Name;
                }

                xmlTypeRootName = xmlRoot + "s";

                var xe = new System.Xml.Linq.XElement(xmlTypeRootName);

                foreach (T entity in list)
                {
                    // Properties are read from each item's own type, so subtypes can add
                    // attributes that the first item lacks.
                    var obj = entity.GetType();
                    // GetProperties does not promise a fixed order, so the procedure must read
                    // attributes by name, not by position.
                    var ps = obj.GetProperties();
                    var ele = new System.Xml.Linq.XElement(xmlRoot);
                    foreach (var p in ps)
                    {
                        // Only properties marked with XmlElement are written, each as an attribute
                        // of the item element. The attribute name is the ElementName, or the
                        // property name when ElementName is empty.
                        var elementAttr = (System.Xml.Serialization.XmlElementAttribute)Attribute.GetCustomAttribute(p, typeof(System.Xml.Serialization.XmlElementAttribute));
                        if (elementAttr != null)
                        {
                            System.Xml.Linq.XAttribute attr;
                            if (p.PropertyType == typeof(byte[]))
                            {
                                // Byte arrays are written as hex with no dashes. For example,
                                // {0x1A, 0x2B} becomes "1A2B".
                                attr = new System.Xml.Linq.XAttribute(string.IsNullOrEmpty(elementAttr.ElementName) ? p.Name : elementAttr.ElementName, BitConverter.ToString((byte[])p.GetValue(entity, null)).Replace("-", ""));
                            }
                            else
                            {
                                // Null values become empty attributes, so the procedure sees ""
                                // instead of a missing attribute.
                                attr = new System.Xml.Linq.XAttribute(string.IsNullOrEmpty(elementAttr.ElementName) ? p.Name : elementAttr.ElementName, p.GetValue(entity, null) == null ? string.Empty : p.GetValue(entity, null));
                            }
                            // Each property becomes an attribute, so two properties with the same
                            // element name would clash on the same element.
                            ele.Add(attr);
                        }
                    }

                    // Each item becomes one child element of the root, in list order.
                    xe.Add(ele);
                }


                var xd = new System.Xml.Linq.XDocument(xe);
                // The declaration gives version 1.0, utf-8 and standalone "true".
                xd.Declaration = new System.Xml.Linq.XDeclaration("1.0", "utf-8", "true");
                var xr = xd.CreateReader();
                // Passing the document through SqlXml gives the string form that SQL Server
                // expects for an xml parameter.
                var sq = new System.Data.SqlTypes.SqlXml(xr);
                var strxml = sq.Value;
                // The whole XML is logged on every sync call.
                LoggerWritter.WriteLine(strxml,false);
                // The caller passes this string straight to the helper as the procedure's XML
                // argument.
                return strxml;
           
            }
            // An empty list gives null. The public callers already skip empty lists before calling
            // this.
            return null;
        }

        #region For IVMS-iAMS update
        /// <summary>
        /// The methods in this region pass a new, unopened connection to the helper. Opening and
        /// closing it is left to the helper.
        /// </summary>
        public List<string> RegisterUserKey(string IMEI, string SerialNumber, string PIN)
        {
            // The setting is read on each call, as in the methods above.
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            CgsUserKeyHelper objKeyHelper = new CgsUserKeyHelper();
            SqlConnection conn = new SqlConnection(ConnectString);
            // The PIN is encrypted before the call, so the helper only ever sees its encrypted
            // form. The helper's list is returned unchanged.
            List<string> data = objKeyHelper.RegisterUserKey(conn, IMEI, SerialNumber, AesHelper.AesEncrypt(PIN));
            return data;
        }

        /// <summary>
        /// This follows the same pattern as RegisterUserKey, calling the helper's FWBlockUserKey
        /// with the encrypted PIN.
        /// </summary>
        public List<string> FWBlockUserKey(string IMEI, string SerialNumber, string PIN)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            CgsUserKeyHelper objKeyHelper = new CgsUserKeyHelper();
            SqlConnection conn = new SqlConnection(ConnectString);
            // The helper's list is returned unchanged.
            List<string> data = objKeyHelper.FWBlockUserKey(conn, IMEI, SerialNumber, AesHelper.AesEncrypt(PIN));
            return data;
        }

        /// <summary>
        /// Passes the IMEI and type filter to AppUserDetails. The type defaults to an empty string.
        /// </summary>
        public Dictionary<string,List<Dormenia.Common.Entities.AppUser>> GetAppUserList(string IMEI,string type="")
        {
            Dictionary<string,List<Dormenia.Common.Entities.AppUser>> data = new Dictionary<string,List<Dormenia.Common.Entities.AppUser>>();
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            CgsUserKeyHelper objKeyHelper = new CgsUserKeyHelper();
            SqlConnection conn = new SqlConnection(ConnectString);
            // The new dictionary is replaced by the helper's result, so a null from the helper is
            // returned as null.
            data = objKeyHelper.AppUserDetails(conn, IMEI,type);
            return data;
        }

        /// <summary>
        /// The enable flag is passed as an int, and the PIN is encrypted before the call.
        /// </summary>
        public string EnableDisableAppUser(string IMEI,int userId, int EnableOrDisable, string pin)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            CgsUserKeyHelper objKeyHelper = new CgsUserKeyHelper();
            SqlConnection conn = new SqlConnection(ConnectString);
            string data = objKeyHelper.EnableOrDisableUser(conn, IMEI,userId, EnableOrDisable, AesHelper.AesEncrypt(pin));
            return data;
        }

        /// <summary>
        /// Passes source and target lock details with the encrypted PIN to BleLockHelper.SwapLock.
        /// ReferenceId defaults to 0.
        /// </summary>
        public List<string> swapLocks(string imei, string sourceSiteId, string sourceAssetName, string sourceLockId,
                                        string destSiteId, string destAssetName, string destLockId, string pin, int ReferenceId = 0)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            BleLockHelper objLockHelper = new BleLockHelper();
            List<string> data = objLockHelper.SwapLock(conn, imei, sourceSiteId, sourceAssetName, sourceLockId, destSiteId, destAssetName, destLockId, AesHelper.AesEncrypt(pin), ReferenceId);
            return data;
        }

        /// <summary>
        /// The status number is passed through unchanged, and the PIN is encrypted.
        /// </summary>
        public string deleteLock(string imei, string lockid, string pin, int status)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            BleLockHelper objLockHelper = new BleLockHelper();
            return objLockHelper.DeleteLockSync(conn, imei, lockid, AesHelper.AesEncrypt(pin), status);
        }

        /// <summary>
        /// The lock id, user id and site id are optional and default to empty strings and 0.
        /// </summary>
        public DataSet isUserEnabled(string imei, string LockId = "", int UserId = 0, string SiteID = "")
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            BleLockHelper objLockHelper = new BleLockHelper();
            return objLockHelper.isUserEnabled(conn, imei, LockId, UserId, SiteID);

        }

        /// <summary>
        /// Neither value is encrypted; both go to the iAMS helper as given.
        /// </summary>
        public DataTable GetDevicetoken(string MsgId, string FieldUserMgr)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            SMEiAMSHelper objiAMSHelper = new SMEiAMSHelper();
            DataTable dt = objiAMSHelper.GetDeviceToken(conn, MsgId, FieldUserMgr);
            return dt;
        }

        /// <summary>
        /// Nothing is encrypted here; the email and language go to the helper as given.
        /// </summary>
        public List<string> registerUser(string imei, string emailid, string lang)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            SMEiAMSHelper objiAMSHelper = new SMEiAMSHelper();
            List<string> dt = objiAMSHelper.registerUser(conn, imei, emailid, lang);
            return dt;
        }

        /// <summary>
        /// The key serial number goes as given, and only the PIN is encrypted.
        /// </summary>
        public List<string> BlockBlacklistKey(string imei, string keyserialnumber, string pin)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            SMEiAMSHelper objiAMSHelper = new SMEiAMSHelper();
            List<string> dt = objiAMSHelper.BlockBlacklistKey(conn, imei, keyserialnumber, AesHelper.AesEncrypt(pin));
            return dt;
        }

        /// <summary>
        /// Same call shape as BlockBlacklistKey, with the helper's ReturnKeyApp call.
        /// </summary>
        public List<string> ReturnKeyApp(string imei, string keyserialnumber, string pin)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            SMEiAMSHelper objiAMSHelper = new SMEiAMSHelper();
            List<string> dt = objiAMSHelper.ReturnKeyApp(conn, imei, keyserialnumber, AesHelper.AesEncrypt(pin));
            return dt;
        }

        /// <summary>
        /// Same call shape as the key calls above, but the helper returns a DataTable.
        /// </summary>
        public DataTable ResgiterKey(string imei, string keyserialnumber, string pin)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            SMEiAMSHelper objiAMSHelper = new SMEiAMSHelper();
            DataTable dt = objiAMSHelper.ResgisterUserKey(conn, imei, keyserialnumber, AesHelper.AesEncrypt(pin));
            return dt;
        }


        /// <summary>
        /// The user and status ids are passed as given, and the table the helper returns is passed
        /// back.
        /// </summary>
        public DataTable UpdateWatchList(string IMEI,string siteId,int userId,int statusId)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];

            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();

            return objHelper.UpdateWatchList(conn, IMEI, siteId, userId, statusId);

        }

        /// <summary>
        /// Only the IMEI is passed, and the helper's DataSet is returned unchanged.
        /// </summary>
        public DataSet GetWatchList(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetWatchList(conn, IMEI);
        }

        /// <summary>
        /// Only the IMEI is passed to the helper's field activity query.
        /// </summary>
        public DataSet GetFieldActivity(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetFieldActivity(conn, IMEI);
        }

        /// <summary>
        /// The helper's GetSiteList result is returned as a DataTable.
        /// </summary>
        public DataTable GetAllSiteList(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetSiteList(conn, IMEI);
        }

        /// <summary>
        /// The PIN is encrypted, while the key serial number and reference id go as given.
        /// </summary>
        public DataTable getUnblockcode(string imei, string keySno, string pin, int refId)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetUnblockCode(conn, imei, keySno, AesHelper.AesEncrypt(pin), refId);
        }

        /// <summary>
        /// No caller input is passed, only the new connection.
        /// </summary>
        public DataTable GetTicketType()
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetTicketType(conn);
        }

        /// <summary>
        /// Only the IMEI is passed, and the helper's DataSet is returned unchanged.
        /// </summary>
        public DataSet getticketList(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetTicketList(conn, IMEI);
        }

        /// <summary>
        /// The ticket type is passed as text alongside the IMEI.
        /// </summary>
        public DataSet GetMaintenanceList(string IMEI, string ticketType)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetMaintenanceList(conn, IMEI, ticketType);
        }

        /// <summary>
        /// Start and end are passed as DateTime values, not text as in the log searches.
        /// MaintenanceIds is passed as one string.
        /// </summary>
        public DataTable AssignTicket(string IMEI, string TicketType, string MaintenanceIds, int UserId, DateTime StartDate,DateTime EndDate)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.AssignTicket(conn, IMEI, TicketType, MaintenanceIds, UserId, StartDate, EndDate);
        }

        /// <summary>
        /// userId defaults to 0 and CloseReopen to "close", and both go to the helper as given.
        /// </summary>
        public DataTable CloseReopenTicket(string IMEI, string TicketId, int userId = 0, string CloseReopen = "close")
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.CloseReopenTicket(conn, IMEI, TicketId, userId, CloseReopen);
        }

        /// <summary>
        /// The PIN is encrypted, and the coordinates go as given text.
        /// </summary>
        public DataSet NotifyPanicAccess(string IMEI, string SiteId, string PIN,string Latitude,string Longitude)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetPanicAccessNotifyUsers(conn, IMEI, SiteId, AesHelper.AesEncrypt(PIN),Latitude,Longitude);
        }

        /// <summary>
        /// This calls the helper's GetTicketAccessActivity with the IMEI.
        /// </summary>
        public DataSet GetTicketStatus(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetTicketAccessActivity(conn, IMEI);
        }

        /// <summary>
        /// Only the IMEI is passed to the helper's ticket effort query.
        /// </summary>
        public DataSet GetTicketEffort(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetTicketEffort(conn, IMEI);
        }

        /// <summary>
        /// Only the IMEI is passed, and the helper's DataSet is returned unchanged.
        /// </summary>
        public DataSet GetUserListDash(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetUserListDash(conn, IMEI);
        }

        /// <summary>
        /// The helper's access activity DataSet is returned unchanged.
        /// </summary>
        public DataSet GetAccessActivity(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetAccessActivity(conn, IMEI);
        }
        /// <summary>
        /// The coordinates go as text, and no PIN is involved.
        /// </summary>
        public DataSet SiteLeftOpen(string IMEI, string SiteId,string Latitude,string Longitude)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.SiteLeftlopen(conn, IMEI, SiteId,Latitude,Longitude);
        }
        /// <summary>
        /// The manager-notified flag goes as an int, together with the site and lock ids.
        /// </summary>
        public DataTable GetWacthListMgrNotify(string IMEI,string SiteId,int mgrNotified,string LockId)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetNotifyMgrList(conn, IMEI, SiteId, mgrNotified,LockId);
        }

        /// <summary>
        /// Only the client id is passed.
        /// </summary>
        public DataTable GetDateTimeformat(int ClientId)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetDateTimeformat(conn, ClientId);
        }

        /// <summary>
        /// All six values go to the helper in the same order, with UserId as a 64-bit integer.
        /// </summary>
        public DataSet GetUserIdsDetails(string IMEI, string SiteId, Int64 UserId, string TicketId, string LockId, string waypoint)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetUserIdsDetails(conn, IMEI, SiteId, UserId, TicketId, LockId, waypoint);
        }

        /// <summary>
        /// No connection is passed here; the helper takes care of its own.
        /// </summary>
        public DataSet PushNotifyDetailByKeyId(int UserKeyId)
        {
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.PushNotifyDetailByKeyId(UserKeyId);
        }

        /// <summary>
        /// The 64-bit user id and the IMEI go as given.
        /// </summary>
        public DataTable GetAccessPolicyInfoForUserId(string IMEI, Int64 UserId)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetAccessPolicyInfoForUserId(conn, IMEI, UserId);
        }

        /// <summary>
        /// Result is filled by the helper through out and handed back to the caller unchanged.
        /// </summary>
        public DataSet GetSiteAssetForUserId(string IMEI, Int64 UserId,out int Result)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetSiteAssetForUserId(conn, IMEI, UserId,out Result);
        }
        /// <summary>
        /// The helper's integer result is returned as is.
        /// </summary>
        public int AssignAccessRightsForUserId(string IMEI, Int64 UserId, string SiteId, string AssetId)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.AssignAccessRightsForUserId(conn, IMEI, UserId,SiteId,AssetId);
        }

        /// <summary>
        /// The connection built here is not passed to the helper call.
        /// </summary>
        public DataTable GetDeviceIdForUser(int UserId, string AssetId,string SiteId = "")
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetDeviceIdForUser(UserId, AssetId,SiteId);
        }
        /// <summary>
        /// Only the IMEI is passed, and the helper's DataSet is returned unchanged.
        /// </summary>
        public DataSet GetDashboard(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.GetDashboard(conn, IMEI);
        }

        /// <summary>
        /// Only the PIN is encrypted. The source and target values go in the same order as to
        /// SwapLock above.
        /// </summary>
        public DataSet SwapLockAuthtoMgr(string IMEI, string sourceSiteId,string sourceAssetName, string sourceLockId, string destSiteId,
                                       string destAssetName, string destLockId, string pin)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.SwapLockAuthtoMgr(conn, IMEI, sourceSiteId, sourceAssetName, sourceLockId, destSiteId,
                                        destAssetName, destLockId, AesHelper.AesEncrypt(pin));
        }

        /// <summary>
        /// The reference id and status go as text.
        /// </summary>
        public DataSet SwapLockAuthoriseResponse(string IMEI,string ReferenceId, string Status)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.SwapLockAuthoriseResponse(conn, IMEI,ReferenceId, Status);
        }

        /// <summary>
        /// Only the IMEI is passed.
        /// </summary>
        public DataSet ResetUnAuthCount(string IMEI)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.ResetUnAuthCount(conn, IMEI);
        }

        /// <summary>
        /// Both the current and the new PIN are encrypted separately before the call, and the
        /// helper's integer result is returned.
        /// </summary>
        public int ChangeUserKeyPin(string IMEI, string KeySerialNumber, string CPIN, string NPIN)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.ChangeUserKeyPin(conn, IMEI, KeySerialNumber, AesHelper.AesEncrypt(CPIN), AesHelper.AesEncrypt(NPIN));
        }

        /// <summary>
        /// This calls ChangeUserKeyPin with the same arguments as the method above, so the result
        /// is the same.
        /// </summary>
        public int notifysiteleftopen(string IMEI, string KeySerialNumber, string CPIN, string NPIN)
        {
            string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
            SqlConnection conn = new SqlConnection(ConnectString);
            EnterpriseHelper objHelper = new EnterpriseHelper();
            return objHelper.ChangeUserKeyPin(conn, IMEI, KeySerialNumber, AesHelper.AesEncrypt(CPIN), AesHelper.AesEncrypt(NPIN));
        }

        #endregion
    }
}
