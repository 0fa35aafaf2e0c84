using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The XML body of an SMS sent through Infobip.
    /// </summary>
    [XmlRoot("SMS")]
    public class InfobipSms
    {
        [XmlElement("authentication")]
        public Authentication Authentication { get; set; }

        [XmlElement("message")]
        public InfobipMessage Message { get; set; }
    }
}
