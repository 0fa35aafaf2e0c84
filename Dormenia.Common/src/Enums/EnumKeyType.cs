/*
 * Key type codes for DataContract serialization, each stored as a single byte.
 */
using System.Runtime.Serialization;

namespace Dormenia.Common.Enums
{
    [DataContract]
    public enum EnumKeyType : byte
    {
                /// <summary>
                /// Each value is a letter's ASCII code: (byte)'U' gives 85 (0x55), and the other
                /// members use different letters.
                /// </summary>
                [EnumMember]
        UKEY = (byte)'U',
                [EnumMember]
        PKEY = (byte)'P',
                [EnumMember]
        NOKEY = (byte)'N',
                [EnumMember]
        WRONGKEY = (byte)'W',
                [EnumMember]
        OTHERKEY = (byte)'O',
    }
}
