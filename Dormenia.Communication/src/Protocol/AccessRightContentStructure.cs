using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// Packed 32-byte temporary access right: the lock or lock group id (3) and code (16), start and
    /// end (4 each, end FF FF FF FF for none), DST, 3 spare bytes and a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
    public struct TemporaryAccessRightContentStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LK_LKG_ID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] LK_LKG_SYSCODE;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] StartDateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] EndDateTime;
        public byte DST;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte[] lock_Lockgroup_ID, byte[] lock_Lockgroup_Syscode, byte[] startDateTime, byte[] endDateTime, byte dst)
        {
            LK_LKG_ID = lock_Lockgroup_ID;
            LK_LKG_SYSCODE = lock_Lockgroup_Syscode;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            DST = dst;
            Saved = new byte[3];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// Packed 32-byte permanent access right: the lock or lock group id (3) and code (16), 12 spare
    /// bytes and a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
    public struct PermanentAccessRightContentStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LK_LKG_ID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] LK_LKG_SYSCODE;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte[] lock_Lockgroup_ID, byte[] lock_Lockgroup_Syscode)
        {
            LK_LKG_ID = lock_Lockgroup_ID;
            LK_LKG_SYSCODE = lock_Lockgroup_Syscode;
            Saved = new byte[12];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }
}
