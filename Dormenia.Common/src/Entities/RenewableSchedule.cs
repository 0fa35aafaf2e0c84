/*
 * Holds a renewal schedule's settings as a logic-free data object, serializable by DataContract
 * and by XmlSerializer, where each property maps to a same-named XML attribute.
 */
using Dormenia.Common.Enums;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dormenia.Common.Entities
{
    [DataContract]
    public class RenewableSchedule
    {
        private EnumRenewableType renewableType;

        [DataMember, XmlAttribute("RenewableType")]
        public EnumRenewableType RenewableType
        {
            get { return renewableType; }
            set { renewableType = value; }
        }

        /// <summary>
        /// Setters do no range check, so zero or negative values are stored as given.
        /// </summary>
        private int numberInterval;
        [XmlAttribute("NumberInterval")]
        [DataMember]
        public int NumberInterval
        {
            get { return numberInterval; }
            set { numberInterval = value; }
        }

        private int dayNumber;

        [XmlAttribute("DayNumber")]
        [DataMember]
        public int DayNumber
        {
            get { return dayNumber; }
            set { dayNumber = value; }
        }

        /// <summary>
        /// Starts empty rather than null, so new instances return an empty string until explicitly
        /// assigned.
        /// </summary>
        private string renewTime = string.Empty;

        [DataMember, XmlAttribute("RenewTime")]
        public string RenewTime
        {
            get { return renewTime; }
            set { renewTime = value; }
        }
    }
}
