/*
 * Plain property bag describing one station by ID, network addresses, host details and two
 * description strings. XmlSerializer writes each property as an element named after the property,
 * including descLang1 and descLang2.
 */
using System.Xml.Serialization;

namespace Dormenia.Common.Entities
{
    public class Station
    {
        private string sessionID;
        private int id;
        private int cUserID;
        private string ipv4;
        private string macAddress;
        private string domainName;
        private string hostName;
        private string descriptionLang1;
        private string descriptionLang2;

        /// <summary>
        /// Excluded from XML output, so a deserialized station always has a null SessionID.
        /// </summary>
        [XmlIgnore]
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }

        public int ID
        {
            get => id;
            set => id = value;
        }

        public int CUserID
        {
            get => cUserID;
            set => cUserID = value;
        }

        public string IPv4
        {
            get => ipv4;
            set => ipv4 = value;
        }

        public string MacAddress
        {
            get => macAddress;
            set => macAddress = value;
        }

        public string DomainName
        {
            get => domainName;
            set => domainName = value;
        }

        public string HostName
        {
            get => hostName;
            set => hostName = value;
        }

        public string descLang1
        {
            get => descriptionLang1;
            set => descriptionLang1 = value;
        }

        public string descLang2
        {
            get => descriptionLang2;
            set => descriptionLang2 = value;
        }
    }
}
