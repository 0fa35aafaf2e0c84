/*
 * Lays out the 16-byte key battery reply: a status value, then 14 reserved bytes and a checksum
 * byte, all packed.
 */
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;
using AesLib;

namespace Dormenia.Communication.Protocol
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct KeyBatteryStatusStructure
    {
        public EnumKeyBatteryStatus BatteryStatus;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        byte[] Saved;
        byte CheckSum;
    }
}
