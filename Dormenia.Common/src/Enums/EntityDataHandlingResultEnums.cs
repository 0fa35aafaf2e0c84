/*
 * Declares the data-contract status of an entity, numbered from 1 so that no member has the value
 * zero, and the kinds of email schedule.
 */
using System.Runtime.Serialization;

namespace Dormenia.Common.Enums
{
    [DataContract]
    public enum EnumEntityStatus {
        [EnumMember]Added = 1,
        [EnumMember]Changed,
        [EnumMember]Deleted,
        [EnumMember]Unchanged,
        [EnumMember]Expired,
    }

    public enum EnumEmailScheduleType{
        Daily = 0,
        Weekly,
        Monthly,
        Now,
        Today,
    }
   

}
