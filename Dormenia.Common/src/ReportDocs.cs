/*
 * Gives each report template its fixed ".rpt" file name through a static read-only property.
 * Callers read the property instead of repeating the literal, so renaming a template file means
 * changing only its getter. The names carry no directory, so whatever loads a report supplies the
 * folder. The class holds no state and has no setters.
 */
namespace Dormenia.Common
{
    /// <summary>
    /// 水晶报表文件名称
    /// </summary>
    public static class ReportDocs
    {
        /// <summary>
        /// 密钥用户列表报表
        /// </summary>
        public static string ListOfUsersReport
        {
            // The user list maps to the UserKeysReport.rpt template.
            get
            {
                return "UserKeysReport.rpt";
            }
        }
        /// <summary>
        /// 锁用户列表报表
        /// </summary>
        public static string ListOfLocksReport
        {
            get
            {
                return "LocksReport.rpt";
            }
        }

        /// <summary>
        /// 已删除密钥用户列表报表
        /// </summary>
        public static string ListOfDeletedUserKeysReport
        {
            get
            {
                // Deleted user keys use their own template, separate from the active list returned
                // by ListOfUsersReport.
                return "UserKeysDeletedReport.rpt";
            }
        }


        /// <summary>
        /// 已删除锁列表报表
        /// </summary>
        public static string ListOfDeletedLocksReport
        {
            get
            {
                // Deleted locks likewise use a file separate from LocksReport.rpt.
                return "LocksDeletedReport.rpt";
            }
        }

        /// <summary>
        /// 锁开锁记录报表
        /// </summary>
        public static string ListOfAccessLogsOfLocks
        {
            get
            {
                // This log template is per lock; ListOfAccessLogsOfUserKeys returns the per-user
                // counterpart, and the two file names differ only in their first word.
                return "LocksAccessLogsReport.rpt";
            }
        }

        /// <summary>
        /// Operator列表报表
        /// </summary>
        public static string ListOfProgrammersReport
        {
            get
            {
                return "ProgrammersReport.rpt";
            }
        }

        /// <summary>
        /// 密钥记录表
        /// </summary>
        public static string ListOfAccessLogsOfUserKeys
        {
            get
            {
                // This is the user-key counterpart of LocksAccessLogsReport.rpt.
                return "UsersAccessLogsReport.rpt";
            }
        }

        /// <summary>
        /// 转移密钥操作记录表
        /// </summary>
        public static string ListOfTransferKeyOperations
        {
            get
            {
                return "TransferKeyOperationsReport.rpt";
            }
        }

        /// <summary>
        /// 账户操作记录表
        /// </summary>
        public static string ListOfAccountOperations
        {
            get
            {
                return "AccountOperationsReport.rpt";
            }
        }

        /// <summary>
        /// 用户开锁权限报表
        /// </summary>
        public static string ListOfUserKeyAccessRights
        {
            get
            {
                return "UserKeysAccessRightsReport.rpt";
            }
        }
        /// <summary>
        /// 用户操作记录
        /// </summary>
        public static string ListOfUserActionsReport
        {
            get
            {
                return "UserActionsReport.rpt";
            }
        }

        #region 改变报表之后 2010年6月29日

        /// <summary>
        /// 密钥用户黑名单
        /// </summary>
        public static string ListOfBlacklistedUserKeysReport
        {
            get
            {
                // Blacklisted user keys have a template apart from both the active and the deleted
                // user-key reports.
                return "UserKeysBlacklistedReport.rpt";
            }
        }

        /// <summary>
        /// 非法开锁报表
        /// </summary>
        public static string ListOfUnauthorizedAccessLogsReport
        {
            get
            {
                // Unauthorized openings use a template separate from the general lock and user
                // access-log reports.
                return "UnauthorizedAccessLogsReport.rpt";
            }
        }

        /// <summary>
        /// 站点开锁记录表
        /// </summary>
        public static string ListOfSiteAccessLogsReport
        {
            get
            {
                return "SiteAccessLogsReport.rpt";
            }
        }

        /// <summary>
        /// 密钥用户开锁详细表
        /// </summary>
        public static string ListOfDetailedUserAccessLogsReport
        {
            get
            {
                // This is the template for the detailed per-user access report.
                return "DetailedUserAccessLogsReport.rpt";
            }
        }

        //密钥用户开锁详细表(非law cat报表中的)
        public static string ListOfDetailedUserAccessLogsReport_Excel
        {
            get
            {
                // This template file is distinct from DetailedUserAccessLogsReport.rpt, and each
                // property always returns its own name.
                return "DetailedUserAccessLogsReport_Excel.rpt";
            }
        }
        #endregion



        #region 为1754报表小修做的调整
        /// <summary>
        /// 锁地址报表
        /// </summary>
        public static string ListOfLocksInSitesReport
        {
            get
            {
                // This returns the template that lists locks by site.
                return "LocksInSitesReport.rpt";
            }
        }
        #endregion

    }
}
