using System;
using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// A ticket waiting to be sent to a key user's phone.
    /// </summary>
    public class TelecomTicketInfo
    {
        public string TicketId { get; set; }
        public string TicketTitle { get; set; }
        public string Description { get; set; }
        public TelecomUserInfo UserInfo { get; set; }
        public string VendorName { get; set; }
        public TelecomSiteInfo SiteInfo { get; set; }
        public string RegionName { get; set; }
        public string ClusterName { get; set; }
        public EnumTicketStatus Status { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
