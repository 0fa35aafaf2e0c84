namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for one access logged by a lock.
    /// </summary>
    public class ListOfAccessLogsOfLocks
    {
        string lockName1;
        string lockName2;
        string lockGroup1;
        string lockGroup2;
        string userName1;
        string userName2;
        string departmentName1;
        string departmentName2;
        string operation;
        string cDate;
        string siteId;

        public string LockName1
        {
            get { return lockName1; }
            set { lockName1 = value; }
        }
        public string LockName2
        {
            get { return lockName2; }
            set { lockName2 = value; }
        }
        public string LockGroup1
        {
            get { return lockGroup1; }
            set { lockGroup1 = value; }
        }
        public string LockGroup2
        {
            get { return lockGroup2; }
            set { lockGroup2 = value; }
        }
        public string UserName1
        {
            get { return userName1; }
            set { userName1 = value; }
        }
        public string UserName2
        {
            get { return userName2; }
            set { userName2 = value; }
        }
        public string DepartmentName1
        {
            get { return departmentName1; }
            set { departmentName1 = value; }
        }
        public string DepartmentName2
        {
            get { return departmentName2; }
            set { departmentName2 = value; }
        }
        public string Operation
        {
            get { return operation; }
            set { operation = value; }
        }
        public string CDate
        {
            get { return cDate; }
            set { cDate = value; }
        }
        public string SiteId
        {
            get { return siteId; }
            set { siteId = value; }
        }
    }
}
