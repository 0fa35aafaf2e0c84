using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// One 9-byte user key log entry: 4-byte time, 3-byte lock or lock group id, the access result
    /// and a counter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9)]
    public struct UserKeyLogStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Lock_LockGroup_ID;
        public EnumKeyAccessRight AccessResult;
        public byte Counter;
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
