using System.Collections.Generic;
using System.Runtime.Serialization;

using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A step of lock creation reported back to the client: the system names of the locks created
    /// so far and the step reached.
    /// </summary>
    [DataContract]
    public class CreateLocksResult
    {
        List<byte[]> createdLocks;
        EnumCreateLockStatus status;

        public CreateLocksResult(List<byte[]> createdLocks, EnumCreateLockStatus status)
        {
            this.createdLocks = createdLocks;
            this.status = status;
        }

        [DataMember]
        public List<byte[]> CreatedLocks
        {
            get { return createdLocks; }
            set { createdLocks = value; }
        }
        [DataMember]
        public EnumCreateLockStatus Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
