namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Report row with the number of accesses to a site.
    /// </summary>
    public class ListOfSiteAccessLogs
    {
        string siteId;
        string siteName;
        string organization;
        int accessTimes;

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
        public string Organization
        {
            get { return organization; }
            set { organization = value; }
        }
        public int AccessTimes
        {
            get { return accessTimes; }
            set { accessTimes = value; }
        }
    }
}
