/*
 * Builds a fixed catalogue of email reports when an instance is created. Each entry gets a numeric
 * id, a name, a display title and an email title, both titles looked up through
 * Messages.GetMessageByKey, and a report file name that is empty for some entries. The titles are
 * fetched once, in the constructor, so they reflect whatever Messages returns at that moment.
 * Callers read the catalogue through Reports, which leaves out id 14, or fetch one entry through
 * GetReportById, which still finds it.
 */
using System.Collections.Generic;

namespace Dormenia.Common.Entities
{
    public class ReportCollection
    {
        /// <summary>
        /// Holds all seventeen entries, id 14 included, in the order they are added; only the
        /// constructor fills it.
        /// </summary>
        List<EmailReport> reports;

        /// <summary>
        /// Ids run 1 to 14 and then 21 to 23, with no entries for 15 to 20. Each entry pairs a
        /// title key with an email-title key; some title keys are numeric strings and others are
        /// named ones, and both are passed to Messages as they stand.
        /// </summary>
        public ReportCollection()
        {
            reports = new List<EmailReport>();

            string userHistoryLogTitle = Messages.GetMessageByKey("4010");
            string userHistoryLogEmailTitle = Messages.GetMessageByKey("tTListOfUsersAccessLogs");
            reports.Add(new EmailReport(1, "ListOfAccessLogsOfUserKeys", userHistoryLogTitle, userHistoryLogEmailTitle, "UsersAccessLogsReport.rpt"));

            string unauthAccessLogTitle = Messages.GetMessageByKey("rptTitle_UnauthorizedAccessLogs");
            string unauthAccessLogEmailTitle = Messages.GetMessageByKey("tTListOfUnauthorizedAccesslogs");
            // Entries 2, 7, 11, 12, 13 and 14 pass an empty string as the last argument where the
            // other entries name an .rpt file.
            reports.Add(new EmailReport(2, "ListOfUnauthorizedLogs", unauthAccessLogTitle, unauthAccessLogEmailTitle, ""));

            string lockHistoryLogTitle = Messages.GetMessageByKey("4014");
            string lockHistoryLogEmailTitle = Messages.GetMessageByKey("tTListOfLocksAccessLogs");
            reports.Add(new EmailReport(3, "ListOfAccessLogsOfLocks", lockHistoryLogTitle, lockHistoryLogEmailTitle, "LocksAccessLogsReport.rpt"));

            string userKeyTitle = Messages.GetMessageByKey("4008");
            string userKeyEmailTitle = Messages.GetMessageByKey("tTListOfUserKeys");
            reports.Add(new EmailReport(4, "ListOfUsers", userKeyTitle, userKeyEmailTitle, "UserKeysReport.rpt"));

            string lockTitle = Messages.GetMessageByKey("4012");
            string lockEmailTitle = Messages.GetMessageByKey("tTListOfLocks");
            reports.Add(new EmailReport(5, "ListOfLocks", lockTitle, lockEmailTitle, "LocksReport.rpt"));

            string userKeyDeletedTitle = Messages.GetMessageByKey("4009");
            string userKeyDeletedEmailTitle = Messages.GetMessageByKey("tTListOfDeleteKeys");
            reports.Add(new EmailReport(6, "ListOfDeletedUserKeys", userKeyDeletedTitle, userKeyDeletedEmailTitle, "UserKeysDeletedReport.rpt"));

            string suspiciouslyUserKeyTitle = Messages.GetMessageByKey("rptTitle_BlacklistedUserKeys");
            string suspiciouslyUserKeyEmailTitle = Messages.GetMessageByKey("tTListOfBlacklistedUserKeys");
            reports.Add(new EmailReport(7, "ListOfBlacklistedUserKeys", suspiciouslyUserKeyTitle, suspiciouslyUserKeyEmailTitle, ""));

            string lockDeleteTitle = Messages.GetMessageByKey("4013");
            string lockDeleteEmailTitle = Messages.GetMessageByKey("tTListOfDeleteLocks");
            reports.Add(new EmailReport(8, "ListOfDeletedLocks", lockDeleteTitle, lockDeleteEmailTitle, "LocksDeletedReport.rpt"));

            string transferRecordTitle = Messages.GetMessageByKey("4015");
            string transferRecordEmailTitle = Messages.GetMessageByKey("tTListOfTKOpeartions");
            reports.Add(new EmailReport(9, "ListOfTransferKeyOperations", transferRecordTitle, transferRecordEmailTitle, "TransferKeyOperationsReport.rpt"));

            string accountLogsTitle = Messages.GetMessageByKey("4016");
            string accountLogsEmailTitle = Messages.GetMessageByKey("tTListOfAccountOperations");
            reports.Add(new EmailReport(10, "ListOfAccountOperations", accountLogsTitle, accountLogsEmailTitle, "AccountOperationsReport.rpt"));

            string lowBatteryKeysReportTitle = Messages.GetMessageByKey("rptTitle_LowBatteryUserKeys");
            string lowBatteryKeysReportEmailTitle = Messages.GetMessageByKey("tTListOfLowBatteryUserKeys");
            reports.Add(new EmailReport(11, "ListOfLowBatteryKey", lowBatteryKeysReportTitle, lowBatteryKeysReportEmailTitle, ""));

            string expiredUserKeysReportTitle = Messages.GetMessageByKey("rptTitle_ExpiredUserKeys");
            string expiredUserKeysReportEmailTitle = Messages.GetMessageByKey("tTListOfExpiredUserKeys");
            reports.Add(new EmailReport(12, "ListOfExpiredUserKeys", expiredUserKeysReportTitle, expiredUserKeysReportEmailTitle, ""));

            string unusedKeysReportTitle = Messages.GetMessageByKey("rptTitle_UnusedUserKeys");
            string unusedKeysReportEmailTitle = Messages.GetMessageByKey("tTListOfUnusedUserKeys");
            reports.Add(new EmailReport(13, "ListOfUnusedUserKeys", unusedKeysReportTitle, unusedKeysReportEmailTitle, ""));

            string unlockedLocksReportTitle = Messages.GetMessageByKey("rptTitle_UnlockedPadLocks");
            string unlockedLocksReportEmailTitle = Messages.GetMessageByKey("tTListOfUnlockedPadLocks");
            // Id 14 is added like the rest but is filtered out by Reports, so it only reaches
            // callers through GetReportById.
            reports.Add(new EmailReport(14, "ListOfUnlockedPadlocks", unlockedLocksReportTitle, unlockedLocksReportEmailTitle, ""));

            string codeRequestReportTitle = Messages.GetMessageByKey("rptTitle_UserReqLogs");
            string codeRequestEmailTitle = Messages.GetMessageByKey("tTListOfUserReqLogs");
            // Numbering jumps from 14 to 21 here, so looking up any id from 15 to 20 finds
            // nothing.
            reports.Add(new EmailReport(21, "CgsCodeRequestLog", codeRequestReportTitle, codeRequestEmailTitle, "UserCodeRequestLog.rpt"));

            string accountUserLogTitle = Messages.GetMessageByKey("rptTitle_AccountUserLogs");
            string accountUserLogEmailTitle = Messages.GetMessageByKey("tTListOfAccountUserLogs");
            reports.Add(new EmailReport(22, "CgsAULog", accountUserLogTitle, accountUserLogEmailTitle, "AccountUserLog.rpt"));

            string entryExitLogTitle = Messages.GetMessageByKey("rptTitle_EntryExitLogs");
            string entryExitLogEmailTitle = Messages.GetMessageByKey("tTListOfEntryExitLogs");
            reports.Add(new EmailReport(23, "AuthorizedAccessLog", entryExitLogTitle, entryExitLogEmailTitle, "AuthorizedAccessLogs.rpt"));

        }

        /// <summary>
        /// Of the seventeen stored entries this yields sixteen, everything except id 14.
        /// </summary>
        public List<EmailReport> Reports
        {
            get
            {
                // FindAll builds a new list on every call, so adding to or removing from the
                // returned list leaves the stored list unchanged.
                return reports.FindAll(r => r.ReportID != 14);
            }
        }

        /// <summary>
        /// Finds the entry by id whether or not Reports exposes it. Ids are unique here, so the
        /// first match is the only match. For an id with no entry, such as 0 or 15, List.Find
        /// returns the default value of EmailReport.
        /// </summary>
        public EmailReport GetReportById(int reportId)
        {
            return reports.Find(r => r.ReportID == reportId);
        }
    }
}
