using Dormenia.Common.Enums;
using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// One access right of a key: to a single lock (LockID &gt; 0) or to a whole lock group, with its
    /// schedule. StartDate and EndDate are date strings; an EndDate of "0" means no end.
    /// </summary>
    [DataContract]
    public class AccessRight
    {
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// -1 marks an ID that carries an offset of 1000000000.
        /// </summary>
        [DataMember]
        public int NEWID { get; set; }

        [DataMember]
        public int KeyID { get; set; }

        [DataMember]
        public int LockID { get; set; }

        [DataMember]
        public string LockName { get; set; }

        [DataMember]
        public byte[] LockSystemName { get; set; }

        [DataMember]
        public byte[] LockSystemCode { get; set; }

        [DataMember]
        public int LockGroupID { get; set; }

        [DataMember]
        public string LockGroupName { get; set; }

        [DataMember]
        public byte[] LockGroupSystemName { get; set; }

        [DataMember]
        public byte[] LockGroupSystemCode { get; set; }

        [DataMember]
        public EnumScheduleType ScheduleType { get; set; }

        [DataMember]
        public EnumEntityStatus EntityStatus { get; set; }

        [DataMember]
        public string StartDate { get; set; }

        [DataMember]
        public string EndDate { get; set; }

        [DataMember]
        public int XShotTimes { get; set; }

        [DataMember]
        public double TimezoneOffset { get; set; }

        /// <summary>
        /// Daylight saving flag written into the weekly access right content.
        /// </summary>
        [DataMember]
        public byte DST { get; set; }

        [DataMember]
        public bool Renewable { get; set; }

        [DataMember]
        public RenewableSchedule RenewableSchedule { get; set; }

        /// <summary>
        /// The daily time slots of a weekly right; starts with every list empty.
        /// </summary>
        [DataMember]
        public DailySlots DailySlots { get; set; } = new DailySlots();
    }
}
