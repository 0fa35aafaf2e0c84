/*
 * Describes the packed layout of a lock log dump: a header of LogNum bytes, the lock name and
 * filler, then 1000 ten-byte entries, 15 reserved bytes and a checksum.
 */
using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// One 10-byte lock log entry: 4-byte time, 5-byte key name and an access right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10)]
    public struct LockLogStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] KeySysName;
        public EnumLockAccessRight AccessRight;
    }

    /// <summary>
    /// The header is 2+3+11 = 16 bytes, the entries 1000×10 = 10000 and the tail 15+1 = 16, which
    /// sums to the declared 10032; Size must change if any count does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10032)]
    public struct LockLogsStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] LogNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LockSysName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] Filled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public LockLogStructure[] Logs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public byte[] Saved;
        public byte CheckSum;
    }
}
