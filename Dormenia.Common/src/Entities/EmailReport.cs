namespace Dormenia.Common.Entities
{
    /// <summary>
    /// One entry of the emailable report catalogue (ReportCollection).
    /// </summary>
    public class EmailReport
    {
        public EmailReport(int id, string keyName, string title, string emailTitle, string rptFile)
        {
            ReportID = id;
            KeyName = keyName;
            Title = title;
            EmailTitle = emailTitle;
            RptFile = rptFile;
        }

        public int ReportID { get; set; }
        public string KeyName { get; set; }
        public string Title { get; set; }
        public string EmailTitle { get; set; }
        /// <summary>
        /// Report layout file; empty for some reports.
        /// </summary>
        public string RptFile { get; set; }
    }
}
