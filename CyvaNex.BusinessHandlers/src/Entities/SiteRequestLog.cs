namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// One visit of a field engineer at a site.
    /// </summary>
    public class SiteRequestLog
    {
        public int EventID { get; set; }
        public KeyUserName FieldEngineer { get; set; }
        public string FieldEngineerMobile { get; set; }
        public string Vendor { get; set; }
        public string KeySerialNumber { get; set; }
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public string EntryTime { get; set; }
        public string ExitTime { get; set; }
        public string Duration { get; set; }
    }
}
