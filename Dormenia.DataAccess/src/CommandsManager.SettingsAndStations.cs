/*
 * Reads and writes access-log reports, lock counts per site, system settings and workstation
 * records for an account session, each through one stored procedure. Most methods follow the same
 * sequence. They build named SqlParameters with the account ID and session, append the error
 * output parameter from CreateErrorParameter, run the procedure through DBHelper and map each row
 * with the FunctionFactory null helpers. Only after that do they pass the error output's value to
 * FunctionFactory.GetBusinessException. In most methods a BusinessException is passed back up,
 * while any other failure is wrapped in a BusinessException with a method-specific message code.
 * The detailed access-log method does the most work: it reads two result sets, labels lock and
 * asset types, formats stay durations, attaches each lock-level event to the key-holder visit
 * whose time window holds it, and caps the combined result at 10000 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dormenia.Common;
using Dormenia.Common.Entities;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        /// <summary>
        /// Returns one entry per row of usp_GetListOfSiteAccessLogs with site ID, name,
        /// organization and access count. startTime, endTime and accessTimes are forwarded
        /// unchanged, so their format and meaning are settled by the procedure. An empty result set
        /// yields an empty list, not null.
        /// </summary>
        public List<ListOfSiteAccessLogs> GetListOfSiteAccessLogs(string connectString, int accountID, string sessionID,
            int departmentId, string startTime, string endTime, int accessTimes, string timezone = "")
        {
            
            List<ListOfSiteAccessLogs> listOfSiteAccessLogse = new List<ListOfSiteAccessLogs>();
            // The error output parameter is sent with the call and read back only after every row
            // has been consumed.
            SqlParameter parmError = CreateErrorParameter();

            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();

                parms.Add(new SqlParameter("@accountid", accountID));
                parms.Add(new SqlParameter("@session", sessionID));
                parms.Add(new SqlParameter("@departmentId", departmentId));
                parms.Add(new SqlParameter("@startTime", startTime));
                parms.Add(new SqlParameter("@endTime", endTime));
                parms.Add(new SqlParameter("@accessTimes", accessTimes));

                // @timezone is sent only when a value is given; a null or empty timezone leaves
                // the parameter out entirely, so the procedure receives no such argument.
                if (!string.IsNullOrEmpty(timezone))
                {
                    parms.Add(new SqlParameter("@timezone", timezone));
                }

                parms.Add(parmError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Rows are read one at a time with a data reader; NullToEmpty and NullToZero
                    // keep database nulls out of the entity fields.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetListOfSiteAccessLogs]", CommandType.StoredProcedure, parms);

                    while (reader.Read())
                    {
                        ListOfSiteAccessLogs listOfSiteAccessLogs = new ListOfSiteAccessLogs();

                        listOfSiteAccessLogs.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        listOfSiteAccessLogs.SiteName = FunctionFactory.NullToEmpty(reader["SiteName"]);
                        listOfSiteAccessLogs.Organization = FunctionFactory.NullToEmpty(reader["Organization"]);
                        listOfSiteAccessLogs.AccessTimes = FunctionFactory.NullToZero(reader["AccessTimes"]);

                        listOfSiteAccessLogse.Add(listOfSiteAccessLogs);
                    }

                    // With SqlClient, output parameter values are filled in only once the data
                    // reader is closed, so the reader must be closed before parmError is read
                    // below.
                    reader.Close();
                }

                // The procedure reports its own failures through the numeric error output, which
                // is handed to GetBusinessException here; an output that is not a whole number
                // makes int.Parse throw, and the general catch below wraps that.
                FunctionFactory.GetBusinessException(int.Parse(parmError.Value.ToString()));
            }
            catch (BusinessException bizE)
            {
                // Business exceptions pass through as they are, so the catch below wraps only
                // other errors, such as database or parsing failures, in message 1000221.
                throw bizE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1000221, Messages.GetMessageByKey(1000221), ex);
            }

            return listOfSiteAccessLogse;
        }

        public ListOfDetailedAccessLog GetListOfDetailedAccessLog(string connectString, int accountID, string sessionID,
            int departmentId, string startTime, string endTime, string keyUserIds, string lockGroupIds,
            string vendorNames, string timezone = "")
        {
            ListOfDetailedAccessLog listOfDetailedAccessLog = new ListOfDetailedAccessLog();
            SqlParameter parmError = CreateErrorParameter();
            // Counts rows processed across both result sets so the failing row can be logged; for
            // example, a failure on the third row of the second table after five rows in the first
            // logs 8.
            int logRowIndex = 0;

            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();

                parms.Add(new SqlParameter("@accountid", accountID));
                parms.Add(new SqlParameter("@session", sessionID));
                parms.Add(new SqlParameter("@departmentId", departmentId));
                parms.Add(new SqlParameter("@startTime", startTime));
                parms.Add(new SqlParameter("@endTime", endTime));
                parms.Add(new SqlParameter("@keyUsrIds", keyUserIds));
                parms.Add(new SqlParameter("@siteIds", lockGroupIds));
                parms.Add(new SqlParameter("@vendors", vendorNames));

                if (!string.IsNullOrEmpty(timezone))
                {
                    parms.Add(new SqlParameter("@timezone", timezone));
                }

                parms.Add(parmError);

                // Asset type lookup used further down to name asset type IDs other than 1 and 2;
                // it is fetched by its own call before the report connection is opened.
                List<AssetType> assetTypes = GetAssetTypes(connectString, accountID, sessionID, "", 0);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    DataSet dsAccessLogs = new DataSet();
                    // The procedure is expected to return two tables: lock-level events first and
                    // key-holder visits second.
                    dsAccessLogs = DBHelper.GetDataSet(conn, "[dbo].[usp_GetListOfDetailedUserAccessLogs]", parms, true);

                    // Any other table count skips all mapping, so UserAccessLogs and SubAccessLogs
                    // stay as the entity was constructed, and the row cap below counts a null list
                    // as zero.
                    if (dsAccessLogs != null && dsAccessLogs.Tables.Count == 2)
                    {
                        //Retrieved access logs amongst sub-lock-users
                        List<ListOfSubAccessLog> subAccessLogs = new List<ListOfSubAccessLog>();

                        // First pass: every lock-level event is built up front, because each visit
                        // row in the second pass scans the whole list for matches.
                        for (int i = 0; i < dsAccessLogs.Tables[0].Rows.Count; i++)
                        {
                            logRowIndex++;

                            DataRow logs = dsAccessLogs.Tables[0].Rows[i];

                            ListOfSubAccessLog subAccessLog = new ListOfSubAccessLog();
                            subAccessLog.KeyUserId = FunctionFactory.NullToZero(logs["KeyUserId"]);
                            subAccessLog.Organization = FunctionFactory.NullToEmpty(logs["Organization"]);
                            subAccessLog.SiteId = FunctionFactory.NullToEmpty(logs["SiteId"]);
                            subAccessLog.SiteName = FunctionFactory.NullToEmpty(logs["SiteName"]);

                            subAccessLog.LockName = FunctionFactory.NullToEmpty(logs["LockName"]);

                            string assetTypeName = FunctionFactory.NullToEmpty(logs["AssetTypeName"]);
                            // The asset type is appended to the lock name only when both are
                            // present. Known names are replaced with localized text, so lock "Gate
                            // A" with type "Guard" becomes "Gate A (" + the AssetType_Guard
                            // message + ")". "All" is looked up under the key "All", and any other
                            // type name is appended as it came from the database.
                            if (!string.IsNullOrEmpty(subAccessLog.LockName) && !string.IsNullOrEmpty(assetTypeName))
                            {
                                var assetType = string.Empty;
                                switch (assetTypeName)
                                {
                                    case "Front Gate":
                                        assetType = "AssetType_FrontGate";
                                        break;
                                    case "Guard":
                                        assetType = "AssetType_Guard";
                                        break;
                                    case "All":
                                        assetType = "All";
                                        break;
                                    default:
                                        break;
                                }

                                if (!string.IsNullOrEmpty(assetType))
                                {
                                    subAccessLog.LockName = subAccessLog.LockName + " (" + Messages.GetMessageByKey(assetType) +
                                                        ")";
                                }
                                else
                                {
                                    subAccessLog.LockName = subAccessLog.LockName + " (" + assetTypeName + ")";
                                }
                            }

                            // AccessTime is kept as a DateTime because each visit's window is
                            // compared against it later.
                            subAccessLog.AccessTime = FunctionFactory.NullToNow(logs["AccessTime"]);
                            subAccessLog.AccessResult = FunctionFactory.NullToEmpty(logs["AccessResult"]);
                            subAccessLogs.Add(subAccessLog);
                        }

                        //Retrieved access logs amongst user key holders
                        List<ListOfSubAccessLog> finalAccessLogs = new List<ListOfSubAccessLog>();
                        // One entry per visit row, in table order; that order decides which visit
                        // claims an event that falls in more than one window.
                        List<ListOfDetailedUserAccessLogs> usrAccessLogs = new List<ListOfDetailedUserAccessLogs>();

                        // Second pass: each row is one key-holder visit, mapped first and then
                        // linked to matching events from the first pass.
                        for (int i = 0; i < dsAccessLogs.Tables[1].Rows.Count; i++)
                        {
                            logRowIndex++;

                            DataRow logs = dsAccessLogs.Tables[1].Rows[i];

                            var _keyUserId = 0;
                            var _usrAccessLog = new ListOfDetailedUserAccessLogs();
                            // logRows counts the events attached to or trailing this visit and
                            // becomes SubAccessLogCount.
                            var logRows = 0;

                            _usrAccessLog.ID = FunctionFactory.NullToZero(logs["ID"]);
                            _keyUserId = FunctionFactory.NullToZero(logs["KeyUserId"]);
                            _usrAccessLog.KeyUserId = _keyUserId;
                            _usrAccessLog.KeyUserName = FunctionFactory.NullToEmpty(logs["KeyUserName"]);
                            _usrAccessLog.Organization = FunctionFactory.NullToEmpty(logs["Organization"]);
                            _usrAccessLog.LockGroupId = FunctionFactory.NullToZero(logs["LockGroupId"]);
                            _usrAccessLog.SiteId = FunctionFactory.NullToEmpty(logs["SiteId"]);
                            _usrAccessLog.SiteName = FunctionFactory.NullToEmpty(logs["SiteName"]);

                            //TimeIn
                            var timeIn = FunctionFactory.NullToEmpty(logs["EntryTime"]);
                            // EntryTime is first read as text only to test whether it is empty;
                            // when it is, TimeIn stays unset and no duration is computed at all.
                            if (!string.IsNullOrEmpty(timeIn))
                            {
                                _usrAccessLog.TimeIn =
                                    FunctionFactory.NullToNow(logs["EntryTime"]).ToString("MM-dd-yyyy HH:mm");
                            }

                            //TimeOut
                            var timeOut = FunctionFactory.NullToEmpty(logs["ExitTime"]);
                            // A missing ExitTime leaves TimeOut unset, and the duration below then
                            // shows the in-progress text.
                            if (!string.IsNullOrEmpty(timeOut))
                            {
                                _usrAccessLog.TimeOut =
                                    FunctionFactory.NullToNow(logs["ExitTime"]).ToString("MM-dd-yyyy HH:mm");
                            }

                            //Duration
                            if (!string.IsNullOrEmpty(timeIn))
                            {
                                var duration = String.Empty;
                                if (!string.IsNullOrEmpty(timeOut))
                                {
                                    // The duration comes from the MinuteDuration column, not from
                                    // the formatted entry and exit times; a negative value is
                                    // shown as the invalid-time text.
                                    var minuteDuration = FunctionFactory.NullToZero(logs["MinuteDuration"]);
                                    if (minuteDuration >= 0)
                                    {
                                        // Integer division splits the minutes into days, hours and
                                        // remaining minutes. For 1565 minutes: days = 1565/1440 =
                                        // 1, hours = (1565-1440)/60 = 2, and minutes =
                                        // 1565-(24+2)*60 = 5. The result is the single-day text,
                                        // the hours text formatted with 2 and the minutes text
                                        // formatted with 5, each followed by a space.
                                        var days = minuteDuration/(24*60);
                                        var hours = (minuteDuration - days*24*60)/60;
                                        var minutes = minuteDuration - (days*24 + hours)*60;

                                        // Plural texts are formatted with the count, while
                                        // singular texts are used as they are, with no number
                                        // inserted.
                                        if (days > 0)
                                        {
                                            if (days > 1)
                                            {
                                                duration = duration + string.Format(Messages.GetMessageByKey("rpt_Log_Days"), days) +
                                                           " ";
                                            }
                                            else
                                            {
                                                duration = duration + Messages.GetMessageByKey("rpt_Log_Day") + " ";
                                            }
                                        }

                                        if (hours > 0)
                                        {
                                            if (hours > 1)
                                            {
                                                duration = duration +
                                                           string.Format(Messages.GetMessageByKey("rpt_Log_Hours"), hours) +
                                                           " ";
                                            }
                                            else
                                            {
                                                duration = duration + Messages.GetMessageByKey("rpt_Log_Hour") + " ";
                                            }
                                        }

                                        if (minutes > 0)
                                        {
                                            if (minutes > 1)
                                            {
                                                duration = duration +
                                                           string.Format(Messages.GetMessageByKey("rpt_Log_Minutes"),
                                                               minutes) + " ";
                                            }
                                            else
                                            {
                                                duration = duration + Messages.GetMessageByKey("rpt_Log_Minute") + " ";
                                            }
                                        }
                                        else if (string.IsNullOrEmpty(duration))
                                        {
                                            // When the whole duration is zero, the singular minute
                                            // text is shown so the cell is not left empty. A
                                            // duration of exactly 2 hours (120 minutes) shows only
                                            // the hours text, and a zero-minute visit shows only
                                            // the one-minute text.
                                            duration = duration + Messages.GetMessageByKey("rpt_Log_Minute") + " ";
                                        }
                                    }
                                    else
                                    {
                                        duration = Messages.GetMessageByKey("dgCellText_InvalidTime");
                                    }
                                }
                                else
                                {
                                    duration = Messages.GetMessageByKey("dgCellText_InProgress");
                                }

                                _usrAccessLog.Duration = duration;
                            }

                            // Bounds of this visit's window for matching events, read through
                            // NullToNow.
                            var accessStartTime = FunctionFactory.NullToNow(logs["AccessStartTime"]);
                            var siteCloseTime = FunctionFactory.NullToNow(logs["SiteCloseTime"]);
                            var accessEndTime = FunctionFactory.NullToNow(logs["AccessEndTime"]);

                            _usrAccessLog.KeySerialNumber = FunctionFactory.NullToEmpty(logs["KeySerialNumber"]);
                            _usrAccessLog.KeyCmpName = FunctionFactory.NullToEmpty(logs["KeyCmpName"]);
                            _usrAccessLog.KeyUsrMobile = FunctionFactory.NullToEmpty(logs["KeyUsrMobile"]);
                            _usrAccessLog.KeyMgrNumber = FunctionFactory.NullToEmpty(logs["KeyMgrNumber"]);
                            _usrAccessLog.KeyMgrName = FunctionFactory.NullToEmpty(logs["KeyMgrName"]);
                            // AccessResult on a visit is read as a number, while on lock-level
                            // events it is read as text.
                            _usrAccessLog.AccessResult = FunctionFactory.NullToZero(logs["AccessResult"]);
                            _usrAccessLog.VendorName = FunctionFactory.NullToEmpty(logs["VendorName"]);

                            // AssetTypeId holds either "0", shown as the localized All text, or a
                            // comma-separated list of IDs that is turned into a
                            // semicolon-separated list of names.
                            _usrAccessLog.AssetType = FunctionFactory.NullToEmpty(logs["AssetTypeId"]);
                            if (_usrAccessLog.AssetType.Equals("0"))
                            {
                                _usrAccessLog.AssetType = Messages.GetMessageByKey("All");
                            }
                            else
                            {
                                // IDs are compared as exact strings without trimming. For "1,2"
                                // the result is the FrontGate text, "; ", then the Guard text. An
                                // ID that matches nothing contributes empty text, and because the
                                // separator is added only after non-empty content, an unmatched
                                // first ID leaves no leading separator.
                                string[] ids = _usrAccessLog.AssetType.Split(new Char[] {','});
                                if (ids != null)
                                {
                                    StringBuilder sb = new StringBuilder();
                                    foreach (string id in ids)
                                    {
                                        if (!string.IsNullOrEmpty(sb.ToString()))
                                        {
                                            sb.Append("; ");
                                        }

                                        var fullId = id;
                                        var assetType = string.Empty;
                                        if (fullId.Equals("1"))
                                        {
                                            assetType = Messages.GetMessageByKey("AssetType_FrontGate");
                                        }
                                        else if (fullId.Equals("2"))
                                        {
                                            assetType = Messages.GetMessageByKey("AssetType_Guard");
                                        }
                                        else
                                        {
                                            // Any other ID is looked up in the asset types fetched
                                            // before the query; if none matches, assetType stays
                                            // empty.
                                            var foundAssetType = assetTypes.Find(e => e.ID.Equals(fullId));
                                            if (foundAssetType != null)
                                            {
                                                assetType = foundAssetType.Name;
                                            }
                                        }
                                        sb.Append(assetType);
                                    }

                                    _usrAccessLog.AssetType = sb.ToString();
                                }
                            }
                            
                            //First, add every sub-lock-user logs, which has same UserId to the current user key holder
                            subAccessLogs.ForEach(e =>
                            {
                                //Must be under same user key holder
                                if ((FunctionFactory.NullToZero(e.KeyUserId)).Equals(_keyUserId))
                                {
                                    //Need in this period as of earlier used start time or later used end time
                                    if ((e.AccessTime >= accessStartTime)
                                        && (e.AccessTime <= accessEndTime))
                                    {
                                        //This part of already added lock users, below adding other lock users under the same user key holder
                                        var processedUsrLog = finalAccessLogs.Find(x
                                            => FunctionFactory.NullToZero(x.KeyUserId).Equals(_keyUserId)
                                               && x.LockName.Equals(e.LockName)
                                               && x.AccessResult == e.AccessResult && x.AccessTime == e.AccessTime
                                               && x.Organization.Equals(e.Organization));

                                        //Only add lock users not added yet
                                        if (processedUsrLog == null)
                                        {
                                            // The event object itself is stamped with this visit's
                                            // ID and moved into the final list, so it belongs to
                                            // the first visit of the same key user whose window
                                            // holds it, and a later overlapping visit finds it
                                            // through the duplicate check and skips it. For
                                            // example, events at 08:30 and 08:40 for key user 5
                                            // and visits 08:00–09:00 then 08:15–08:45 both attach
                                            // to the first visit. Events alike in key user, lock
                                            // name, result, time and organization are kept once.
                                            e.ID = _usrAccessLog.ID;
                                            finalAccessLogs.Add(e);
                                            logRows++;
                                        }
                                    }
                                }
                            });

                            // This second scan counts, without adding, same-key-user events at or
                            // after the visit's start that have no entry in finalAccessLogs with
                            // the same key user, lock name and time. Since the first scan placed
                            // every in-window event, what is counted here are events later than
                            // AccessEndTime not yet claimed by a visit processed so far. Example:
                            // window 08:00–09:00 with events at 08:30 and 09:30 gives logRows 2,
                            // though only 08:30 is attached here, and a later visit from 09:15 to
                            // 10:00 can still attach 09:30.
                            subAccessLogs.ForEach(e =>
                            {
                                //Must be under same user key holder
                                if ((FunctionFactory.NullToZero(e.KeyUserId)).Equals(_keyUserId))
                                {
                                    //Need in this period or as of earlier used start time
                                    if (e.AccessTime >= accessStartTime)
                                    {
                                        var processedUsrLog = finalAccessLogs.Find(
                                            x => FunctionFactory.NullToZero(x.KeyUserId).Equals(_keyUserId)
                                                 && x.LockName.Equals(e.LockName)
                                                 && x.AccessTime == e.AccessTime);

                                        //Only add lock users not added yet
                                        if (processedUsrLog == null)
                                        {
                                            logRows++;
                                        }
                                    }
                                }
                            });

                            // This count can therefore exceed the number of events attached to
                            // this visit in SubAccessLogs.
                            _usrAccessLog.SubAccessLogCount = logRows;
                            usrAccessLogs.Add(_usrAccessLog);    
                        }

                        listOfDetailedAccessLog.UserAccessLogs = usrAccessLogs;
                        listOfDetailedAccessLog.SubAccessLogs = finalAccessLogs;
                    }
                }

                // The procedure's error code is checked only after the DataSet has been filled and
                // mapped, so a reported error discards the mapped lists.
                FunctionFactory.GetBusinessException(int.Parse(parmError.Value.ToString()));

                if (listOfDetailedAccessLog != null)
                {
                    var dataRowsTotal = (listOfDetailedAccessLog.UserAccessLogs == null
                        ? 0
                        : listOfDetailedAccessLog.UserAccessLogs.Count)
                                        + (listOfDetailedAccessLog.SubAccessLogs == null
                                            ? 0
                                            : listOfDetailedAccessLog.SubAccessLogs.Count);

                    // More than 10000 visits and events together are reported through
                    // GetBusinessException with code 300. For example, 9,000 visits and 1,500
                    // events add up to 10,500 and trigger it, while exactly 10000 does not.
                    if (dataRowsTotal > 10000)
                    {
                        FunctionFactory.GetBusinessException(300);
                    }
                }
            }
            catch (BusinessException bizE)
            {
                throw bizE;
            }
            catch (Exception ex)
            {
                // Only unexpected errors log the running row index before being wrapped in message
                // 1000222.
                Logger.Write("Exception row:" + logRowIndex.ToString());
                throw new BusinessException(1000222, Messages.GetMessageByKey(1000222), ex);
            }

            return listOfDetailedAccessLog;
        }

        /// <summary>
        /// Returns one entry per site with its organization and LockCount from
        /// usp_GetListOfLockDeploymentInSites, using the same reader pattern and error handling as
        /// the site access-log query.
        /// </summary>
        public List<ListOfLocksInSites> GetListOfLocksInSites(string connectString, int accountID, string sessionID, int departmentId)
        {

            List<ListOfLocksInSites> listOfLocksInSites = new List<ListOfLocksInSites>();
            SqlParameter parmError = CreateErrorParameter();

            try
            {
                List<SqlParameter> parms = new List<SqlParameter>();


                parms.Add(new SqlParameter("@accountid", accountID));
                parms.Add(new SqlParameter("@session", sessionID));
                parms.Add(new SqlParameter("@departmentId", departmentId));
                parms.Add(parmError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetListOfLockDeploymentInSites]", CommandType.StoredProcedure, parms);

                    while (reader.Read())
                    {
                        ListOfLocksInSites listOfLocksInSite = new ListOfLocksInSites();

                        listOfLocksInSite.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        listOfLocksInSite.SiteName = FunctionFactory.NullToEmpty(reader["SiteName"]);
                        listOfLocksInSite.Organization = FunctionFactory.NullToEmpty(reader["Organization"]);
                        listOfLocksInSite.LockCount = FunctionFactory.NullToZero(reader["LockCount"]);

                        listOfLocksInSites.Add(listOfLocksInSite);
                    }

                    reader.Close();
                }

                FunctionFactory.GetBusinessException(int.Parse(parmError.Value.ToString()));


            }
            catch (BusinessException bizE)
            {
                throw bizE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1000225, Messages.GetMessageByKey(1000225), ex);
            }

            return listOfLocksInSites;
        }

        /// <summary>
        /// Builds one SysSettings from usp_GetSysSettings. If the procedure returns several rows,
        /// each overwrites the previous one and the last wins; with no rows, the fields keep
        /// whatever the SysSettings constructor gives them.
        /// </summary>
        public SysSettings GetSysSettings(string connectString, int accountID, string session)
        {
            SysSettings settings = new SysSettings();
            SqlParameter paramError = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@AccountId", accountID));
                paramCollection.Add(new SqlParameter("@Session", session));
                paramCollection.Add(paramError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetSysSettings]", CommandType.StoredProcedure, paramCollection);
                    while (reader.Read())
                    {
                        settings.BlacklistUskTimes = FunctionFactory.NullToZero(reader["BlacklistUskTimes"]);
                        settings.UserKeyExpiredDays = FunctionFactory.NullToZero(reader["UserKeyExpiredDays"]);
                        // UserKeyUnusedDays is read from the UnusedDays column, not from a column
                        // of its own name.
                        settings.UserKeyUnusedDays = FunctionFactory.NullToZero(reader["UnusedDays"]);
                        settings.UnlockHours = FunctionFactory.NullToZero(reader["UnlockHours"]);
                        settings.PasswordExpiredDays = FunctionFactory.NullToZero(reader["PasswordExpiredDays"]);
                        settings.ResendNoticeMinutes = FunctionFactory.NullToZero(reader["ResendNoticeMinutes"]);
                    }

                    reader.Close();

                    // Here the error check runs inside the using block, after the reader is
                    // closed, so the output value is already filled.
                    FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
                }
            }
            catch (BusinessException bzE)
            {
                throw bzE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(100010, Messages.GetMessageByKey(100010), ex);
            }

            return settings;
        }

        public void UpdateSysSettings(string connectString, int accountID, string sessionID, SysSettings _settings)
        {   
            SqlParameter paramError = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@AccountId", accountID));
                paramCollection.Add(new SqlParameter("@Session", sessionID));
                paramCollection.Add(new SqlParameter("@blacklistUskTimes", _settings.BlacklistUskTimes));
                paramCollection.Add(new SqlParameter("@unusedDays", _settings.UserKeyUnusedDays));
                paramCollection.Add(new SqlParameter("@unlockHours", _settings.UnlockHours));
                paramCollection.Add(new SqlParameter("@expDays", _settings.UserKeyExpiredDays));
                paramCollection.Add(new SqlParameter("@pwdExpDays", _settings.PasswordExpiredDays));
                paramCollection.Add(new SqlParameter("@resendMinutes", _settings.ResendNoticeMinutes));
                paramCollection.Add(paramError);

                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_UpdateSysSettings]", CommandType.StoredProcedure, paramCollection);

                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException bzE)
            {
                throw bzE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1000224, Messages.GetMessageByKey(1000224), ex);
            }
        }

        /// <summary>
        /// Lists each row returned by usp_getStations. Unlike the other methods, the single catch
        /// here also catches BusinessException. A procedure-reported error is therefore rewrapped
        /// as message 1046, with the procedure's error code passed alongside.
        /// </summary>
        public List<Station> GetAllStations(string connectString, int accountID, string sessionID)
        {
            List<Station> list = new List<Station>();
            SqlParameter paramError = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(paramError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getStations", CommandType.StoredProcedure, paramCollection);

                    while (reader.Read())
                    {
                        Station station = new Station();

                        station.ID = FunctionFactory.NullToZero(reader["ID"]);
                        station.IPv4 = FunctionFactory.NullToEmpty(reader["IPv4"]);
                        station.MacAddress = FunctionFactory.NullToEmpty(reader["MacAddress"]);
                        station.DomainName = FunctionFactory.NullToEmpty(reader["domainName"]);
                        station.HostName = FunctionFactory.NullToEmpty(reader["hostname"]);
                        station.descLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        station.descLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);

                        list.Add(station);
                    }

                    reader.Close();

                    FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
                }
            }
            catch (Exception error)
            {
                throw new BusinessException(1046, Messages.GetMessageByKey(1046), error, int.Parse(paramError.Value.ToString()));
            }

            return list;
        }

        public void InsertNewStations(string connectString, int accountID, string sessionID, Station station)
        {
            SqlParameter paramError = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(new SqlParameter("@hostname", station.HostName));
                paramCollection.Add(new SqlParameter("@domainName", string.Empty));
                paramCollection.Add(new SqlParameter("@IPv4", station.IPv4));
                paramCollection.Add(new SqlParameter("@MacAddress", station.MacAddress));
                paramCollection.Add(new SqlParameter("@desclang1", station.descLang1));
                paramCollection.Add(new SqlParameter("@desclang2", station.descLang2));
                paramCollection.Add(paramError);

                DBHelper.ExecuteCommand(connectString, "usp_createStations", CommandType.StoredProcedure, paramCollection);

                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException bizE)
            {
                throw bizE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1067, Messages.GetMessageByKey(1067), ex);
            }
        }

        /// <summary>
        /// Returns the scalar from usp_CheckStationHostNameExist as an int, or 0 when the procedure
        /// yields nothing or a database null; what the number means is settled by the procedure and
        /// its callers.
        /// </summary>
        public int CheckStationHostNameIsExist(string connectString, int accountID, string session, string stationHostName, int stationId)
        {
            SqlParameter paramError = CreateErrorParameter();
            int result = 0;

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", session));
                paramCollection.Add(new SqlParameter("@hostname", stationHostName));
                paramCollection.Add(new SqlParameter("@stationid", stationId));
                paramCollection.Add(paramError);

                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckStationHostNameExist", CommandType.StoredProcedure, paramCollection);
                // The cast is an unboxing conversion, so the scalar must be a SQL int; any other
                // numeric type throws InvalidCastException and ends as message 1046.
                if (obj != null && obj != DBNull.Value)
                {
                    result = (int)obj;
                }

                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException bzE)
            {
                throw bzE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1046, Messages.GetMessageByKey(1046), ex);
            }

            return result;
        }

        public int CheckStationIPIsExist(string connectString, int accountID, string session, string stationIP, int stationId)
        {
            SqlParameter paramError = CreateErrorParameter();
            int result = 0;

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", session));
                paramCollection.Add(new SqlParameter("@ipAddress", stationIP));
                paramCollection.Add(new SqlParameter("@stationid", stationId));
                paramCollection.Add(paramError);

                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckStationIPAddressExist", CommandType.StoredProcedure, paramCollection);
                if (obj != null && obj != DBNull.Value)
                {
                    result = (int)obj;
                }

                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException bzE)
            {
                throw bzE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1046, Messages.GetMessageByKey(1046), ex);
            }

            return result;
        }

        public int CheckStationMACIsExist(string connectString, int accountID, string session, string stationMac, int stationId)
        {
            SqlParameter paramError = CreateErrorParameter();
            int result = 0;

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", session));
                paramCollection.Add(new SqlParameter("@macAddress", stationMac));
                paramCollection.Add(new SqlParameter("@stationid", stationId));
                paramCollection.Add(paramError);

                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckStationMACAddressExist", CommandType.StoredProcedure, paramCollection);
                if (obj != null && obj != DBNull.Value)
                {
                    result = (int)obj;
                }

                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException bzE)
            {
                throw bzE;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1046, Messages.GetMessageByKey(1046), ex);
            }

            return result;
        }

        public void ModifyStationInfo(string connectString, Station station, int accountID, string sessionID)
        {
            SqlParameter paramError = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();
                paramCollection.Add(paramError);
                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(new SqlParameter("@stationid", station.ID));
                paramCollection.Add(new SqlParameter("@hostname", station.HostName));
                paramCollection.Add(new SqlParameter("@domainName", string.Empty));
                paramCollection.Add(new SqlParameter("@IPv4", station.IPv4));
                paramCollection.Add(new SqlParameter("@MacAddress", station.MacAddress));
                paramCollection.Add(new SqlParameter("@desclang1", station.descLang1));
                paramCollection.Add(new SqlParameter("@desclang2", station.descLang2));

                DBHelper.ExecuteCommand(connectString, "usp_updateStation", CommandType.StoredProcedure, paramCollection);

                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException bzE)
            {
                // Business exceptions go through FunctionFactory.CreateBusinessException before
                // being thrown, rather than being rethrown directly as in the other methods.
                throw FunctionFactory.CreateBusinessException(bzE);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1074, Messages.GetMessageByKey(1074), ex);
            }
        }
    }
}
