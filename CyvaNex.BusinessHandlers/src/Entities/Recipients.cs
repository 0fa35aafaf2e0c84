using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The phone numbers an Infobip SMS goes to, one gsm element each.
    /// </summary>
    public class Recipients
    {
        public Recipients()
        {
            GSM = new List<string>();
        }

        [XmlElement("gsm")]
        public List<string> GSM { get; set; }
    }
}
