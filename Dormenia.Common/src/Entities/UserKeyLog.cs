using System.Xml.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// One access logged by a user key. The XML attribute names are those of the user key log
    /// records the database reads (LogDate, LockSysName, AccessResult, LeftCount).
    /// </summary>
    public class UserKeyLog
    {
        string accessDateTime;
        [XmlAttribute(AttributeName = "LogDate")]
        public string AccessDateTime
        {
            get { return accessDateTime; }
            set { accessDateTime = value; }
        }

        string lockSystemName;
        [XmlAttribute(AttributeName = "LockSysName")]
        public string LockSystemName
        {
            get { return lockSystemName; }
            set { lockSystemName = value; }
        }

        byte accessRightResult;
        [XmlAttribute(AttributeName = "AccessResult")]
        public byte AccessRightResult
        {
            get { return accessRightResult; }
            set { accessRightResult = value; }
        }

        byte counter;
        [XmlAttribute(AttributeName = "LeftCount")]
        public byte Counter
        {
            get { return counter; }
            set { counter = value; }
        }
    }
}
