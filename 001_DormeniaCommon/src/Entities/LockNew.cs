namespace Dormenia.Common.Entities
{
    /// <summary>
    /// New lock record. The system and group codes and names are raw byte arrays. The getters hand
    /// out the stored array itself, so changes made by a caller show up in this object.
    /// </summary>
    public class LockNew
    {
        int lockid;
        int lockGroupID;
        string lockGroupName;
        byte[] systemCode;
        byte[] systemName;
        byte[] lockGroupSystemCode;
        byte[] lockGroupSystemName;


        public int Lockid
        {
            get { return lockid; }
            set { lockid = value; }
        }
        public int LockGroupID
        {
            get { return lockGroupID; }
            set { lockGroupID = value; }
        }
        public string LockGroupName
        {
            get { return lockGroupName; }
            set { lockGroupName = value; }
        }
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        public byte[] LockGroupSystemCode
        {
            get { return lockGroupSystemCode; }
            set { lockGroupSystemCode = value; }
        }
        public byte[] LockGroupSystemName
        {
            get { return lockGroupSystemName; }
            set { lockGroupSystemName = value; }
        }
    }
}
