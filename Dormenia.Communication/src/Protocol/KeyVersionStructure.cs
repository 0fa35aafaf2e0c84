/*
 * Lays out the 16-byte key version reply as 15 version bytes followed by one checksum byte, with
 * no padding.
 */
using System;
using System.Runtime.InteropServices;
using Dormenia.Common;
using Dormenia.Common.Enums;
using AesLib;

namespace Dormenia.Communication.Protocol
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
    public struct KeyVersionStructure
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        public byte[] Version;
        public byte CheckSum;
    }
}
