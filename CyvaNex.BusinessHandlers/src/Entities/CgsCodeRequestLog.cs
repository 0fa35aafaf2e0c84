namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// One logged code request.
    /// </summary>
    public class CgsCodeRequestLog
    {
        public int LogId { get; set; }
        public KeyUserName KeyUser { get; set; }
        public string EventTime { get; set; }
        public string CodeType { get; set; }
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public string LockName { get; set; }
        public string LockSerialNumber { get; set; }
        public string OperationType { get; set; }
        public string ServiceType { get; set; }
        public int ErrorIndex { get; set; }
        public string ErrorDescription { get; set; }
    }
}
