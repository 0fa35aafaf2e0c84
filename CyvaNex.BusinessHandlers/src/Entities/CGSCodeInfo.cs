using System.Collections.Generic;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The CGS+ codes handed out for one request. CGSCode is the first code of CodeCollection.
    /// StartTime and EndTime are written as yyyy-MM-dd HH:mm:ss, RemainingTime as HH:mm:ss.
    /// </summary>
    public class CGSCodeInfo
    {
        public string SiteID { get; set; }
        public string Operation { get; set; }
        public string CGSCode { get; set; }
        public List<LockCodePair> CodeCollection { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string RemainingTime { get; set; }
        public string Description { get; set; }
    }
}
