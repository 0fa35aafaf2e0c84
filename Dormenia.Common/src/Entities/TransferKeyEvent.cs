using System.Linq.Expressions;
using System.Xml.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Each value is an XML attribute whose name is fixed by AttributeName, not by the property
    /// name. EventDate is a string and is never parsed.
    /// </summary>
    public class TransferKeyEvent
    {
        /// <summary>
        ///Get or set eventType value.
        /// </summary>
        [XmlAttribute(AttributeName = "eventType")]
        public string EventType { get; set; }
        /// <summary>
        ///Get or set eventDate value.
        /// </summary>
        [XmlAttribute(AttributeName = "eventDate")]
        public string EventDate { get; set; }
        /// <summary>
        ///Get or set lock system name value.
        /// </summary>
        [XmlAttribute(AttributeName = "lockSystemName")]
        public string LockSysName { get; set; }
        /// <summary>
        ///Get or set status value.
        /// </summary>
        [XmlAttribute(AttributeName = "resultStatus")]
        public string Status { get; set; }
    }
}
