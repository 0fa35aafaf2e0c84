/*
 * Data contract describing a lock together with the lock group it belongs to. All seven properties
 * are marked DataMember, so DataContractSerializer writes and reads each of them. The system and
 * group code/name values are raw byte arrays. Their getters return the stored array itself, so a
 * caller that changes its contents changes the entity.
 */
using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    [DataContract]
    public class LockNew
    {
        int lockid;
        int lockGroupID;
        string lockGroupName;
        /// <summary>
        /// These four arrays stay null until they are set.
        /// </summary>
        byte[] systemCode;
        byte[] systemName;
        byte[] lockGroupSystemCode;
        byte[] lockGroupSystemName;


        [DataMember]
        public int Lockid
        {
            get { return lockid; }
            set { lockid = value; }
        }
        [DataMember]
        public int LockGroupID
        {
            get { return lockGroupID; }
            set { lockGroupID = value; }
        }
        [DataMember]
        public string LockGroupName
        {
            get { return lockGroupName; }
            set { lockGroupName = value; }
        }
        [DataMember]
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
        [DataMember]
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        [DataMember]
        public byte[] LockGroupSystemCode
        {
            get { return lockGroupSystemCode; }
            set { lockGroupSystemCode = value; }
        }
        [DataMember]
        public byte[] LockGroupSystemName
        {
            get { return lockGroupSystemName; }
            set { lockGroupSystemName = value; }
        }
    }
}
