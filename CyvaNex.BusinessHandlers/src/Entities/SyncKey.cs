using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// An employee and the key serial number assigned to them, sent by the outside system.
    /// OperateType takes the EnumOperationType values.
    /// </summary>
    [XmlType("SyncKey")]
    public class SyncKey
    {
        [XmlElement("employeeId")]
        public string EmployeeID { get; set; }

        [XmlElement("firstName")]
        public string FirstName { get; set; }

        [XmlElement("lastName")]
        public string LastName { get; set; }

        [XmlElement("organizationId")]
        public int OrganizationID { get; set; }

        [XmlElement("keySerialNumber")]
        public string KeySerialNumber { get; set; }

        [XmlElement("operation")]
        public int OperateType { get; set; }
    }
}
