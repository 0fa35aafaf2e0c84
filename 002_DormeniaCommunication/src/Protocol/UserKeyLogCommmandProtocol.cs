using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// One 10-byte user key log entry: 4-byte time, 5-byte key name and an access right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10)]
    public struct UserKeyLogStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] KeySysName;
        public EnumLockAccessRight AccessRight;
    }

    /// <summary>
    /// The declared Size of 9008 fixes the marshalled length of this layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9008)]
    public struct UserKeyLogsStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public UserKeyLogStructure[] Logs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] Saved;
        public byte CheckSum;
    }
}
