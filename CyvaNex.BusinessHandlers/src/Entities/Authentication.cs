using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The Infobip account of an SMS.
    /// </summary>
    public class Authentication
    {
        [XmlElement("username")]
        public string UserName { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }
    }
}
