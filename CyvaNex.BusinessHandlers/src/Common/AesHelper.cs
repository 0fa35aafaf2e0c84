using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace CyvaNex.BusinessHandlers.Common
{
    /// <summary>
    /// Encrypts PINs and passwords the way they are stored, so a clear PIN can be compared with
    /// the stored one. The key is the "AesKey" app setting (16, 24 or 32 characters).
    /// </summary>
    public static class AesHelper
    {
        /// <summary>
        /// AES in ECB mode with PKCS7 padding, as Base64. There is no IV, so the same text always
        /// gives the same result.
        /// </summary>
        public static string AesEncrypt(string plainText)
        {
            byte[] key = Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["AesKey"]);
            byte[] source = Encoding.UTF8.GetBytes(plainText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(source, 0, source.Length));
                }
            }
        }
    }
}
