using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A lock. It is a LockNew (the lock id, its group and the system names and codes written to the
    /// lock) with the details the desktop program shows; ID is the same value as Lockid.
    /// </summary>
    [DataContract]
    public class Lock : LockNew
    {
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        string locLang1;
        string locLang2;
        string serialNumber;
        string lockNumber;
        string lockGroupName1;
        string lockGroupName2;
        int departID;
        string departNameLang1;
        string departNameLang2;
        string siteId;
        string siteName;
        int assetTypeId;
        string assetName;
        string timezoneName;
        double timezoneOffset;

        [DataMember]
        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        [DataMember]
        public string NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }
        [DataMember]
        public string DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }
        [DataMember]
        public string DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }
        [DataMember]
        public string LocLang1
        {
            get { return locLang1; }
            set { locLang1 = value; }
        }
        [DataMember]
        public string LocLang2
        {
            get { return locLang2; }
            set { locLang2 = value; }
        }
        [DataMember]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        [DataMember]
        public string LockNumber
        {
            get { return lockNumber; }
            set { lockNumber = value; }
        }
        [DataMember]
        public string LockGroupName1
        {
            get { return lockGroupName1; }
            set { lockGroupName1 = value; }
        }
        [DataMember]
        public string LockGroupName2
        {
            get { return lockGroupName2; }
            set { lockGroupName2 = value; }
        }
        [DataMember]
        public int DepartID
        {
            get { return departID; }
            set { departID = value; }
        }
        [DataMember]
        public string DepartNameLang1
        {
            get { return departNameLang1; }
            set { departNameLang1 = value; }
        }
        [DataMember]
        public string DepartNameLang2
        {
            get { return departNameLang2; }
            set { departNameLang2 = value; }
        }
        [DataMember]
        public string SiteId
        {
            get { return siteId; }
            set { siteId = value; }
        }
        [DataMember]
        public string SiteName
        {
            get { return siteName; }
            set { siteName = value; }
        }
        [DataMember]
        public int AssetTypeId
        {
            get { return assetTypeId; }
            set { assetTypeId = value; }
        }
        [DataMember]
        public string AssetName
        {
            get { return assetName; }
            set { assetName = value; }
        }
        [DataMember]
        public string TimezoneName
        {
            get { return timezoneName; }
            set { timezoneName = value; }
        }
        [DataMember]
        public double TimezoneOffset
        {
            get { return timezoneOffset; }
            set { timezoneOffset = value; }
        }

        public int ID
        {
            get { return Lockid; }
            set { Lockid = value; }
        }
    }
}
