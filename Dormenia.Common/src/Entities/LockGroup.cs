namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A lock group (site). Department and Timezone start as empty objects that the loaders fill.
    /// </summary>
    public class LockGroup
    {
        int id;
        int accountID;
        string sessionID;
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        string locationLang1;
        string locationLang2;
        string siteId;
        string siteLabel;
        string latitude;
        string longitude;
        int departID;
        string departNameLang1;
        Department department = new Department();
        Timezone timezone = new Timezone();
        double timezoneOffset;
        byte[] systemName;
        byte[] systemCode;
        int totalLocks;
        int isActive;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public int AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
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
        public string LocationLang1
        {
            get { return locationLang1; }
            set { locationLang1 = value; }
        }
        public string LocationLang2
        {
            get { return locationLang2; }
            set { locationLang2 = value; }
        }
        public string SiteId
        {
            get { return siteId; }
            set { siteId = value; }
        }
        public string SiteLabel
        {
            get { return siteLabel; }
            set { siteLabel = value; }
        }
        public string Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        public string Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        public int DepartID
        {
            get { return departID; }
            set { departID = value; }
        }
        public string DepartNameLang1
        {
            get { return departNameLang1; }
            set { departNameLang1 = value; }
        }
        public Department Department
        {
            get { return department; }
            set { department = value; }
        }
        public Timezone Timezone
        {
            get { return timezone; }
            set { timezone = value; }
        }
        public double TimezoneOffset
        {
            get { return timezoneOffset; }
            set { timezoneOffset = value; }
        }
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
        public int TotalLocks
        {
            get { return totalLocks; }
            set { totalLocks = value; }
        }
        public int IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
    }
}
