namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A user key waiting to be initialised, as the service hands it to the encoder.
    /// </summary>
    public class UserKeyNew
    {
        int userKeyID;
        byte[] systemName;
        byte[] systemCode;
        string sysPwd;
        string macAddr;
        int userKeyTypeId;
        string keyType;
        string firmVer;

        public int UserKeyID
        {
            get { return userKeyID; }
            set { userKeyID = value; }
        }
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
        public string SysPwd
        {
            get { return sysPwd; }
            set { sysPwd = value; }
        }
        public string MacAddr
        {
            get { return macAddr; }
            set { macAddr = value; }
        }
        public int UserKeyTypeId
        {
            get { return userKeyTypeId; }
            set { userKeyTypeId = value; }
        }
        public string KeyType
        {
            get { return keyType; }
            set { keyType = value; }
        }
        public string FirmVer
        {
            get { return firmVer; }
            set { firmVer = value; }
        }
    }
}
