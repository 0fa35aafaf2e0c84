using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// A site: of a ticket, or sent by the outside system. OperateType takes the EnumOperationType
    /// values.
    /// </summary>
    [XmlType("Site")]
    public class TelecomSiteInfo
    {
        [XmlElement("id")]
        public int SiteID { get; set; }

        [XmlElement("name")]
        public string SiteName { get; set; }

        [XmlElement("organizationId")]
        public int OrganizationID { get; set; }

        [XmlElement("latitude")]
        public float Latitude { get; set; }

        [XmlElement("longitude")]
        public float Longitude { get; set; }

        [XmlElement("operation")]
        public int OperateType { get; set; }
    }
}
