using System.Xml.Serialization;
using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The outcome of syncing one organization, site, key or lock. The XmlElement properties are
    /// the attributes the sync procedures read.
    /// </summary>
    [XmlType("SyncResult")]
    public class SyncResult
    {
        [XmlElement("id")]
        public int SyncEntityID { get; set; }

        [XmlElement("statusId")]
        public int Status { get; set; }

        [XmlElement("errorCode")]
        public EnumSyncErrorCode ErrorCode { get; set; }

        public string Description { get; set; }
    }
}
