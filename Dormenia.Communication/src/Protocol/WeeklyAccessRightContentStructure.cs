/*
 * Builds a 112-byte weekly access right record for a lock or lock group, checksums it, and turns
 * it into raw or AES-encrypted bytes. Initialize must run first so the arrays are set and CheckSum
 * reflects them; the two Get methods then serialize the struct as it stands.
 */
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;
using AesLib;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// 3+16+4+4 bytes, the 70-byte weekly slices, DST, CNT, 12 reserved bytes and the checksum add
    /// up to 112, exactly seven 16-byte AES blocks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 112)]
    public struct WeeklyAccessRightContentStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LK_LKG_SYSNAME;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] LK_LKG_SYSCODE;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] StartDateTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] EndDateTime;
        [MarshalAs(UnmanagedType.Struct)]
        public WeeklyDaySliceStructure WeeklyTimeSlice;
        public byte DST;
        public byte CNT;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Saved;
        public byte CheckSum;



        /// <summary>
        /// The arrays are stored by reference, so later changes to them by the caller show up when
        /// serializing. Saved is assigned before CheckSum so the checksum covers it.
        /// </summary>
        public void Initialize(byte[] lock_Lockgroup_Sysname, byte[] lock_Lockgroup_Syscode, byte[] startDateTime, byte[] endDateTime, WeeklyDaySliceStructure slices, byte cnt, byte dst = 0)
        {  
            LK_LKG_SYSNAME = lock_Lockgroup_Sysname;
            LK_LKG_SYSCODE = lock_Lockgroup_Syscode;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            WeeklyTimeSlice = slices;
            DST = dst;
            CNT = cnt;

            Saved = ProtocolHelper.PadZeroRight(new byte[1], 12);
            CheckSum = ProtocolHelper.CheckSum(this);
        }

        public byte[] GetWeeklyAccessRightBytes()
        {            
            return StructArrayConvert.StructToBytes(this);
        }

        public byte[] GetEncryptedAccessRightBytes(byte[] AESKey)
        {
            byte[] rowBytes = GetWeeklyAccessRightBytes();
            byte[] rtnBytes = ProtocolHelper.AESEncrypt(rowBytes, AESKey);
            return rtnBytes;
        }
    }
}
