/*
 * Renewal periods serialized by member name through DataContract, numbered from 1, leaving zero
 * undefined.
 */
using System.Runtime.Serialization;
namespace Dormenia.Common.Enums
{
    [DataContract]
    public enum EnumRenewableType
    {
        [EnumMember]
        Daily=1,
        [EnumMember]
        Weekly=2,
        [EnumMember]
        Monthly=3 
    }
}
