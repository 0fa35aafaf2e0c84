// Stand-in for the outside AES library the code names (AesLib.Aes): the AES block cipher over
// System.Security.Cryptography, written from its callers (001 ByteArrayUtil, 002 ProtocolHelper and
// UsbReferenceDevice). Each 16-byte block is ciphered on its own (ECB); a short last block is
// zero-padded.
using System;
using System.Security.Cryptography;

namespace AesLib
{
    public class Aes
    {
        /// <summary>
        /// Key size; the key given to the constructor is cut or zero-padded to it.
        /// </summary>
        public enum KeySize { Aes128 = 16, Aes256 = 32 }

        private readonly byte[] key;

        public Aes(KeySize keySize, byte[] keyBytes)
        {
            key = new byte[(int)keySize];
            Array.Copy(keyBytes, key, Math.Min(keyBytes.Length, key.Length));
        }

        /// <summary>
        /// Encrypts input into output; returns 0.
        /// </summary>
        public int CipherBlock(byte[] input, out byte[] output)
        {
            using (ICryptoTransform transform = Create().CreateEncryptor())
            {
                output = transform.TransformFinalBlock(input, 0, input.Length);
            }
            return 0;
        }

        /// <summary>
        /// Decrypts input into output; returns 0.
        /// </summary>
        public int InvCipherBlock(byte[] input, out byte[] output)
        {
            using (ICryptoTransform transform = Create().CreateDecryptor())
            {
                output = transform.TransformFinalBlock(input, 0, input.Length);
            }
            return 0;
        }

        private SymmetricAlgorithm Create()
        {
            SymmetricAlgorithm aes = new RijndaelManaged();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;
            aes.KeySize = key.Length * 8;
            aes.Key = key;
            return aes;
        }
    }
}
