using System;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// One access right of a key user to a site, for the access right report.
    /// </summary>
    public class UserAccessRight
    {
        int keyUserId;
        string siteId;
        string siteName;
        string department;
        int lockGroupId;
        DateTime startTime;
        DateTime endTime;

        public int KeyUserId
        {
            get { return keyUserId; }
            set { keyUserId = value; }
        }
        public string SiteId
        {
            get { return siteId; }
            set { siteId = value; }
        }
        public string SiteName
        {
            get { return siteName; }
            set { siteName = value; }
        }
        public string Department
        {
            get { return department; }
            set { department = value; }
        }
        public int LockGroupId
        {
            get { return lockGroupId; }
            set { lockGroupId = value; }
        }
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
    }
}
