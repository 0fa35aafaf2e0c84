using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// An organization sent by the outside system. OperateType takes the EnumOperationType values.
    /// </summary>
    [XmlType("Organization")]
    public class OrganizationInfo
    {
        [XmlElement("id")]
        public int ID { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("parentId")]
        public int ParentID { get; set; }

        [XmlElement("operation")]
        public int OperateType { get; set; }
    }
}
