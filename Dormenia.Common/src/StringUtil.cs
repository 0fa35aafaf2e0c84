/*
 * Static string helpers for hex conversion and checks, plus input validation. The hex helpers
 * convert between hex text and bytes, test characters, clean up hex text and build a 16-byte block
 * ending in an XOR checksum. The validators check latitude, longitude and double values under
 * invariant culture, password complexity and digit-only text. XorBytes builds on stringToByteArray
 * and formatHex on isHex. IsLatitude and IsLongitude call IsDouble before parsing. Nothing is
 * stored between calls.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Dormenia.Common
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public class StringUtil
    {
        ///<summary> 
        /// 把字符串转成Byte数组 
        ///</summary> 
        public static byte[] stringToByteArray(string hex)
        {
            int len = hex.Length;
            // An odd length rounds up and the appended "0" pads the last nibble: "abc" becomes
            // "abc0", giving {0xAB, 0xC0}. For even "abcd" the extra "0" lies past len and is
            // never read, giving {0xAB, 0xCD}.
            if (len % 2 > 0) len++;
            hex += "0";
            byte[] hexByte = new byte[len / 2];
            for (int i = 0; i < len; i += 2)
                hexByte[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return hexByte;
        }

        ///<summary> 
        /// 把Byte数组转成十六进制字符串 
        ///</summary> 
        public static string byteArrayToHexString(byte[] bytes)
        {
            // BitConverter writes uppercase pairs joined by dashes, such as "01-AB-FF", which the
            // Replace turns into "01ABFF".
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public static string byteArrayToHexString(byte[] bytes, int startIndex, int length)
        {
            // Only length bytes starting at startIndex are formatted, and a range outside the
            // array throws.
            return BitConverter.ToString(bytes, startIndex, length).Replace("-", "");
        }

        /// <summary>
        /// 判断该字符是否为十六进制数(0~9,a~f,A~F)
        /// </summary>
        public static bool isHex(char current_char)
        {
            // Only ASCII ranges count, so fullwidth digits or letters return false.
            if (((current_char >= '0') && (current_char <= '9'))
                || ((current_char >= 'a') && (current_char <= 'f'))
                || ((current_char >= 'A') && (current_char <= 'F')))
            {
                return true;

            }
            return false;
        }

        /// <summary>
        /// 判断该字符是否为数字
        /// </summary>
        public static bool isNumber(char current_char)
        {
            if ((current_char >= '0') && (current_char <= '9'))
            {
                return true;

            }
            return false;
        }

        /// <summary>
        /// 过滤掉字符串中非十六进制的字符，若字符串长度不为偶数则在尾部补0
        /// </summary>
        public static string formatHex(string hexText)
        {
            string tempStr = "";
            for (int i = 0; i < hexText.Length; i++)
            {
                if (isHex(hexText[i]))
                {
                    // Hex characters are kept in order and everything else is dropped: "1A:2B:3"
                    // becomes "1A2B3", which is then padded to "1A2B30".
                    tempStr += hexText[i];
                }
            }
            if ((tempStr.Length % 2) > 0)
                tempStr += "0";
            return tempStr;
        }

        /// <summary>
        /// 将15字节的十六进制串转成16字节数组，末字节为前15字节的异或校验和
        /// </summary>
        /// <param name="hex16">15字节的十六进制串</param>
        public static byte[] XorBytes(string hex16)
        {
            byte[] returnByte = new Byte[16];
            byte[] byte1 = stringToByteArray(hex16);
            // The input must decode to exactly 15 bytes, which means 29 or 30 hex characters,
            // since an odd length is padded.
            if (byte1.Length != 15)
                throw new Exception("XorBytes: input parameter error.");

            byte btCheckSum = 0x00;
            for (int i = 0; i < byte1.Length; i++)
            {
                // For example, bytes 0x01, 0x02 and 0x03 with the rest zero give 0x01^0x02^0x03 =
                // 0x00 in the last byte.
                btCheckSum ^= byte1[i];
                returnByte[i] = byte1[i];
            }

            returnByte[15] = btCheckSum;
            return returnByte;
        }


        /// <summary>
        /// 检查的字符串是不是纬度(是否为数字，且在-90到90之间)
        /// </summary> 
        /// <param name="numberStr">需要判断的字符窜</param> 
        /// <param name="isAllowNull">是否允许为空</param> 
        /// <returns>true:格式正确；false:格式不正确</returns> 
        public static bool IsLatitude(string numberStr, bool isAllowNull = false)
        {
            bool bol = IsDouble(numberStr, isAllowNull);
            if (!bol)
            {
                return false;
            }
            double dblNum = double.Parse(numberStr.Trim(), NumberFormatInfo.InvariantInfo);
            // The bounds are inclusive: "90" and "-90" pass, while "90.1" fails.
            if (dblNum > 90 || dblNum < -90)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查的字符串是不是经度(是否为数字，且在-180到180之间)
        /// </summary> 
        /// <param name="numberStr">需要判断的字符窜</param> 
        /// <param name="isAllowNull">是否允许为空</param> 
        /// <returns>true:格式正确；false:格式不正确</returns> 
        public static bool IsLongitude(string numberStr, bool isAllowNull = false)
        {
            bool bol = IsDouble(numberStr, isAllowNull);
            if (!bol)
            {
                return false;
            }
            double dblNum = double.Parse(numberStr.Trim(), NumberFormatInfo.InvariantInfo);
            // The bounds are inclusive here as well: "180" and "-180" pass, while "-180.5" fails.
            if (dblNum > 180 || dblNum < -180)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// 判断该字符串是否为 double
        /// </summary>
        /// <param name="numberStr">检测的字符串</param>
        /// <param name="isAllowNull">是否允许为空</param>
        public static bool IsDouble(string numberStr, bool isAllowNull = false)
        {
            // Null or empty is decided by isAllowNull alone. Whitespace-only text is not empty
            // here, so it is trimmed, fails to parse and returns false.
            if (string.IsNullOrEmpty(numberStr))
            {
                if (isAllowNull)
                {
                    return true;
                }

                return false;
            }
            bool bol = false;
            try
            {
                // InvariantInfo fixes '.' as the decimal separator whatever the system culture, so
                // "12.5" parses on any machine.
                double.Parse(numberStr.Trim(), NumberFormatInfo.InvariantInfo);
                bol = true;
            }
            catch
            {
                bol = false;
            }
            return bol;
        }

        /// <summary> 
        /// 检查密码是否符合规则(大小写字母和数字的组合，可以使用特殊字符)
        /// </summary> 
        /// <param name="password">需要判断的密码</param> 
        /// <returns>true:密码格式正确；false:密码格式不正确</returns> 
        public static bool CheckPasswordComplexity(string password)
        {

            // The lookaheads require a digit, a lowercase letter, an uppercase letter, and a
            // character outside a-z, A-Z and 0-9 that follows a run of printable ASCII. At least
            // seven characters must follow, and the trailing space in the pattern is ignored under
            // IgnorePatternWhitespace. "Abc123!" matches, while "Abc1234" fails for lack of a
            // special character.
            Regex reg = new Regex("(?=.*[0-9])(?=.*[a-z])(?=.*[A-Z])(?=([\\x21-\\x7e]+)[^a-zA-Z0-9]).{7,30} ", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            return reg.IsMatch(password);
        }


        /// <summary> 
        /// 检查的字符串是不是十进制数字
        /// </summary> 
        /// <param name="number">需要判断的字符窜</param> 
        /// <returns>true:是数字；false:不是数字</returns> 
        public static bool CheckIsNumber(string number)
        {
            // At least one digit is needed, so an empty string fails, and signs or decimal points
            // such as "+5" or "1.0" fail too.
            Regex reg = new Regex(@"^\d+$");
            return reg.IsMatch(number);
        }
    }
}
