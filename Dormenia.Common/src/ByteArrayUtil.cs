/*
 * Byte-array helpers: Locate finds every start index of a pattern, XorBytes and ValidateChecksum
 * build and check a trailing one-byte additive checksum, and two wrappers run AesLib.Aes at
 * 128-bit key size. Main demonstrates Locate and the checksum pair on fixed arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dormenia.Common
{
    public static class ByteArrayUtil
    {
        /// <summary>
        /// Shared zero-length result, returned whenever nothing is found or the inputs are empty,
        /// so Locate never returns null.
        /// </summary>
        private static readonly int[] Empty = new int[0];

        public static int[] Locate(this byte[] self, byte[] candidate)
        {
            if (IsEmptyLocate(self, candidate))
                return Empty;

            List<int> list = new List<int>();

            // Every index is tested, so overlapping matches are all reported; IsMatch rejects
            // starts too close to the end for the pattern to fit.
            for (int i = 0; i < self.Length; i++)
            {
                if (!IsMatch(self, i, candidate))
                    continue;

                list.Add(i);
            }

            return list.Count == 0 ? Empty : list.ToArray();
        }

        static bool IsMatch(byte[] array, int position, byte[] candidate)
        {
            if (candidate.Length > (array.Length - position))
                return false;

            for (int i = 0; i < candidate.Length; i++)
                if (array[position + i] != candidate[i])
                    return false;

            return true;
        }

        /// <summary>
        /// True when either array is null or empty or the pattern is longer than the source; Locate
        /// then returns Empty without scanning.
        /// </summary>
        static bool IsEmptyLocate(byte[] array, byte[] candidate)
        {
            return array == null
                || candidate == null
                || array.Length == 0
                || candidate.Length == 0
                || candidate.Length > array.Length;
        }

        /// <summary>
        /// Calculate the byte sum of a range
        /// </summary>
        /// <param name="src">Target source</param>
        /// <param name="startIndex">starting index</param>
        /// <param name="length">lenght of calculation</param>
        /// <returns></returns>
        public static byte XorBytes(byte[] src, int startIndex, int length)
        {
            // Throws when src is null or empty or when startIndex + length runs past the end.
            if (src == null || src.Length == 0 || startIndex + length > src.Length)
                throw new System.ArgumentException("Invalid argument in XorBytes.");

            byte sum = 0;
            for (int i = 0; i < length; i++)
            {
                // Despite the name this adds bytes; in the default unchecked context byte += wraps
                // modulo 256, e.g. 200 + 100 gives 44.
                sum += src[i + startIndex];
            }

            return sum;
        }

        /// <summary>
        /// Validate checksum of Source
        /// </summary>
        /// <param name="src">Target source for validation</param>
        public static bool ValidateChecksum(byte[] src)
        {
            if (src == null || src.Length == 0)
                throw new System.ArgumentException("Invalid argument in ValidateChecksum.");

            // Sums every byte but the last and compares the sum with the last byte; a one-byte
            // array sums nothing, so it validates only when that byte is 0.
            byte retXor = XorBytes(src, 0, src.Length - 1);

            if (src[src.Length - 1] == retXor)
                return true;
            else
                return false;
        }

        #region AES

        public static byte[] AESEncrypt(byte[] source, byte[] AESKey16)
        {
            byte[] encryptBlock = null;
            // A new AesLib.Aes is built on each call with the 128-bit key size and the given key;
            // the block written to the out parameter is returned.
            AesLib.Aes aesObj = new AesLib.Aes(AesLib.Aes.KeySize.Aes128, AESKey16);
            int encryptarrayReturn = aesObj.CipherBlock(source, out encryptBlock);

            return encryptBlock;
        }

        public static byte[] AESDecrypt(byte[] source, byte[] AESKey16)
        {
            byte[] decryptBlock = null;
            // Same setup as AESEncrypt, running InvCipherBlock to reverse it.
            AesLib.Aes aesObj = new AesLib.Aes(AesLib.Aes.KeySize.Aes128, AESKey16);
            int decryptarrayReturn = aesObj.InvCipherBlock(source, out decryptBlock);

            return decryptBlock;
        }

        #endregion

        static void Main()
        {
            // Locate matching sequences, kind of like IndexOf() for byte arrays
            byte[] source = new byte[] {
                0x17, 0x24, 0x2B, 0x4C, 0x7D, 0x38, 0x22, 0xEA,
                0x0C, 0x03, 0x05, 0x4C, 0x08, 0x00, 0x06, 0x7D,
                0xEA, 0x38, 0xD3, 0x7A, 0x16, 0x04, 0x07, 0x59,
                0x4C, 0x40, 0x0C, 0x03, 0x05, 0x4C, 0x08, 0x00,
                0x06, 0x7D };

            byte[] target = new byte[] {
                0x0C, 0x03, 0x05, 0x4C, 0x08, 0x00, 0x06, 0x7D };

            // The 8-byte target occurs at indices 8 and 26 of the 34-byte source, so this prints 8
            // then 26.
            foreach (int index in source.Locate(target))
                Console.WriteLine(index);

            // Checksum Util
            byte[] chksourc = new byte[] {
                0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x00 };

            byte xor = ByteArrayUtil.XorBytes(chksourc, 0, 7);
            Console.WriteLine("xor=" + xor);

            // 1+2+…+7 is 28, so XorBytes returns 28; storing it in the last slot makes
            // ValidateChecksum print True.
            chksourc[7] = xor;
            bool retValidate = ByteArrayUtil.ValidateChecksum(chksourc);
            Console.WriteLine("ValidateChecksum result=" + retValidate);
        }
    }
}
