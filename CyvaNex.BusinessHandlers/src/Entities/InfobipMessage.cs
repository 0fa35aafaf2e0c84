using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The text, sender, type and recipients of an Infobip SMS.
    /// </summary>
    public class InfobipMessage
    {
        [XmlElement("sender")]
        public string Sender { get; set; }

        [XmlElement("text")]
        public string Text { get; set; }

        [XmlElement("type")]
        public string SMSType { get; set; }

        [XmlElement("recipients")]
        public Recipients Recipients { get; set; }
    }
}
