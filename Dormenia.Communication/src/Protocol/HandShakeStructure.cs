using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// Step 1 of the encoder handshake, sent in clear: pack number, command, length, the host's
    /// random number, spare bytes and a checksum. Byte 6, the random number's high byte, is the
    /// host's flag that it keeps program ids (StructArrayConvert sets it).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct HandShakeWithEncoderStructure1
    {
        public byte PackNo;
        public byte CMD;
        public byte PLen;
        public int RandomNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte cmd, int randomNumber)
        {
            PackNo = 0;
            CMD = cmd;
            PLen = 16;
            RandomNumber = randomNumber;
            Saved = new byte[8];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// Step 3 of the encoder handshake: the new key the encoder takes in place of its factory key,
    /// laid out as a 32-byte frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
    public struct HandShakeWithEncoderStructure3
    {
        public byte PackNo;
        public byte CMD;
        public byte PLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] NewAESKey;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte cmd, byte[] newAESKey)
        {
            PackNo = 0;
            CMD = cmd;
            PLen = 32;
            Reserved = new byte[4];
            NewAESKey = ProtocolHelper.PadZeroRight(newAESKey, 16);
            Saved = new byte[8];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// The key's answer to step 1 of the key handshake: its type (UKEY or PKEY), its id (the system
    /// name), spare bytes and a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct HandShakeWithKeyContentStructure1
    {
        public byte KeyType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] KeyID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] Saved;
        public byte CheckSum;

        /// <summary>
        /// Blank as ProtocolHelper.GetKeyInfo takes it: a user or transfer key with an id of all 00,
        /// or a transfer key with an id of all FF.
        /// </summary>
        public bool IsBlankKey
        {
            get
            {
                if (KeyID == null)
                    return false;
                bool zeroID = ProtocolHelper.IsByteArrayEqual(KeyID, new byte[5]);
                bool ffID = ProtocolHelper.IsByteArrayEqual(KeyID, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
                return ((KeyType == (byte)EnumKeyType.UKEY || KeyType == (byte)EnumKeyType.PKEY) && zeroID)
                    || (KeyType == (byte)EnumKeyType.PKEY && ffID);
            }
        }
    }
}
