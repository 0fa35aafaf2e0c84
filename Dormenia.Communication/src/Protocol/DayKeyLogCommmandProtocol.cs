/*
 * Describes the packed byte layout of an event dump for marshalling: 8-byte records, each a 4-byte
 * time, a 3-byte lock name and a status byte.
 */
using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
    public struct LockEventStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LockSysName;
        public byte Status;
    }

    /// <summary>
    /// 1750 events × 8 bytes = 14000, plus 15 reserved bytes and the checksum byte, gives the
    /// declared 14016.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 14016)]
    public struct LockEventsStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1750)]
        public LockEventStructure[] Events;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public byte[] Saved;
        public byte CheckSum;
    }
}
