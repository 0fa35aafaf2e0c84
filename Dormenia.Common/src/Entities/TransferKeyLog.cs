/*
 * Represents one transfer-key log record for XML serialization. Each property maps to an XML
 * attribute whose name differs from the property name, so changing an AttributeName changes the
 * XML that is written and read.
 */
using System.Xml.Serialization;

using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    public class TransferKeyLog
    {
        string lockSysName;
        [XmlAttribute(AttributeName = "lockSystemName")]
        public string LockSysName
        {
            get { return lockSysName; }
            set { lockSysName = value; }
        }

        string logTime;
        /// <summary>
        /// Held as a string, so the date text passes through serialization as-is, with no date
        /// parsing or format check.
        /// </summary>
        [XmlAttribute(AttributeName = "logDate")]
        public string LogTime
        {
            get { return logTime; }
            set { logTime = value; }
        }

        string keySysName;
        [XmlAttribute(AttributeName = "userKeySystemName")]
        public string KeySysName
        {
            get { return keySysName; }
            set { keySysName = value; }
        }

        byte result;
        /// <summary>
        /// Stored as a byte, so a serialized value must fall between 0 and 255 to be read back.
        /// </summary>
        [XmlAttribute(AttributeName = "accessResult")]
        public byte Result
        {
            get { return result; }
            set { result = value; }
        }
    }
}
