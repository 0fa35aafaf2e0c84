/*
 * Schedule kinds serialized through DataContract and numbered from 1; Weekly here is 3, not
 * EnumRenewableType.Weekly's 2.
 */
using System.Runtime.Serialization;
namespace Dormenia.Common.Enums
{
    [DataContract]
    public enum EnumScheduleType
    {
        [EnumMember]
        Permanent=1,
        [EnumMember]
        Temporary=2,
        [EnumMember]
        Weekly =3,
    }
}
