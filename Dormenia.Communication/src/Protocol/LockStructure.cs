using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// A lock as a transfer key takes it: its system name (3) and code (16), its lock group's name (3)
    /// and code (16), and its database id.
    /// </summary>
    public struct LockStructure
    {
        public byte[] LockSysName;
        public byte[] LockSysCode;
        public byte[] LockGroupSysName;
        public byte[] LockGroupSysCode;
        public int LockId;

        public void Initialize(byte[] lockSysName, byte[] lockSysCode, byte[] lockGroupSysName, byte[] lockGroupSysCode)
        {
            LockSysName = lockSysName;
            LockSysCode = lockSysCode;
            LockGroupSysName = lockGroupSysName;
            LockGroupSysCode = lockGroupSysCode;
        }

        public void InitializeIncludeId(byte[] lockSysName, byte[] lockSysCode, byte[] lockGroupSysName, byte[] lockGroupSysCode, int lockId)
        {
            Initialize(lockSysName, lockSysCode, lockGroupSysName, lockGroupSysCode);
            LockId = lockId;
        }
    }

    /// <summary>
    /// One lock's blacklist as it is uploaded to a transfer key: the lock's system name, up to 100 key
    /// system names of 5 bytes, 8 spare bytes and a checksum; 512 bytes, a whole number of AES blocks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512)]
    public struct BlackListStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LockSysName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500)]
        public byte[] KeySysNameList;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte[] lockSysName, byte[] keySysNameList)
        {
            LockSysName = ProtocolHelper.PadZeroRight(lockSysName, 3);
            KeySysNameList = ProtocolHelper.PadZeroRight(keySysNameList, 500);
            Saved = new byte[8];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// A transfer key's counters as the key answers them: locks to initialize, locks to delete,
    /// blacklisted locks, lock log sets and events, a flag set once the key is initialized, spare
    /// bytes and a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct TransferKeyStatusStructrue
    {
        public ushort InitLocksNumber;
        public ushort DelLocksNumber;
        public ushort BlackListNumber;
        public ushort LogNumber;
        public ushort EventNumber;
        public byte InitializedFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Saved;
        public byte CheckSum;

        public bool IsInitialized()
        {
            return InitializedFlag == 0x01;
        }

        public bool IsTransKeyEmpty()
        {
            return InitLocksNumber == 0 && DelLocksNumber == 0 && BlackListNumber == 0 && LogNumber == 0 && EventNumber == 0;
        }
    }
}
