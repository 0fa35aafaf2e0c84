using System;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Detailed access log of a user key holder: entry and exit time, duration, and the number of
    /// sub access logs (ListOfSubAccessLog) that belong to it.
    /// </summary>
    public class ListOfDetailedUserAccessLogs
    {
        public int ID { get; set; }
        public int KeyUserId { get; set; }
        public string KeyUserName { get; set; }
        public string KeySerialNumber { get; set; }
        public string KeyUsrMobile { get; set; }
        public string KeyCmpName { get; set; }
        public string KeyMgrName { get; set; }
        public string KeyMgrNumber { get; set; }
        public string VendorName { get; set; }
        public string AssetType { get; set; }
        public string Organization { get; set; }
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public int LockGroupId { get; set; }
        public string TimeIn { get; set; }
        public string TimeOut { get; set; }
        public string Duration { get; set; }
        public int AccessResult { get; set; }
        public int SubAccessLogCount { get; set; }
    }

    /// <summary>
    /// Access log of a lock user under a user key holder; ID is the ID of the
    /// ListOfDetailedUserAccessLogs it belongs to.
    /// </summary>
    public class ListOfSubAccessLog
    {
        public int ID { get; set; }
        public int KeyUserId { get; set; }
        public string LockName { get; set; }
        public DateTime AccessTime { get; set; }
        public string AccessResult { get; set; }
        public string Organization { get; set; }
        public string SiteId { get; set; }
        public string SiteName { get; set; }
    }
}
