using System;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for a padlock left unlocked.
    /// </summary>
    public class ListOfUnlockedPadlocks
    {
        int logId;
        DateTime logDate;
        string lockName;
        string siteId;
        string siteName;
        string keySerialnumber;
        string firstName;
        string lastName;
        string department;
        string email;
        string telephone;
        string managerName;
        string managerEmail;
        string managerPhone;

        public int LogId
        {
            get { return logId; }
            set { logId = value; }
        }
        public DateTime LogDate
        {
            get { return logDate; }
            set { logDate = value; }
        }
        public string LockName
        {
            get { return lockName; }
            set { lockName = value; }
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
        public string KeySerialnumber
        {
            get { return keySerialnumber; }
            set { keySerialnumber = value; }
        }
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }
        public string Department
        {
            get { return department; }
            set { department = value; }
        }
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        public string Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }
        public string ManagerName
        {
            get { return managerName; }
            set { managerName = value; }
        }
        public string ManagerEmail
        {
            get { return managerEmail; }
            set { managerEmail = value; }
        }
        public string ManagerPhone
        {
            get { return managerPhone; }
            set { managerPhone = value; }
        }
    }
}
