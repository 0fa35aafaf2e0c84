namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for the lock list.
    /// </summary>
    public class ListOfLocks
    {
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        string locLang1;
        string locLang2;
        string lockgroupName1;
        string lockgroupName2;
        string departmentName1;
        string departmentName2;
        string siteId;

        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        public string NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }
        public string DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }
        public string DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }
        public string LocLang1
        {
            get { return locLang1; }
            set { locLang1 = value; }
        }
        public string LocLang2
        {
            get { return locLang2; }
            set { locLang2 = value; }
        }
        public string LockgroupName1
        {
            get { return lockgroupName1; }
            set { lockgroupName1 = value; }
        }
        public string LockgroupName2
        {
            get { return lockgroupName2; }
            set { lockgroupName2 = value; }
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
        public string SiteId
        {
            get { return siteId; }
            set { siteId = value; }
        }
    }
}
