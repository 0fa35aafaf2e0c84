namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row for a deleted lock.
    /// </summary>
    public class ListOfDeletedLocks
    {
        string nameLang1;
        string nameLang2;
        string serialnumber;
        string descLang1;
        string descLang2;
        string locLang1;
        string locLang2;
        string groupName1;
        string groupName2;
        string departmentName1;
        string departmentName2;
        string acctNameLang1;
        string acctNameLang2;
        string cDate;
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
        public string Serialnumber
        {
            get { return serialnumber; }
            set { serialnumber = value; }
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
        public string GroupName1
        {
            get { return groupName1; }
            set { groupName1 = value; }
        }
        public string GroupName2
        {
            get { return groupName2; }
            set { groupName2 = value; }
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
        public string AcctNameLang1
        {
            get { return acctNameLang1; }
            set { acctNameLang1 = value; }
        }
        public string AcctNameLang2
        {
            get { return acctNameLang2; }
            set { acctNameLang2 = value; }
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
