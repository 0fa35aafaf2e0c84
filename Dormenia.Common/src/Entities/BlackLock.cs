using System.Collections.Generic;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A lock with the system names of the keys it must refuse.
    /// </summary>
    public class BlackLock
    {
        byte[] lockSysName;
        byte[] lockSysCode;
        List<byte[]> keySysNameList;

        public byte[] LockSysName
        {
            get { return lockSysName; }
            set { lockSysName = value; }
        }
        public byte[] LockSysCode
        {
            get { return lockSysCode; }
            set { lockSysCode = value; }
        }
        public List<byte[]> KeySysNameList
        {
            get { return keySysNameList; }
            set { keySysNameList = value; }
        }
    }
}
