using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// The encoder's 16-byte answer to its own commands: pack number, command, length, 12 content
    /// bytes ("ACK" first) and a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct CommonCommand16BytesStructure
    {
        public byte PackNo;
        public byte CMD;
        public byte PLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Content;
        public byte CheckSum;
    }

    /// <summary>
    /// The 32-byte frame: pack number, command, length, 4 reserved bytes, 16 content bytes at offset
    /// 7, 8 spare bytes and a checksum over the bytes before it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
    public struct CommonCommand32BytesStructure
    {
        public byte PackNo;
        public byte CMD;
        public byte PLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Content;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Saved;
        public byte CheckSum;

        /// <summary>
        /// The content is zero-padded to 16 bytes and, when asked, AES-encrypted with the given key.
        /// </summary>
        public void Initialize(byte cmd, byte[] content, bool isEncrypted, byte[] AESKey)
        {
            PackNo = 0;
            CMD = cmd;
            PLen = 32;
            Reserved = new byte[4];
            Content = ProtocolHelper.PadZeroRight(content, 16);
            if (isEncrypted)
                Content = ProtocolHelper.AESEncrypt(Content, AESKey);
            Saved = new byte[8];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// The last pack of a multi-pack upload: pack number, command, length 32, up to 28 data bytes and
    /// a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
    public struct CommonCommand32BytesExtStructure
    {
        public byte PackNo;
        public byte CMD;
        public byte PLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        public byte[] Content;
        public byte CheckSum;

        public void Initialize(byte packNo, byte cmd, byte[] data)
        {
            PackNo = packNo;
            CMD = cmd;
            PLen = 32;
            Content = ProtocolHelper.PadZeroRight(data, 28);
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// The 64-byte frame of streams and long data: pack number, command, length 64, 56 content bytes,
    /// 4 spare bytes and a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 64)]
    public struct CommonCommand64BytesStructure
    {
        public byte PackNo;
        public byte CMD;
        public byte PLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public byte[] Content;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Saved;
        public byte CheckSum;

        /// <summary>
        /// When asked, the data is AES-encrypted with the given key (zero-padded to whole blocks)
        /// before it is put in the 56 content bytes.
        /// </summary>
        public void Initialize(byte packNo, byte cmd, byte[] data, bool isEncrypted, byte[] AESKey)
        {
            PackNo = packNo;
            CMD = cmd;
            PLen = 64;
            if (isEncrypted)
                data = ProtocolHelper.AESEncrypt(ProtocolHelper.PadZeroRight(data, (data.Length + 15) / 16 * 16), AESKey);
            Content = ProtocolHelper.PadZeroRight(data, 56);
            Saved = new byte[4];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// The content a user key command sends to the key: its one-byte code, spare bytes and a
    /// checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct ContentStructure
    {
        public byte Code;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte code)
        {
            Code = code;
            Saved = new byte[14];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }

    /// <summary>
    /// The content a transfer key command sends to the key: its two-character code, spare bytes and
    /// a checksum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct TransferContentStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Code;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[] Saved;
        public byte CheckSum;

        public void Initialize(byte[] code)
        {
            Code = ProtocolHelper.PadZeroRight(code, 2);
            Saved = new byte[13];
            CheckSum = ProtocolHelper.CheckSum(this);
        }
    }
}
