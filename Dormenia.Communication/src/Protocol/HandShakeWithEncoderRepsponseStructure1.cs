/*
 * Maps the 39-byte encoder handshake reply, packed with no padding, so it can be marshalled from
 * raw bytes: three header bytes, three 4-byte integers, an 8-byte AES part and a 16-byte progId.
 */
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;
using AesLib;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// Encode response after receive the started command
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 39)]
    public struct HandShakeWithEncoderRepsponseStructure1
    {
        public byte PackNo;
        public byte PLen;
        public byte CMD;
        public int PasswordType;
        public int EncoderID;
        public int RandomNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] AESPart;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] progId;
    }
}
