/*
 * Builds, parses and checks the byte frames exchanged with a lock and its keys. Outgoing data is
 * shaped with the byte helpers: zero padding, AES-128 single-block encryption, packed date/time
 * fields and handshake parts. Incoming frames go through ParseCommandResponse, which maps the
 * bytes onto a structure and hands it to CheckResponseValidation. That check compares the returned
 * command code with the sent code plus one and, depending on the command, reads an ACK/NAC marker,
 * a checksum or an AES echo of the request. GetKeyInfo decrypts a key handshake first with an
 * empty password and then with the system password. All members are static and keep no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Dormenia.Common.Enums;
using Dormenia.Common;
using Dormenia.Communication.Protocol;
using AesLib;

namespace Dormenia.Communication
{
    /// <summary>
    /// Every member is static, so callers use the class directly and no instance state is shared or
    /// needs setting up.
    /// </summary>
    public class ProtocolHelper
    {
        /// <summary>
        /// errorIndex is passed by reference, but no code here writes to it.
        /// </summary>
        public static T ParseCommandResponse<T>(EnumCommandsType cmdType, byte[] request, byte[] response, Dictionary<string, object> parameters, ref bool isSuccess, ref byte errorIndex)
        {
            // Maps the raw response bytes onto the structure type T via StructArrayConvert, so T
            // must match the layout of the frame the command returns.
            T retInfo = (T)StructArrayConvert.BytesToStuct(response, typeof(T));
            // Validation exceptions are not caught here; they reach the caller already wrapped
            // with the command name by CheckResponseValidation.
            isSuccess = CheckResponseValidation(cmdType, request, retInfo, parameters);
            return retInfo;
        }

        #region validation check

        /// <summary>
        /// Returns true only when the response command code is the sent code plus one and, where
        /// read, the marker is ACK. NACKs, checksum failures and decryption mismatches throw
        /// instead of returning false. Commands up to and including Ping skip every check and
        /// return true.
        /// </summary>
        private static bool CheckResponseValidation(EnumCommandsType cmdType, byte[] request, object retrieveInfo, Dictionary<string, object> parameters)
        {
            bool retVal = true;
            byte cmd = 0x00;
            // The device answers each command with the next code up. For example, a command of
            // value 0x20 expects 0x21 in the response CMD byte.
            byte exceptedCommand = (byte)((int)cmdType + 1);
            string ackStr = string.Empty;
            try
            {
                // Any type at or below Ping skips the whole block, and retVal keeps its initial
                // true.
                if (cmdType > EnumCommandsType.EnumCommands_Protocole_Ping)
                {
                    // The battery voltage reply is a 16-byte frame whose last byte is a checksum.
                    // It returns early, so the code-matching block further down never runs for it.
                    if (cmdType == EnumCommandsType.EnumCommands_Lock_GetBatteryVol)
                    {
                        CommonCommand16BytesStructure res16 = (CommonCommand16BytesStructure)retrieveInfo;
                        cmd = res16.CMD;
                        byte[] resBytes = StructArrayConvert.StructToBytes(retrieveInfo);
                        // CheckSum adds every byte except the last, modulo 256. The result must
                        // equal the trailing byte.
                        byte checkSum = CheckSum(resBytes);
                        if (checkSum != resBytes[resBytes.Length - 1])
                        {
                            throw new Exception(string.Format("Command:{0}, check sum is error.", cmdType.ToString()));
                        }
                        // The checksum part is already known to match at this point, so the result
                        // depends only on the command code.
                        return exceptedCommand == cmd && checkSum == resBytes[resBytes.Length - 1];
                    }

                    #region Management Command get 16 bytes(except EnumCommandsType_Lock_GetBatteryVol)

                    // This range relies on the enum ordering. Every command from GetSerialNumber
                    // to GetTime is treated as a 16-byte reply whose content begins with a
                    // three-letter marker.
                    if (cmdType >= EnumCommandsType.EnumCommands_Management_GetSerialNumber
                        && cmdType <= EnumCommandsType.EnumCommands_Management_GetTime)
                    {
                        CommonCommand16BytesStructure res16 = (CommonCommand16BytesStructure)retrieveInfo;
                        cmd = res16.CMD;
                        // Reads the first three content bytes as ASCII. "NAC" throws here, and any
                        // other value is judged by the final ACK check.
                        ackStr = Encoding.ASCII.GetString(res16.Content, 0, 3);
                        if (ackStr == "NAC")
                        {
                            throw new Exception("NACK is return.");
                        }
                    }
                    #endregion

                    #region Management Command get 32 bytes
                    else if (retrieveInfo.GetType() == typeof(CommonCommand32BytesStructure))
                    {
                        // This branch is chosen by the runtime type of the parsed structure, not
                        // by command range. Any command parsed as a 32-byte frame lands here
                        // unless it matched the 16-byte range above.
                        CommonCommand32BytesStructure res16 = (CommonCommand32BytesStructure)retrieveInfo;
                        cmd = res16.CMD;
                        // check ack/nack
                        if (cmdType == EnumCommandsType.EnumCommands_Management_GetInfo
                            || cmdType == EnumCommandsType.EnumCommands_Key_ClrKey
                            || cmdType == EnumCommandsType.EnumCommands_Management_ClearBlacklist
                            || cmdType == EnumCommandsType.EnumCommands_Management_SetInfo
                            || cmdType == EnumCommandsType.EnumCommands_Management_SetTime
                            || cmdType == EnumCommandsType.EnumCommands_Management_UploadBlacklist
                            || cmdType == EnumCommandsType.EnumCommands_Key_ResumeKeyDatabase
                            || cmdType == EnumCommandsType.EnumCommands_UserKey_ClrNFCData)
                        {
                            // These commands carry an ACK/NAC marker in the first three content
                            // bytes, and the marker is judged after the branch.
                            ackStr = Encoding.ASCII.GetString(res16.Content, 0, 3);
                        }
                        else if (cmdType >= EnumCommandsType.EnumCommands_Management_GetLogCount
                            && cmdType != EnumCommandsType.EnumCommands_Management_GetFpList
                            && cmdType != EnumCommandsType.EnumCommands_Management_GetRFIDList
                            && cmdType != EnumCommandsType.EnumCommands_Management_GetUIDList
                            && cmdType != EnumCommandsType.EnumCommands_Management_DownloadBlacklist
                            && cmdType != EnumCommandsType.EnumCommands_Management_DownloadLicenseInfo)
                        {
                            // The encrypted echo check runs only when the caller supplied a
                            // "PwdKey" entry. Without it, only the command code is compared.
                            if (parameters != null && parameters.ContainsKey("PwdKey"))
                            {
                                byte[] sourceArray = new byte[16];
                                // Takes the 16 bytes starting at offset 7 of the sent request as
                                // the reference block, so the request must be at least 23 bytes
                                // long.
                                Array.Copy(request, 7, sourceArray, 0, 16);
                                
                                // A response that carries the sent block back unchanged, not
                                // encrypted, is treated as a NACK.
                                if (IsByteArrayEqual(sourceArray, res16.Content))
                                {
                                    throw new Exception("NACK is return.");
                                }

                                // The lock is expected to return the sent block encrypted under
                                // PwdKey. Decrypting it must give back the original 16 bytes.
                                byte[] resDecyptBytes = AESDecrypt(res16.Content, (byte[])parameters["PwdKey"]);
                                
                                // On a mismatch, the raw frame and a timestamp are logged before
                                // throwing, so the failure can be traced.
                                bool decryptContentValid = IsByteArrayEqual(sourceArray, resDecyptBytes);
                                if (!decryptContentValid)
                                {
                                    Logger.WriteCommand(string.Format("verify failure occurs, received bytes: {0}",
                                        ToHexString(StructArrayConvert.StructToBytes(retrieveInfo))));
                                    Logger.WriteCommand(string.Format("current date:{0}", 
                                        DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")));
                                    Logger.Write("sent encrypted content is not the same as received decrypted content. Command : " + cmdType.ToString());
                                    throw new Exception(string.Format("Command:{0}, sent encrypted content is not the same as received decrypted content.", cmdType.ToString()));
                                }
                            }
                        }

                    }
                    #endregion

                    // verify response command with excepted command code
                    Logger.WriteCommand(string.Format("\r\nCommand Type : {0}, Excepted Command Code: {1}, Fact Command Code : {2}\r\n", cmdType.ToString(), exceptedCommand, cmd));
                    // An empty ackStr means no marker was read for this command, and only the
                    // command code decides the result.
                    if (!String.IsNullOrEmpty(ackStr))
                    {
                        // ToUpper makes the marker comparison ignore case, so "ack" is accepted as
                        // well.
                        retVal = (cmd == exceptedCommand) && (ackStr.ToUpper() == "ACK");
                    }
                    else
                    {
                        retVal = (cmd == exceptedCommand);
                    }


                }

            }
            catch (Exception ex)
            {
                // Every failure, including the NACK and checksum exceptions above, is rethrown as
                // a plain Exception. Its message carries the command name and the inner message,
                // and the original exception type and stack are not kept.
                throw new Exception(string.Format("command:{0}, error, message:{1}", cmdType.ToString(), ex.Message));
            }
            // Reached with true for Ping and lower, or with the code/ACK result for every other
            // command that did not throw.
            return retVal;
        }
        #endregion

        // get key info
        public static HandShakeWithKeyContentStructure1 GetKeyInfo(byte[] recvbuf, byte[] syspwd)
        {
            // A key ID of five 0xFF bytes or five 0x00 bytes marks an unwritten key. A PKEY is
            // accepted with either form, a UKEY only with the zero form.
            byte[] blankKeyID = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, };
            byte[] emptyKeyID = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] emptyBytes = new byte[16];
            byte[] decyptedBytes = new byte[16];
            HandShakeWithKeyContentStructure1 keyInfo = new HandShakeWithKeyContentStructure1();
            try
            {
                // 判断是否是空白卡
                decyptedBytes = GetCommon32BytesDecryptedContent(EnumCommandsType.HandShakeWithKey1, recvbuf, emptyBytes);
                // This first pass uses the empty password (emptyBytes). A checksum failure from
                // GetCommon32BytesDecryptedContent also falls into the catch below, which retries
                // with syspwd.
                keyInfo = (HandShakeWithKeyContentStructure1)StructArrayConvert.BytesToStuct(decyptedBytes, typeof(HandShakeWithKeyContentStructure1));
                // Success on the empty password is accepted only as a blank key: a UKEY or PKEY
                // with an all-zero ID, or a PKEY with an all-0xFF ID. Every other decoded result
                // throws on purpose to force the system-password pass.
                if (((keyInfo.KeyType == (byte)EnumKeyType.UKEY
                    || keyInfo.KeyType == (byte)EnumKeyType.PKEY) &&
                    ProtocolHelper.IsByteArrayEqual(keyInfo.KeyID, emptyKeyID))
                    || (keyInfo.KeyType == (byte)EnumKeyType.PKEY &&
                    ProtocolHelper.IsByteArrayEqual(keyInfo.KeyID, blankKeyID)))
                {
                    return keyInfo;
                }
                else
                {
                    // The three exceptions below differ only in what they log. Each one ends in
                    // the bare catch and the second decryption.
                    if (keyInfo.KeyType != (byte)EnumKeyType.UKEY
                        && keyInfo.KeyType != (byte)EnumKeyType.PKEY)
                    {
                        if (!ProtocolHelper.IsByteArrayEqual(keyInfo.KeyID, emptyKeyID)
                            && !ProtocolHelper.IsByteArrayEqual(keyInfo.KeyID, blankKeyID))
                        {
                            Logger.WriteCommand("Not a blank key, but got correct checksum using empty password to decrypt. " +
                                "use system password to decrypted again.");
                            throw new Exception("Not a blank key, but got correct checksum using empty password to decrypt. " +
                                "use system password to decrypted again.");
                        }
                        else
                        {
                            Logger.WriteCommand("Got the correct checksum and empty key id using empty password to decrypt, " +
                                "but the key type is wrong. use system password to decrypted again.");
                            throw new Exception("Got the correct checksum and empty key id using empty password to decrypt, " +
                                "but the key type is wrong. use system password to decrypted again.");
                        }
                    }
                    else
                    {
                        Logger.WriteCommand("Got the correct key type and check sum using empty password to decrypt, " +
                            "but the key id is not empty. use system password to decrypted again.");
                        throw new Exception("Got the correct key type and check sum using empty password to decrypt, " +
                            "but the key id is not empty. use system password to decrypted again.");
                    }
                }
            }
            catch 
            {
                // 使用系统密码解密
                
                try
                {
                    // The second pass decrypts the same 32-byte frame with the system password. A
                    // valid checksum alone is not enough: the key type must still be UKEY or PKEY.
                    decyptedBytes = GetCommon32BytesDecryptedContent(EnumCommandsType.HandShakeWithKey1, recvbuf, syspwd);
                    keyInfo = (HandShakeWithKeyContentStructure1)StructArrayConvert.BytesToStuct(decyptedBytes, typeof(HandShakeWithKeyContentStructure1));
                    // A wrong key type here throws "Wrong key type." The catch below turns that
                    // into "Can't be known key.", not WRONGKEY.
                    if (keyInfo.KeyType != (byte)EnumKeyType.UKEY &&
                        keyInfo.KeyType != (byte)EnumKeyType.PKEY)
                    {
                        Logger.WriteCommand("Wrong key type.");
                        throw new Exception("Wrong key type.");
                    }
                }
                catch (Exception ex)
                {
                    // This matches the exact message text thrown by
                    // GetCommon32BytesDecryptedContent. Changing that text would stop checksum
                    // failures from being reported as WRONGKEY.
                    if (ex.Message == "The checksum validation of response is wrong")
                    {
                        // A checksum failure under both passwords gives a default structure with
                        // only KeyType set to WRONGKEY, and no exception.
                        keyInfo = new HandShakeWithKeyContentStructure1();
                        keyInfo.KeyType = (byte)EnumKeyType.WRONGKEY;
                    }
                    else
                    {
                        throw new Exception("Can't be known key.");
                    }
                }
            }
            return keyInfo;
        }

        // get AES decrypted content
        public static byte[] GetCommon32BytesDecryptedContent(EnumCommandsType cmdType, byte[] recvbuf, byte[] aeskey)
        {
            // Returns the 16 decrypted content bytes. Their last byte must equal the modulo-256
            // sum of the first 15.
            byte[] result = new byte[16];
            // Only a frame of exactly 32 bytes is accepted. Shorter frames also throw, despite the
            // wording of the message.
            if (recvbuf.Length == 32)
            {
                CommonCommand32BytesStructure res32 = (CommonCommand32BytesStructure)StructArrayConvert.BytesToStuct(recvbuf, typeof(CommonCommand32BytesStructure));
                byte[] content = res32.Content;
                result = AESDecrypt(content, aeskey);
                // Decryption with the wrong key usually breaks this sum, and that is how
                // GetKeyInfo tells the two passwords apart.
                if (result[15] != CheckSum(result))
                {
                    throw new Exception("The checksum validation of response is wrong");
                }
            }
            else
            {
                // The message text here differs from the checksum message, so GetKeyInfo reports a
                // wrong-length frame as an unknown key, not as WRONGKEY.
                throw new Exception("The length of parameter recvbuf is exceed to 32 bytes.");
            }
            return result;
        }
        #region AES encrypt/decrypt
        // AES encrypt
        public static byte[] AESEncrypt(byte[] source, byte[] AESKey16)
        {
            // A new Aes instance is built for each call with the AES-128 key size. AESKey16
            // therefore has to be a 16-byte key, and source one 16-byte block.
            byte[] destination = null;
            Aes aes = new Aes(Aes.KeySize.Aes128, AESKey16);
            aes.CipherBlock(source, out destination);
            return destination;
        }

        // AES decrypt
        public static byte[] AESDecrypt(byte[] source, byte[] AESKey16)
        {
            // This is the inverse of AESEncrypt with a fresh instance per call. It is used on
            // 16-byte response contents in the validation and handshake paths.
            byte[] destination = null;
            Aes aes = new Aes(Aes.KeySize.Aes128, AESKey16);
            aes.InvCipherBlock(source, out destination);
            return destination;
        }
        #endregion

        #region Content Bytes operator, XOR, Checksum, Hex String
        // combine bytes together
        public static byte[] CombineBytes(byte[] b1, byte[] b2)
        {
            // The bytes of b1 come first, then the bytes of b2. Neither input is changed.
            byte[] result = new byte[b1.Length + b2.Length];
            Array.Copy(b1, 0, result, 0, b1.Length);
            Array.Copy(b2, 0, result, b1.Length, b2.Length);
            return result;
        }

        // XOR Bytes
        public static byte[] XORBytes(byte[] b1, byte[] b2)
        {
            // The length check runs after the result is allocated, so unequal lengths throw before
            // any byte is XORed.
            byte[] result = new byte[b1.Length];
            if (b1.Length != b2.Length)
            {
                throw new Exception("The length of parameter b1 and parameter b2 is different.");
            }
            for (int i = 0; i < b1.Length; i++)
            {
                result[i] = (byte)(b1[i] ^ b2[i]);
            }
            return result;
        }

        // parameter is byte[] in fact.
        public static byte XOROneByte(object o)
        {
            // The last byte is left out of the XOR, in the same way CheckSum skips its trailing
            // checksum byte. For {0x01, 0x02, 0xFF} the result is 0x03.
            byte[] barray = (byte[])o;
            byte result = 0x00;
            for (int i = 0; i < barray.Length - 1; i++)
                result ^= barray[i];

            return result;
        }

        /// <summary>
        /// The object is first serialised with StructArrayConvert. The result is then the same
        /// modulo-256 sum as the byte-array overload, without the final byte.
        /// </summary>
        public static byte CheckSum(object o)
        {
            byte result = 0x00;
            byte[] bytes = StructArrayConvert.StructToBytes(o);
            // The loop stops one byte short because the last byte of a frame holds the checksum
            // itself.
            for (int i = 0; i < bytes.Length - 1; i++)
            {
                result = (byte)(result + bytes[i]);
            }
            return result;
        }

        // check sum
        public static byte CheckSum(byte[] soure)
        {
            // For example, {0x10, 0x20, 0xF0, X} sums to 0x120, which the byte cast wraps to 0x20
            // whatever X is. An empty array gives 0.
            byte result = 0x00;
            for (int i = 0; i < soure.Length - 1; i++)
            {
                result = (byte)(result + soure[i]);
            }
            return result;
        }

        // hexstring
        public static string ToHexString(byte[] bytes)
        {
            // A null input returns an empty string and does not throw.
            string retVal = string.Empty;
            if (bytes != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits followed by a space, trailing
                    // space included. {0x0A, 0xFF} gives "0A FF ".
                    sb.Append(bytes[i].ToString("X2") + " ");
                }
                retVal = sb.ToString();
            }
            return retVal;
        }

        // set the zeros to the right of source when the length and content is less then maxsize
        // not include the zeros at the end.
        public static byte[] PadZeroRight(string source, int maxSize)
        {
            // The string is ASCII-encoded first, so any non-ASCII character becomes one '?' byte
            // before padding.
            byte[] sou = Encoding.ASCII.GetBytes(source);
            return PadZeroRight(sou, maxSize);
        }

        public static byte[] PadZeroRight(byte[] source, int maxSize)
        {
            // Input longer than maxSize throws, and input of exactly maxSize is copied unchanged.
            if (source.Length > maxSize)
            {
                throw new Exception("The length of source exceed to the specific value of maxSize.");
            }
            byte[] result = new byte[maxSize];
            Array.Copy(source, 0, result, 0, source.Length);
            for (int i = source.Length; i < maxSize; i++)
            {
                result[i] = 0x00;
            }
            return result;
        }
        #endregion

        #region handshaking
        // 生成握手数据部分(AESEncrypt(HostRandomNumber1+HostRandomNumber2, PwdKey))
        public static byte[] GenerateAESPart(int randNumber1, int randNumber2, byte[] pwdKey)
        {
            // BitConverter uses the machine's byte order, so each random number adds four bytes in
            // platform-endian order.
            byte[] randByte1 = BitConverter.GetBytes(randNumber1);
            byte[] randByte2 = BitConverter.GetBytes(randNumber2);

            byte[] part1 = new byte[8];
            // part1 holds randNumber1 bytes at offsets 0 to 3 and randNumber2 bytes at offsets 4
            // to 7.
            Array.Copy(randByte1, part1, 4);
            Array.Copy(randByte2, 0, part1, 4, 4);

            // Padding to 16 bytes turns the 8 random bytes into one full AES block, with zeros in
            // the upper half.
            byte[] part1Padded = PadZeroRight(part1, 16);
            byte[] part1Encrypted = AESEncrypt(part1Padded, pwdKey);
            byte[] part1Final = new byte[8];
            // Only the first 8 of the 16 cipher bytes are sent as the handshake part.
            Array.Copy(part1Encrypted, part1Final, 8);
            return part1Final;

        }
        // 检查lock返回的握手数据部分
        public static bool CheckAESPart(int randNumber1, int randNumber2, byte[] pwdKey, byte[] aesPart)
        {
            bool retVal = true;
            // The expected part is rebuilt from the same two numbers and key. The lock's reply
            // therefore has to be exactly these 8 bytes, and any other length compares as unequal.
            byte[] origPart = GenerateAESPart(randNumber1, randNumber2, pwdKey);
            retVal = IsByteArrayEqual(origPart, aesPart);
            return retVal;
        }
        #endregion

        #region other helper functions
        // 获取随机数(4位)
        public static int GetRandomNumber()
        {
            byte[] buffer = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            // Four cryptographic random bytes are read as an unsigned integer and reduced modulo
            // 10000, giving a value from 0 to 9999.
            return (int)(BitConverter.ToUInt32(buffer, 0) % 10000);
        }


        public static byte[] GetDateTimeBytes(DateTime dt)
        {
            byte[] datetime = new byte[4];
            // Only years 2000 to 2127 fit the 7-bit year field, and any other year throws.
            int yearOffset = dt.Year - 2000;
            if (yearOffset < 0 || yearOffset > 127)
                throw new Exception("ProtocolHelper:GetDateTimeBytes(): Year is out of 2000 - 2127");

            // The 32 packed bits are the year offset in 7 bits, then month minus one in 4, day
            // minus one in 5, hour in 8 and minute in 8. Seconds are not stored.
            string year = Convert.ToString(yearOffset, 2).PadLeft(7, '0');
            int monthOffset = dt.Month - 1;
            string month = Convert.ToString(monthOffset, 2).PadLeft(4, '0');
            int dayOffset = dt.Day - 1;
            string day = Convert.ToString(dayOffset, 2).PadLeft(5, '0');
            // Hour and minute are never negative, so these guards keep the DateTime values
            // unchanged.
            int hourOffset = dt.Hour > 0 ? dt.Hour : 0;
            string hour = Convert.ToString(hourOffset, 2).PadLeft(8, '0');
            int minuteOffset = dt.Minute > 0 ? dt.Minute : 0;
            string minute = Convert.ToString(minuteOffset, 2).PadLeft(8, '0');
            string dtString = year + month + day + hour + minute;
            // The string is always 32 characters, so the loop fills all four bytes left to right.
            // A time of 14:05 puts 0x0E in byte 2 and 0x05 in byte 3.
            for (int i = 0; i < (dtString.Length / 8); i++)
            {
                int length = (dtString.Length - i * 8) > 8 ? 8 : (dtString.Length - i * 8);
                datetime[i] = Convert.ToByte(dtString.Substring(i * 8, length), 2);
            }

            return datetime;
        }

        public static DateTime GetDateTimeFromBytes(byte[] bytes)
        {
            DateTime result = DateTime.Now;
            if (bytes.Length == 4)
            {
                string dtString = string.Empty;
                for (int i = 0; i < bytes.Length; i++)
                {
                    // PadLeft keeps each byte at eight bits, so the field offsets below line up
                    // with the layout written by GetDateTimeBytes.
                    string temp = Convert.ToString(bytes[i], 2).PadLeft(8, '0');
                    dtString += temp;
                }
                int startIndex = 0;
                // The fields are read back in the same 7/4/5/8 order, and the last eight bits go
                // to the minute. Month and day are shifted back up by one.
                int year = 2000 + Convert.ToInt32(dtString.Substring(startIndex, 7), 2);
                startIndex += 7;
                int month = Convert.ToInt32(dtString.Substring(startIndex, 4), 2) + 1;
                startIndex += 4;
                int day = Convert.ToInt32(dtString.Substring(startIndex, 5), 2) + 1;
                startIndex += 5;
                int hour = Convert.ToInt32(dtString.Substring(startIndex, 8), 2);
                // An hour value of 12 only adds the raw bytes to the command log and does not
                // change the result.
                if (hour == 12)
                {
                    Logger.WriteCommand("\r\n" + ProtocolHelper.ToHexString(bytes) + "\r\n");
                }
                startIndex += 8;
                int minute = Convert.ToInt32(dtString.Substring(startIndex), 2);


                // Frames outside these bounds throw. Combinations that pass the bounds but form no
                // real date fail inside DateTime.Parse instead.
                if (year > 2000 + 128 || month > 12 || day > 31 || hour > 24 || minute > 60)
                {
                    throw new Exception("Error format of date time.");
                }
                else
                {
                    // The fields are joined as "year-month-day hour:minute" text and parsed, so a
                    // day such as 31 in a 30-day month makes Parse throw.
                    DateTime re = DateTime.Parse(string.Format("{0}-{1}-{2} {3}:{4}", year, month, day, hour, minute));
                    result = re;
                }
            }
            else
            {
                throw new Exception("The length of parameter bytes is exceed to 4.");
            }
            return result;
        }

        // 获取时间和星期的组合
        public static byte[] GetDateTimeWBytes(DateTime dt, DayOfWeek day)
        {
            byte[] datetimew = new byte[5];
            byte[] datetime = GetDateTimeBytes(dt);
            // DayOfWeek is cast straight to a byte, with Sunday as 0 and Saturday as 6, and
            // appended after the four packed date bytes.
            byte[] week = new byte[1] { (byte)day };

            datetimew = CombineBytes(datetime, week);

            return datetimew;
        }

      

        // 获取时间和星期的组合
        public static byte[] GetDateTimeWBytesForUserKey(DateTime dt, DayOfWeek day)
        {
            byte[] datetimew = new byte[6];
            byte[] datetime = GetDateTimeWBytes(dt, day);
            // Appends the seconds (0 to 59) as a sixth byte after the five bytes from
            // GetDateTimeWBytes.
            byte[] sec = new byte[1] { (byte)dt.Second};

            datetimew = CombineBytes(datetime, sec);

            return datetimew;
        }

        // 获取10分钟制的时间byte, (as: 21:30, return (21*60+30)/10)
        public static byte GetTimeByte(string time)
        {
            byte bt = 0;
            // Detects AM and PM anywhere in the text and then removes them. Text without either is
            // read as a 24-hour time.
            bool isPM = time.Contains("PM");
            bool isAM = time.Contains("AM");
            time = time.Replace("AM", "").Replace("PM", "").Trim();
            string[] components = time.Split(new char[] { ':' });
            byte hour = byte.Parse(components[0]);
            // 12-hour input is converted first. "9:30 PM" becomes hour 21 and "12:05 AM" becomes
            // hour 0.
            if (isPM && hour < 12)
                hour += 12;
            else if (isAM && hour == 12)
                hour = 0;
            byte min = byte.Parse(components[1]);

            // Minutes since midnight are divided by 10 and the rest dropped. 21:30 gives 1290/10 =
            // 129, and 23:59 gives 143, which fits in a byte.
            int su = (int)hour * 60 + (int)min;
            bt = (byte)(su / 10);
            return bt;
        }

        // Verify two byte array is equal
        public static bool IsByteArrayEqual(byte[] source, byte[] destination)
        {
            bool retVal = true;
            // Arrays of different lengths are unequal. The loop stops at the first differing byte.
            if (source.Length == destination.Length)
            {
                for (int i = 0; i < source.Length; i++)
                {
                    if (source[i] != destination[i])
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        // calc the seconds difference
        public static string CalcDurationSeconds(TimeSpan tStart, TimeSpan tEnd)
        {
            string durationSec = string.Empty;
            int sec = 0;
            // Duration makes the span positive, so swapping start and end gives the same result.
            TimeSpan ts = tEnd.Subtract(tStart).Duration();
            int hours = ts.Hours;
            int mins = ts.Minutes;
            int secs = ts.Seconds;
            int mSecs = ts.Milliseconds;
            // Only the Hours, Minutes and Seconds components of the span are combined here.
            sec = 3600 * hours + mins * 60 + secs;

            // If exist milliseconds, then return the value with milliseconds.
            if (mSecs > 0)
            {
                // Milliseconds are added as a fraction. A span of 1 minute 2.5 seconds gives 62
                // and 500, formatted as 62.5 in the current culture.
                durationSec = ((float)(sec * 1000 + mSecs) / 1000).ToString();
            }
            else
            {
                durationSec = sec.ToString();
            }
            return durationSec;
        }

        // calc the seconds difference
        public static string CalcDurationSeconds(DateTime dtStart, DateTime dtEnd)
        {
            string durationSec = string.Empty;
            // Both DateTimes are turned into tick-based TimeSpans so the TimeSpan overload can
            // compute the difference.
            TimeSpan tStart = new TimeSpan(dtStart.Ticks);
            TimeSpan tEnd = new TimeSpan(dtEnd.Ticks);
            durationSec = CalcDurationSeconds(tStart, tEnd);
            return durationSec;
        }


        #endregion
    }
}
