using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Dormenia.Communication.Protocol;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.DataAccess;
using Dormenia.Common.Enums;
using System.Threading;

namespace Dormenia.Communication
{
    public class ACEncoderBridge
    {
        public delegate void CommandEventHandler(object sender, CommandEventArgs e);
        public event CommandEventHandler OnSendCommandToEncoder;

        public delegate void ResponseEventHandler(object sender, ResponseEventArgs e);
        public event ResponseEventHandler OnReceivedFromEncoder;

        private usbReferenceDevice theReferenceUsbDevice;
        private CommandParameterManager parameterManager;
        private CommandDBEnginee DBEnginee;

        private byte[] sendbuf;
        private byte[] recvbuf;
        private byte[] aeskey;
        private byte[] aespart;

        private bool issuccess = false;

        private byte[] defaultROFD;
        private byte[] encoderNewKey;
        private byte[] encoderDynamicKey;
        private KeyInformation keyInfo = new KeyInformation();
        private KeyInformation lastKeyInfo = new KeyInformation();
        private ProgrammerInformation encoderInfo;
        private byte[] syspwd;
        List<KeyInformation> keyList;

        #region private methods
        public ACEncoderBridge()
        {
            InitializeParameters();
        }

        /// <summary>
        /// Buffer sizes are starting values only. Each send replaces them with the size of the
        /// expected frame.
        /// </summary>
        private void InitializeParameters()
        {
            sendbuf = new byte[8];
            recvbuf = new byte[16];
            aespart = new byte[8];
            parameterManager = new CommandParameterManager();
            DBEnginee = new CommandDBEnginee();
            defaultROFD = parameterManager.DefaultROFD;
            encoderNewKey = parameterManager.EncoderNewKey;
            aeskey = parameterManager.AESKey;
            syspwd = parameterManager.SysPwd;
            keyList = new List<KeyInformation>();
            keyInfo = new KeyInformation();
            lastKeyInfo = new KeyInformation();
            issuccess = false;
        }
        #endregion

        #region public properties
        public usbReferenceDevice ReferenceUsbDevice
        {
            get
            {
                return theReferenceUsbDevice;
            }
            set
            {
                theReferenceUsbDevice = value;
            }
        }

        public KeyInformation CurrentKeyInfo
        {
            get
            {
                return keyInfo;
            }
            set
            {
                keyInfo=value;
            }
        }

        /// <summary>
        /// The getter blocks the calling thread. While the password's hex form is sixteen zero
        /// bytes, it reloads from the database once a second, and it throws after about 60 s.
        /// </summary>
        public byte[] SystemPassword
        {
            get
            {
                int wait = 0;
                int timeout = 60000;
                while (ProtocolHelper.ToHexString(syspwd).Trim() == "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00")
                {
                    CommandDBEnginee tempDBEnginee = new CommandDBEnginee();
                    syspwd = tempDBEnginee.GetSystemPasswordNew();
                    if (ProtocolHelper.ToHexString(syspwd) != "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00")
                        break;
                    Thread.Sleep(1000);
                    wait=wait+1000;
                    if (wait > timeout)
                    {
                        throw new System.Exception("System password is empty, failed to get system password again.");
                    }
                }
                return syspwd;
            }
        }
        #endregion

        #region public methods:key commands
        
        /// <summary>
        /// Connect to authorized encoder
        /// </summary>
        /// <returns></returns>
        public bool ConnectToEncoder()
        {
            issuccess = false;
            string exVersion = "";
            bool isExist = false;
            EncoderManager encoderManager = new EncoderManager();
            HandShakeWithEncoderRepsponseStructure1 responseStruct1;
            responseStruct1 = default(HandShakeWithEncoderRepsponseStructure1);
            responseStruct1 = SendCommandToEncoder<HandShakeWithEncoderRepsponseStructure1>(EnumCommandsType.HandShakeWithEncoder1, ref sendbuf, ref recvbuf, ref issuccess);
            long progId = 0;
            int verifyRandomNumber;
            byte[] localKey;
            bool verified;
            if (issuccess)
            {
                // The random number is read back from the frame that was actually sent, so
                // verification uses the exact value the encoder saw.
                verifyRandomNumber = ((HandShakeWithEncoderStructure1)(StructArrayConvert.BytesToStuct(sendbuf, typeof(HandShakeWithEncoderStructure1)))).RandomNumber;

                //Select different password decryption for new password encoder and old password encoder
                localKey = responseStruct1.PasswordType == 0 ? defaultROFD : encoderNewKey;
                
                verified = ProtocolHelper.CheckAESPart(verifyRandomNumber, responseStruct1.RandomNumber, localKey, responseStruct1.AESPart);
                // -1000 is used as an internal marker meaning "send no program id", not as a real
                // id.
                if (verified) progId = -1000;
            }
            int ff_count = 0;
            byte[] progIdBytes = responseStruct1.progId;
            int zero_count = 0;
                
            foreach(byte progIdByte in progIdBytes)
            {
                if(progIdByte == 0xff)
                {
                    ff_count++;
                }
            }

            if(progId != -1000)
            {
                foreach (byte progIdByte in progIdBytes)
                {
                    if (progIdByte == 0x00)
                    {
                        zero_count++;
                    }
                }
            }
            // An id made entirely of 0x00 bytes is treated like a verified connection and also
            // gets the -1000 marker. When verification has already succeeded, zero_count stays 0,
            // so this test cannot fire then.
            if(zero_count == progIdBytes.Length)
            {
                progId = -1000;
            }
            
            // An id made entirely of 0xFF bytes is treated as absent. It becomes 0 and is
            // regenerated below.
            if (ff_count == progIdBytes.Length)
            {
                progId = 0;
            }
            else if (progId != -1000)
            {
                // Otherwise the id bytes must be ASCII decimal digits. Convert.ToInt64 throws on
                // anything else, including on trailing characters.
                Encoding enc = Encoding.ASCII;
                char[] ch = new char[enc.GetCharCount(progIdBytes, 0, progIdBytes.Length)];
                enc.GetChars(progIdBytes, 0, progIdBytes.Length, ch, 0);
                string strProgId = new string(ch);
                progId =Convert.ToInt64(strProgId);
            }
            // A missing id, or -1, gets a fresh generated id. An id the database does not know is
            // also replaced, so only known ids are kept.
            if (progId == -1 || progId == 0)
            {
                progId = generateProgId();
            }
            else if (progId != -1000)
            {
                isExist = encoderManager.CheckIfExistingProg(progId);
                Logger.WriteCommand("Received ProgID : " + progId);
                Logger.WriteCommand("ProgId Exists :" + isExist);
                if (!isExist)
                    progId = generateProgId();
            }

            if (issuccess)
            {
                encoderInfo = new UsbProgrammerInformation(responseStruct1.EncoderID);
                // Byte 6 of the first handshake frame is cleared, then set to 1 only for the -1000
                // case. The random number is re-read afterwards because the check below must match
                // this modified frame.
                if (sendbuf[6] == 1)
                {
                    sendbuf[6] = 0;
                }
                if (progId == -1000)
                {
                    sendbuf[6] = 0x01;
                }
                verifyRandomNumber = ((HandShakeWithEncoderStructure1)(StructArrayConvert.BytesToStuct(sendbuf, typeof(HandShakeWithEncoderStructure1)))).RandomNumber;

                //Select different password decryption for new password encoder and old password encoder
                localKey = responseStruct1.PasswordType == 0 ? defaultROFD : encoderNewKey;
                if (ProtocolHelper.CheckAESPart(verifyRandomNumber, responseStruct1.RandomNumber, localKey, responseStruct1.AESPart))
                {
                    // aeskey must be switched before step 2, because step 2's reply is decrypted
                    // with it.
                    aeskey = localKey;
                    CommonCommand16BytesStructure respStru = SendCommandToEncoder<CommonCommand16BytesStructure>(EnumCommandsType.HandShakeWithEncoder2, ref sendbuf, ref recvbuf, ref issuccess, progId);
                    if (issuccess)
                    {
                        //if the encoder is default password, digital key should update the password
                        if (responseStruct1.PasswordType == 0)
                        {
                            CommonCommand16BytesStructure respStruct3 = SendCommandToEncoder<CommonCommand16BytesStructure>(EnumCommandsType.HandShakeWithEncoder3, ref sendbuf, ref recvbuf, ref issuccess);
                            aeskey = ((HandShakeWithEncoderStructure3)(StructArrayConvert.BytesToStuct(sendbuf, typeof(HandShakeWithEncoderStructure3)))).NewAESKey;
                        }

                        if (issuccess)
                        {
                                CommonCommand16BytesStructure respFivestruct = SendCommandToEncoder<CommonCommand16BytesStructure>(EnumCommandsType.HandShakeWithEncoder5, ref sendbuf, ref recvbuf, ref issuccess);
                                if (issuccess)
                                {
                                    // The step-5 frame content becomes the session key. It is also
                                    // kept as encoderDynamicKey for the LED command.
                                    aeskey = ((CommonCommand32BytesStructure)(StructArrayConvert.BytesToStuct(sendbuf, typeof(CommonCommand32BytesStructure)))).Content;
                                    encoderDynamicKey = aeskey;
                                    CommonCommand16BytesStructure respSixStruct = SendCommandToEncoder<CommonCommand16BytesStructure>(EnumCommandsType.HandShakeWithEncoder6, ref sendbuf, ref recvbuf, ref issuccess);
                                    if (issuccess)
                                    {

                                        // The firmware version is taken from reply bytes 10 to 13.
                                        // Four zero bytes are recorded as "00000000" rather than
                                        // decoded.
                                        byte[] firmversion = new byte[4];
                                        firmversion[0] = recvbuf[10];
                                        firmversion[1] = recvbuf[11];
                                        firmversion[2] = recvbuf[12];
                                        firmversion[3] = recvbuf[13];
                                        if (firmversion[0] == 0x00 && firmversion[1] == 0x00 && firmversion[2] == 0x00 && firmversion[3] == 0x00)
                                        {
                                            exVersion = "00000000";
                                        }
                                        else
                                        {
                                            exVersion = GetProgrammerFirmVersion(firmversion);
                                        }
                                        encoderInfo.ProgrammerVersion = exVersion;
                                    }
                                }
                        }
                    }
                }
                else
                {
                    issuccess = false;
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.HandShakeWithEncoder1, false, EnumResponseError.Success, "fail to connect to encoder, because aes part verification failed."));
                    }
                }
            }

            // Database updates and Login.ProgId only happen on full success. A failed connect
            // leaves the stored program id unchanged.
            if (issuccess)
            {
                // The version is stored only when step 6 produced one. It stays empty if the
                // handshake stopped before that step.
                if (exVersion != "")
                {
                    encoderManager.UpdateProgrammerVersion(encoderInfo, progId);
                }

                encoderManager.UpdateDeviceOnlineOfflineStatus(encoderInfo.ProgrammerType, EnumDeviceStatus.Online, encoderInfo, null, progId);

                encoderManager.WriteUpdateProgId(progId);
                Login.ProgId = progId;
            }

            return issuccess;
        }

        //Depending on the bytes that we received from the encoder we need to convert them correctly to get the encoder firm version
        private string GetProgrammerFirmVersion(byte[] firmversion)
        {
            string sReturn = string.Empty;
            foreach (byte version in firmversion)
            {
                string strFirmVersion = Convert.ToString(version, 2);
                strFirmVersion = strFirmVersion.PadLeft(8, '0');
                string firstChar = strFirmVersion.Substring(0, 4);
                sReturn += (Convert.ToByte(firstChar, 2)).ToString();
                string secondChar = strFirmVersion.Substring(4, 4);
                sReturn += (Convert.ToByte(secondChar, 2)).ToString();
            }
            return sReturn;
        }

        //we need to generate the Program Id if there is no program id present. In DB or in the encoder.
        public Int64 generateProgId()
        {
            // The id is yyyyMMddHHmmss followed by a 2-digit weekday, 16 digits in all, which fits
            // in Int64. Two calls within the same second return the same value.
            DateTime xx=DateTime.Now;            
            string day=Convert.ToString(xx.Day).Length<2?"0"+Convert.ToString(xx.Day):Convert.ToString(xx.Day);
            string month = Convert.ToString(xx.Month).Length < 2 ? "0" + Convert.ToString(xx.Month) : Convert.ToString(xx.Month);
            string year=Convert.ToString(xx.Year);
            string hour = Convert.ToString(xx.Hour).Length < 2 ? "0" + Convert.ToString(xx.Hour) : Convert.ToString(xx.Hour);
            string minute = Convert.ToString(xx.Minute).Length < 2 ? "0" + Convert.ToString(xx.Minute) : Convert.ToString(xx.Minute);
            string second = Convert.ToString(xx.Second).Length < 2 ? "0" + Convert.ToString(xx.Second) : Convert.ToString(xx.Second);
            string dayOfWeek = dayOfWeekinNum(Convert.ToString(xx.DayOfWeek));
            string strProgId = year + month + day + hour + minute + second + dayOfWeek;            
            Int64 progId=Convert.ToInt64(strProgId);
            return progId;
        }

        /// <summary>
        /// DayOfWeek.ToString returns the English enum name regardless of culture, so the switch
        /// always matches. Monday is 01 and Sunday is 07. Any other input gives "00".
        /// </summary>
        public string dayOfWeekinNum(string day)
        {
            string returnedday="00";
            switch (day.ToLower())
            {
                case "monday":
                    returnedday = "01";
                    break;
                case "tuesday":
                    returnedday = "02";
                    break;
                case "wednesday":
                    returnedday = "03";
                    break;
                case "thursday":
                    returnedday = "04";
                    break;
                case "friday":
                    returnedday = "05";
                    break;
                case "saturday":
                    returnedday = "06";
                    break;
                case "sunday":
                    returnedday = "07";
                    break;
            }
            return returnedday;
        }

        public bool HandShakeWithKey()
        {
            issuccess = false;

            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.HandShakeWithKey1, ref sendbuf, ref recvbuf, ref issuccess); //receive content structure from key
            if (issuccess)
            {
                HandShakeWithKeyContentStructure1 keyContent1;
                // Reading SystemPassword can already block or throw here. The direct database
                // reload below only matters if the getter returns the zero form.
                if (ProtocolHelper.ToHexString(SystemPassword).Trim() == "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00")
                {
                    CommandDBEnginee tempDBEnginee = new CommandDBEnginee();
                    byte[] tempSysPwd = tempDBEnginee.GetSystemPasswordNew();
                    keyContent1 = ProtocolHelper.GetKeyInfo(recvbuf, tempSysPwd);
                }
                else
                    keyContent1 = ProtocolHelper.GetKeyInfo(recvbuf, SystemPassword);
                //Key is Blocked
                if (keyContent1.KeyType == 0x57)
                {
                    keyInfo.KeyType = EnumKeyType.WRONGKEY;
                    Thread.Sleep(2000);
                    return false;
                }
                parameterManager.KeyStructure = keyContent1;
                // The previous key is copied before keyInfo is overwritten, because isSameLastKey
                // compares the two.
                lastKeyInfo.Clone(keyInfo);
                KeyInformation newKeyInfo;
                if (!keyContent1.IsBlankKey)
                {
                    newKeyInfo = null;
                    // Key details are cached per session in keyList and matched on KeySysName
                    // against the key's KeyID, so the database is queried once per key.
                    newKeyInfo = SearchKeyInfoInDict(keyContent1.KeyID);
                    if (newKeyInfo == null)
                    {
                        newKeyInfo = DBEnginee.GetKeyDetailInfo(keyContent1);
                        keyList.Add(newKeyInfo);
                    }
                    keyInfo.Clone(newKeyInfo);
                    parameterManager.KeyPassword = newKeyInfo.KeySysCode;
                }
                else
                {
                    // A blank key keeps the current KeyPassword from parameterManager instead of
                    // looking it up.
                    keyInfo.Reset(keyContent1.KeyType, keyContent1.KeyID, parameterManager.KeyPassword);
                }

                CommonCommand32BytesStructure responseThreeStructure = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.HandShakeWithKey3, ref sendbuf, ref recvbuf, ref issuccess);
            }
            // On any failure the system name is cleared. This keeps isSameLastKey from matching a
            // stale key.
            if (!issuccess)
            {
                keyInfo.CleanKeySysName();
            }
            return issuccess;
        }

        public bool SetEncoderLedStatus(EnumEncoderLedStatus ledStatus, bool isLedOn = true)
        {
            issuccess = false;
            Dictionary<string, object> parameterss = new Dictionary<string, object>();
            parameterss.Add("isLedON", isLedOn ? (byte)0x01 : (byte)0x00);
            // The LED command must use the dynamic key set during ConnectToEncoder. The session
            // key is restored right after the call.
            byte[] tempKey = aeskey;
            aeskey = encoderDynamicKey;
            CommonCommand16BytesStructure responseStruct = SendCommandToEncoder<CommonCommand16BytesStructure>(EnumCommandsType.SetEncoderLedStatus, ref sendbuf, ref recvbuf, ref parameterss, ref issuccess);
            aeskey = tempKey;
            return issuccess;
        }

        /// <summary>
        /// True only when both the type and the system name match the key handled by the previous
        /// HandShakeWithKey.
        /// </summary>
        public bool isSameLastKey()
        {
            if (keyInfo.KeyType == lastKeyInfo.KeyType)
            {
                if (ProtocolHelper.IsByteArrayEqual(keyInfo.KeySysName, lastKeyInfo.KeySysName))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public bool SetTemporaryAccessRight(TemporaryAccessRightContentStructure temporaryAccessRight, int retry = 2)
        {
            Logger.Write("SetTemporaryAccessRight method");
            issuccess = false;
            // do/while with i++ < retry gives retry + 1 attempts, 3 by default. A false result
            // without an exception is also retried, and an exception on the last attempt is
            // rethrown.
            int i = 0;
            do
            {
                try
                {
                    CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetTemporaryAccessRight1, ref sendbuf, ref recvbuf, ref issuccess);
                    if (issuccess)
                    {
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("temporaryAR", temporaryAccessRight);
                        CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetTemporaryAccessRight2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                    }
                    // Returns as soon as both steps succeed. Otherwise the loop resends from step
                    // 1.
                    if (issuccess)
                        return issuccess;
                }
                catch (Exception e)
                {
                    if (i >= retry)
                        throw e;
                    else
                        Logger.Write("SetTemporaryAccessRight failed. Retrying.......");
                }
            } while (i++ < retry);
            return issuccess;
        }

        public bool SetPermanentAccessRight(PermanentAccessRightContentStructure permanentAccessRight, int retry = 2)
        {
            issuccess = false;
            int i = 0;
            do
            {
                try
                {
                    CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetPermanentAccessRight1, ref sendbuf, ref recvbuf, ref issuccess);
                    if (issuccess)
                    {
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("permanentAR", permanentAccessRight);
                        CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetPermanentAccessRight2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                    }
                    if (issuccess)
                        return issuccess;
                }
                catch (Exception e)
                {
                    if (i >= retry)
                        throw e;
                    else
                        Logger.Write("SetPermanentAccessRight failed. Retrying.......");
                }
            } while (i++ < retry);

            return issuccess;
        }

        public bool SetWeeklyAccessRight(WeeklyAccessRightContentStructure weeklyAccessRight, int retry = 2)
        {
            issuccess = false;
            int i = 0;
            do
            {
                try
                {
                    CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetWeeklyAccessRight1, ref sendbuf, ref recvbuf, ref issuccess);
                    if (issuccess)
                    {
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("WeeklyAccessRight", weeklyAccessRight);
                        CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetWeeklyAccessRight2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                        // The third step resends the same weekly structure. GetCommandParameter
                        // builds that step's content from step 2's reply.
                        if (issuccess)
                        {
                            parameters.Clear();
                            parameters.Add("WeeklyAccessRight", weeklyAccessRight);
                            CommonCommand32BytesStructure responseFiveStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetWeeklyAccessRight3, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                        }
                    }
                    if (issuccess)
                        return issuccess;
                }
                catch (Exception e)
                {
                    if (i >= retry)
                        throw e;
                    else
                        Logger.Write("SetWeeklyAccessRight failed. Retrying.......");
                }
            } while (i++ < retry);
            return issuccess;
        }

        /// <summary>
        /// Wraps HandShakeWithKey with retry + 1 attempts. It only sleeps after an exception, and a
        /// plain false is retried immediately.
        /// </summary>
        private bool HandShakeWithKey(int retry, int sleepTime)
        {
            bool result = true;
            int i = 0;
            do
            {
                try
                {
                    result = HandShakeWithKey();
                    if (result)
                        return result;
                }
                catch (Exception e)
                {
                    Logger.Write("ACEncoderBridge::Exception: " + e.Message);
                    Logger.Write("ACEncoderBridge::Exception:" + e.StackTrace);
                    if (i >= retry)
                        throw e;
                    else
                        Thread.Sleep(sleepTime);
                }
            } while (i++ < retry);
            return result;
        }

        /// <summary>
        /// retry + 1 connection attempts, with 100 ms between attempts that threw. The last
        /// exception is rethrown.
        /// </summary>
        private bool ConnectToEncoder(int retry)
        {
            bool result = true;
            int i = 0;
            do
            {
                try
                {
                    result = ConnectToEncoder();
                    if (result)
                        return result;
                }
                catch (Exception e)
                {
                    Logger.Write("ACEncoderBridge::Exception: " + e.Message);
                    Logger.Write("ACEncoderBridge::Exception:" + e.StackTrace);
                    if (i >= retry)
                        throw e;
                    else
                        Thread.Sleep(100);
                }
            } while (i++ < retry);
            return result;
        }

        public bool DeleteAccessRight(byte[] lock_LockGroup_ID)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.DeleteAccessRight1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("Lock_LockGroup_ID", lock_LockGroup_ID);
                try
                {
                    CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.DeleteAccessRight2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                }
                catch (Exception e)
                {
                    // A NACK on step 2 is absorbed by reconnecting the encoder (6 attempts) and
                    // redoing the key handshake (4 attempts). Those calls set issuccess again, so
                    // it is cleared afterwards and the method returns false.
                    if (e.Message.Contains("NACK is return."))
                    {
                        Logger.Write("DeleteAccessRight: NACK is return, ignore... Trying to handshakewithkey to resume for next command.");
                        Thread.Sleep(500);
                        if (!ConnectToEncoder(5))
                        {
                            Logger.Write("Handshakewithkey retry 2 times failed.");
                            throw e;
                        }
                        else
                        {
                            if (!HandShakeWithKey(3, 1000))
                            {
                                Logger.Write("Handshakewithkey retry 2 times failed.");
                                throw e;
                            }
                        }
                        issuccess = false;
                    }
                    else
                        throw e;
                }
            }

            // Returns false whenever step 1 failed or step 2 threw. Only a clean step 2 returns
            // true.
            return issuccess;
        }

        public bool InitializeUserKey(KeyStructure key)
        {
            issuccess = false;
            // The getter blocks for up to about 60 s or throws before this comparison is reached.
            if (ProtocolHelper.ToHexString(SystemPassword) == "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00")
            {
                Logger.WriteCommand("InitializeUserKey():System password is empty.");
            }
            else
            {
                CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.InitializeUserKey1, ref sendbuf, ref recvbuf, ref issuccess);
                if (issuccess)
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("KeyInfo", key);
                    parameters.Add("SysPassword", SystemPassword);
                    CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.InitializeUserKey2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool EraseUserKey()
        {
            // This local shadows the field, so EraseUserKey and the other methods that declare
            // their own flag leave the field untouched.
            bool issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.EraseUserKey, ref sendbuf, ref recvbuf, ref issuccess);
            return issuccess;
        }

        public bool SetTimeToUserKey(byte[] DateTimeW)
        {
            bool issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetTimeToUserKey1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("DateTimeW", DateTimeW);
                CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetTimeToUserKey2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
            }
            return issuccess;
        }

        public bool GetUserKeyLogs(ref List<UserKeyLogStructure> logs)
        {
            bool issuccess = false;
            try
            {
                // The key log reply is assembled in UsbCacheManager. allmessages is overwritten by
                // IsFullCache, so its initial size only matters if the cache is never full.
                byte[] allmessages = new byte[9008];
                byte[] chksum = new byte[64];
                int seqno = 0;
                int maxpacks = 161; //161 pack
                int bytesCount = 64;
                ContentStructure content = default(ContentStructure);
                content.Initialize(0x4C); //GetUserKeyLogs command code

                byte[] contentbytes = StructArrayConvert.StructToBytes(content);

                CommonCommand32BytesStructure commandStructure = default(CommonCommand32BytesStructure);
                commandStructure.Initialize((byte)EnumCommandsType.GetUserKeyLogs1, contentbytes, true, parameterManager.R_XOR_K);
                sendbuf = StructArrayConvert.StructToBytes(commandStructure);

                try
                {
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetUserKeyLogs1, EnumCommandsStatus.Start, true, ProtocolHelper.ToHexString(sendbuf)));
                    }
                    // A send failure is only reported through the event. The receive loop still
                    // runs and then fails on its own timeout.
                    theReferenceUsbDevice.sendSingleReport(sendbuf, aeskey, true);
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetUserKeyLogs1, EnumCommandsStatus.End, true, "sent successfully."));
                    }
                }
                catch (Exception e)
                {
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetUserKeyLogs1, EnumCommandsStatus.Error, false, e.Message));
                    }
                }

                int i = 0; //receive package count

                try
                {
                    //add package cache
                    UsbCacheManager.AddCache(UsbCacheManager.EnumCacheType.UserKeyLogCache);
                    while (i < maxpacks)
                    {
                        if (i == 0)
                        {
                            // The first packet gets 9000 ms to arrive. Later packets get 50 ms
                            // each, because they follow back-to-back.
                            theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 9000);
                        }
                        else
                        {
                            theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 50);
                        }

                        int curPackNo = 0;
                        try
                        {
                            CheckKeyResponse(commandStructure.CMD, recvbuf, seqno, commandStructure.Content, ref curPackNo);
                        }
                        catch
                        {
                            //adapter for the issue that sometimes firm is losting last package
                            if (curPackNo == maxpacks - 1)
                            {
                                break;
                            }
                            else
                            {
                                // Only i moves here, not seqno. The next packet is still checked
                                // against the old sequence number, so once a gap occurs, the later
                                // packets keep failing the sequence check but are still cached.
                                i = curPackNo + 1; //we will try to get this missing pack next
                                continue;
                            }
                        }
                        i = i + 1;
                        seqno = curPackNo + 1;
                    }
                    UsbCacheManager.OutputCurrentCache(UsbCacheManager.EnumCacheType.UserKeyLogCache);
                    // Logs are only appended, and the closing command only sent, after the whole
                    // cache is present and the checksum passes. Otherwise the catch below handles
                    // it.
                    if (UsbCacheManager.IsFullCache(UsbCacheManager.EnumCacheType.UserKeyLogCache, ref allmessages))
                    {
                        byte[] fixmessages = new byte[allmessages.Length];
                        bool result = VerifyMultiplePackCheckSum(allmessages, ref fixmessages);
                        if (result)
                        {
                            CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetUserKeyLogs2, ref sendbuf, ref allmessages, ref issuccess, 0);

                            UserKeyLogsStructure logsStruct = (UserKeyLogsStructure)StructArrayConvert.BytesToStuct(fixmessages, typeof(UserKeyLogsStructure));
                            // AddRange appends to the caller's list without clearing it first.
                            logs.AddRange(logsStruct.Logs);

                            UsbCacheManager.ClearCurrentCache(UsbCacheManager.EnumCacheType.UserKeyLogCache);
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to receive the complete log");
                    }
                }
                catch (Exception e)
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetUserKeyLogs1, false, EnumResponseError.UnKnownError, e.Message));
                    }
                    //If exception then we should try to continue reply the next commands, not reply this and exit
                    Logger.WriteCommand("GetUserKeyLogs1(): received package exception, it will continue to send GetUserKeyLogs2 command to keep the status synchronize");
                    // The closing command is only sent if at least one packet had been received.
                    // If nothing arrived, the encoder has nothing to close.
                    if (i > 0)
                    {
                        //receive reply but refuse for package losting, return that reply, in order not to effect next command,
                        //we send another response need beeing accepted
                        allmessages[0] = (byte)(allmessages[0]+1);
                        CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetUserKeyLogs2, ref sendbuf, ref allmessages, ref issuccess, 0);
                        issuccess = false;
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            return issuccess;
        }

        public bool GetUserKeyBatteryStatus(ref KeyBatteryStatusStructure BatteryStatus)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetUserKeyBatteryStatus1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                // The key's answer is AES-encrypted inside the encoder frame. Its last byte is a
                // checksum, and step 2 is only sent when that checksum matches.
                byte[] responseStruct = ProtocolHelper.AESDecrypt(responseOneStruct.Content, parameterManager.R_XOR_K);
                if (ProtocolHelper.CheckSum(responseStruct) != responseStruct[responseStruct.Length - 1])
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetUserKeyBatteryStatus1, false, EnumResponseError.UnKnownError, "The check sum of response from user key is not correct."));
                    }
                    issuccess = false;
                }
                else
                {
                    BatteryStatus = (KeyBatteryStatusStructure)StructArrayConvert.BytesToStuct(responseStruct, typeof(KeyBatteryStatusStructure));
                    CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetUserKeyBatteryStatus2, ref sendbuf, ref recvbuf, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool GetUserKeyVersion(ref KeyVersionStructure KeyVersion)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetUserKeyVersion1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                byte[] responseStruct = ProtocolHelper.AESDecrypt(responseOneStruct.Content, parameterManager.R_XOR_K);
                if (ProtocolHelper.CheckSum(responseStruct) != responseStruct[responseStruct.Length - 1])
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetUserKeyVersion1, false, EnumResponseError.UnKnownError, "The check sum of response from user key is not correct."));
                    }
                    issuccess = false;
                }
                else
                {
                    KeyVersion = (KeyVersionStructure)StructArrayConvert.BytesToStuct(responseStruct, typeof(KeyVersionStructure));
                    CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetUserKeyVersion2, ref sendbuf, ref recvbuf, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool GetKeyCurrentTime(EnumKeyType keyType, ref string cDateTime)
        {
            issuccess = false;
            byte[] content = new byte[16];
            // This method builds both frames itself instead of going through CommandsFactory. User
            // keys and transfer keys differ in content layout and command codes.
            if (keyType == EnumKeyType.UKEY)
            {
                //for user key, content length is 1
                ContentStructure requestStruct = default(ContentStructure);
                requestStruct.Initialize(0x5A); //GetUserKeyCurrentTime1 command code
                content = StructArrayConvert.StructToBytes(requestStruct);
            }
            else
            {
                TransferContentStructure requestStruct = default(TransferContentStructure);
                requestStruct.Initialize(Encoding.ASCII.GetBytes("PZ")); //GetTransferKeyCurrentTime1 command code
                content = StructArrayConvert.StructToBytes(requestStruct);
            }
            CommonCommand32BytesStructure requestOneStruct = default(CommonCommand32BytesStructure);
            byte command = (keyType == EnumKeyType.UKEY ? (byte)0x59 : (byte)0x75);
            requestOneStruct.Initialize(command, content, true, parameterManager.R_XOR_K);
            sendbuf = StructArrayConvert.StructToBytes(requestOneStruct);
            try
            {
                Logger.WriteCommand(string.Format("Start to send command: {0}", keyType == EnumKeyType.UKEY ? "GetUserKeyCurrentTime1" : "GetTransferKeyCurrentTime1"));
                Logger.WriteCommand(string.Format("Sent: {0}", ProtocolHelper.ToHexString(sendbuf)));
                Logger.WriteCommand(string.Format("Sent time : {0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff")));
                // recvbuf is reallocated to the 32-byte frame size, because an earlier
                // multi-packet read may have left it with another length.
                recvbuf = new byte[typeof(CommonCommand32BytesStructure).StructLayoutAttribute.Size];
                theReferenceUsbDevice.sendOnePacketInAES16(sendbuf, ref recvbuf, recvbuf.Length, aeskey, true, true, 3300);
                Logger.WriteCommand((keyType == EnumKeyType.UKEY ? "GetUserKeyCurrentTime1" : "GetTransferKeyCurrentTime1") + " sent successfully.");
                Logger.WriteCommand(string.Format("Received:{0}", ProtocolHelper.ToHexString(recvbuf)));
                // There are two checksums: one over the whole encoder frame, then one over the
                // decrypted key content.
                if (ProtocolHelper.CheckSum(recvbuf) != recvbuf[recvbuf.Length - 1])
                {
                    Logger.WriteCommand(string.Format("Error:{0}", "The check sum of response from encoder is wrong"));
                    issuccess = false;
                }
                else
                {
                    CommonCommand32BytesStructure requestStruct = (CommonCommand32BytesStructure)StructArrayConvert.BytesToStuct(recvbuf, typeof(CommonCommand32BytesStructure));
                    byte[] responseContent = ProtocolHelper.AESDecrypt(requestStruct.Content, parameterManager.R_XOR_K);
                    if (ProtocolHelper.CheckSum(responseContent) != responseContent[responseContent.Length - 1])
                    {
                        Logger.WriteCommand(string.Format("Error:{0}", "The check sum of response from key is wrong"));
                        issuccess = false;
                    }
                    else
                    {
                        // The first 12 ASCII characters of the decrypted content are the key's
                        // time string.
                        cDateTime = Encoding.ASCII.GetString(responseContent, 0, 12);
                        Logger.WriteCommand(string.Format("Execute end time:{0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff")) + Environment.NewLine);
                        CommonCommand32BytesStructure responseOneStruct = default(CommonCommand32BytesStructure);
                        byte response = keyType == EnumKeyType.UKEY ? (byte)0x5B : (byte)0x77;
                        // The second frame echoes the still-encrypted content under the response
                        // code.
                        responseOneStruct.Initialize(response, requestStruct.Content, true, parameterManager.R_XOR_K);
                        sendbuf = StructArrayConvert.StructToBytes(responseOneStruct);
                        Logger.WriteCommand(string.Format("Start to send command: {0}", keyType == EnumKeyType.UKEY ? "GetUserKeyCurrentTime2" : "GetTransferKeyCurrentTime2"));
                        Logger.WriteCommand(string.Format("Sent: {0}", ProtocolHelper.ToHexString(sendbuf)));
                        Logger.WriteCommand(string.Format("Sent time : {0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff")));
                        recvbuf = new byte[typeof(CommonCommand32BytesStructure).StructLayoutAttribute.Size];
                        theReferenceUsbDevice.send16BytesInAES16(sendbuf, ref recvbuf, aeskey, true, true);
                        Logger.WriteCommand((keyType == EnumKeyType.UKEY ? "GetUserKeyCurrentTime2" : "GetTransferKeyCurrentTime2") + " sent successfully");
                        Logger.WriteCommand(string.Format("Received:{0}", ProtocolHelper.ToHexString(recvbuf)));
                        CommonCommand32BytesStructure respBytes = (CommonCommand32BytesStructure)StructArrayConvert.BytesToStuct(recvbuf, typeof(CommonCommand32BytesStructure));
                        // Success requires the reply code to be the response code plus 1 and the
                        // content to start with "ACK".
                        if (respBytes.CMD == (byte)((byte)response + 1) && Encoding.ASCII.GetString(respBytes.Content, 0, 3).ToUpper() == "ACK")
                        {
                            issuccess = true;
                        }
                        else
                        {
                            Logger.WriteCommand("The response from key is wrong");
                            issuccess = false;
                        }
                        Logger.WriteCommand(string.Format("Execute end time:{0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff")) + Environment.NewLine);
                    }
                }
            }
            catch
            {
                issuccess = false;
            }
            return issuccess;
        }

        public bool SetDaylightSavingTimeToUserKey(byte[] DSTT, byte DST_ID)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetUserKeyDaylight1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("DSTT", DSTT);
                parameters.Add("DST_ID", DST_ID);
                CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetUserKeyDaylight2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
            }
            return issuccess;
        }

        public bool InitializeTransferKey(byte[] sysName, byte[] sysCode, byte role)
        {
            issuccess = false;
            // The SystemPassword read in the comparison is the same blocking getter used as a
            // parameter below.
            if (ProtocolHelper.ToHexString(SystemPassword) == "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00")
            {
                Logger.WriteCommand("InitializeTransferKey():System password is empty.");
            }
            else
            {
                CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.InitializeTransferKey1, ref sendbuf, ref recvbuf, ref issuccess);
                if (issuccess)
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("SysName", sysName);
                    parameters.Add("SysCode", sysCode);
                    parameters.Add("SysPassword", SystemPassword);
                    parameters.Add("Role", role);
                    CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.InitializeTransferKey2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool GetTransferKeyVersion(ref KeyVersionStructure KeyVersion)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetTransferKeyVersion1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                byte[] responseStruct = ProtocolHelper.AESDecrypt(responseOneStruct.Content, parameterManager.R_XOR_K);
                if (responseStruct[responseStruct.Length - 1] != ProtocolHelper.CheckSum(responseStruct))
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetTransferKeyVersion1, false, EnumResponseError.UnKnownError, "The check sum of response from transfer key is not correct."));
                    }
                    issuccess = false;
                }
                else
                {
                    KeyVersion = (KeyVersionStructure)StructArrayConvert.BytesToStuct(responseStruct, typeof(KeyVersionStructure));
                    CommonCommand32BytesStructure responseFourStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetTransferKeyVersion2, ref sendbuf, ref recvbuf, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool SetTimeToTransferKey(byte[] DateTimeW)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetTimeToTransferKey1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("DateTimeW", DateTimeW);
                CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.SetTimeToTransferKey2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
            }
            return issuccess;
        }

        public bool GetTransferKeyBatteryStatus(ref KeyBatteryStatusStructure TransferKeyBattery)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetTransferKeyBatteryStatus1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                byte[] responseStruct = ProtocolHelper.AESDecrypt(responseOneStruct.Content, parameterManager.R_XOR_K);
                if (ProtocolHelper.CheckSum(responseStruct) != responseStruct[responseStruct.Length - 1])
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetTransferKeyBatteryStatus1, false, EnumResponseError.UnKnownError, "The check sum of response from transfer key is not correct."));
                    }
                    issuccess = false;
                }
                else
                {
                    TransferKeyBattery = (KeyBatteryStatusStructure)StructArrayConvert.BytesToStuct(responseStruct, typeof(KeyBatteryStatusStructure));
                    CommonCommand32BytesStructure responseFourStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetTransferKeyBatteryStatus2, ref sendbuf, ref recvbuf, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool WriteBlankLockInfoToTransferKey(byte[] lockSysName, byte[] lockSysCode, byte[] lockGroupSysName, byte[] lockGroupSysCode)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.WriteBlankLocksToTransferKey1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("LockSysName", lockSysName);
                parameters.Add("LockSysCode", lockSysCode);
                parameters.Add("LockGroupSysName", lockGroupSysName);
                parameters.Add("LockGroupSysCode", lockGroupSysCode);
                CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.WriteBlankLocksToTransferKey2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
            }
            // Logging only. The return value carries the result.
            if (issuccess)
            {
                Logger.Write("Commands Sent successfully");
            }
            else
                Logger.Write("commands send failed");
            return issuccess;
        }

        /// <summary>
        /// The blacklist structure is encrypted as a whole with R_XOR_K and then split into 56-byte
        /// packs.
        /// </summary>
        public bool WriteLockBlackListToTransferKey(BlackListStructure blackList)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.WriteBlackListToTransferKey1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                byte[] dataBytes = StructArrayConvert.StructToBytes(blackList);
                byte[] encryptedBytes = ProtocolHelper.AESEncrypt(dataBytes, parameterManager.R_XOR_K);
                int bytesCount = 32;
                int dataLength = blackList.GetType().StructLayoutAttribute.Size;
                // This is the ceiling of dataLength / 56. For example, a 120-byte structure gives
                // 120 % 56 = 8, so 3 packs: 56, 56 and a final 8 bytes.
                int totalPack = dataLength % 56;
                if (totalPack == 0)
                    totalPack = dataLength / 56;
                else
                    totalPack = (dataLength / 56) + 1;
                try
                {
                    for (int i = 0; i < totalPack; i++)
                    {
                        // Every pack except the last carries a full 56 bytes. The last carries the
                        // remainder, or a full 56 when the size divides exactly.
                        int singleDataLength = (i < totalPack - 1) ? 56 : dataLength - 56 * i;
                        byte[] singleData = new byte[singleDataLength];
                        Array.Copy(encryptedBytes, i * 56, singleData, 0, singleDataLength);
                        // Non-final packs go out in the 64-byte frame and the final pack in the
                        // 32-byte extended frame. Changing which frame is used for the tail alters
                        // what the encoder receives.
                        if (i < totalPack - 1)
                        {
                            CommonCommand64BytesStructure requestInfo = default(CommonCommand64BytesStructure);
                            requestInfo.Initialize((byte)i, (byte)EnumCommandsType.WriteBlackListToTransferKey2, singleData, false, null);
                            sendbuf = StructArrayConvert.StructToBytes(requestInfo);

                        }
                        else
                        {
                            CommonCommand32BytesExtStructure requestInfo = default(CommonCommand32BytesExtStructure);
                            requestInfo.Initialize((byte)i, (byte)EnumCommandsType.WriteBlackListToTransferKey2, singleData);
                            sendbuf = StructArrayConvert.StructToBytes(requestInfo);

                        }
                        if (OnSendCommandToEncoder != null)
                        {
                            OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.WriteBlackListToTransferKey2, EnumCommandsStatus.Start, true, string.Format("packNo: {0} \r\n sent:{1}", i, ProtocolHelper.ToHexString(sendbuf))));
                        }
                        try
                        {
                            theReferenceUsbDevice.sendSingleReport(sendbuf, aeskey, true);
                            if (OnSendCommandToEncoder != null)
                            {
                                OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.WriteBlackListToTransferKey2, EnumCommandsStatus.End, true, "sent successfully."));
                            }
                        }
                        catch (Exception e)
                        {
                            if (OnSendCommandToEncoder != null)
                            {
                                OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.WriteBlackListToTransferKey2, EnumCommandsStatus.Error, issuccess, e.Message));
                            }
                            throw e;
                        }
                    }
                    // Only one reply is read, after all packs have been sent. Nothing is
                    // acknowledged per pack.
                    try
                    {
                        theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 3500);
                        int curPackNo = 0;
                        byte[] sentContent = new byte[16];
                        // The reference content for the NACK comparison is 16 bytes from offset 7
                        // of the last frame sent, which is the final blacklist pack.
                        Array.Copy(sendbuf, 7, sentContent, 0, 16);
                        CheckKeyResponse((byte)EnumCommandsType.WriteBlackListToTransferKey2, recvbuf, 0, sentContent, ref curPackNo);

                        if (OnReceivedFromEncoder != null)
                        {
                            OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.WriteBlackListToTransferKey2, true, EnumResponseError.Success, ProtocolHelper.ToHexString(recvbuf)));
                        }
                        issuccess = true;
                    }
                    catch (Exception e)
                    {
                        if (OnReceivedFromEncoder != null)
                        {
                            string desc = ProtocolHelper.ToHexString(recvbuf);
                            string errorString = desc + Environment.NewLine + e.Message;
                            OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.WriteBlackListToTransferKey2, false, EnumResponseError.UnKnownError, errorString));
                        }
                        issuccess = false;
                    }

                }
                catch (Exception e)
                {
                    Logger.WriteCommand(string.Format("WriteLockBlackListToTransferKey(): Exception: {0}", e.Message));
                    issuccess = false;
                }
            }
            return issuccess;
        }

        public bool DeleteLock(byte[] lockSysName, byte[] lockSysCode)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.DeleteLock1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("LockSysName", lockSysName);
                parameters.Add("LockSysCode", lockSysCode);
                CommonCommand32BytesStructure responseThreeStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.DeleteLock2, ref sendbuf, ref recvbuf, ref parameters, ref issuccess);
            }
            return issuccess;
        }

        public bool GetLockLogs(UInt16 logNum, ref Dictionary<byte[], List<LockLogStructure>> lockLogs)
        {
            // Zero logs counts as success without touching the device. Otherwise the first failure
            // stops the loop and its false is returned.
            if (logNum == 0) return true;
            bool issuccess = false;
            for (int i = 0; i < logNum; i++)
            {
                KeyValuePair<byte[], List<LockLogStructure>> lockLog;
                lockLog = default(KeyValuePair<byte[], List<LockLogStructure>>);
                issuccess = GetLockLog(ref lockLog);
                if (issuccess)
                {
                    // The dictionary is keyed by byte[] instance, so two locks with equal names
                    // stay separate entries and never collide on Add.
                    lockLogs.Add(lockLog.Key, lockLog.Value);
                }
                else
                {
                    break;
                }
                // There is a 50 ms gap between consecutive lock log transfers.
                Thread.Sleep(50);
            }
            return issuccess;
        }

        public bool GetLockLog(ref KeyValuePair<byte[], List<LockLogStructure>> lockLog)
        {
            bool issuccess = false;
            try
            {
                byte[] allmessages = new byte[10032];
                int seqno = 0;
                int maxpacks = 180; // 180 pack
                int bytesCount = 64;
                List<byte[]> lockLogbyte = new List<byte[]>();
                TransferContentStructure content = default(TransferContentStructure);
                content.Initialize(Encoding.ASCII.GetBytes("PL"));//GetLockLogs command code
                byte[] contentbytes = StructArrayConvert.StructToBytes(content);
                CommonCommand32BytesStructure commandStructure = default(CommonCommand32BytesStructure);
                commandStructure.Initialize((byte)EnumCommandsType.GetLockLogs1, contentbytes, true, parameterManager.R_XOR_K);
                sendbuf = StructArrayConvert.StructToBytes(commandStructure);
                try
                {
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetLockLogs1, EnumCommandsStatus.Start, true, ProtocolHelper.ToHexString(sendbuf)));
                    }
                    theReferenceUsbDevice.sendSingleReport(sendbuf, aeskey, true);
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetLockLogs1, EnumCommandsStatus.End, true, "sent completed."));
                    }
                }
                catch (Exception e)
                {
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetLockLogs1, EnumCommandsStatus.Error, false, e.Message));
                    }
                }
                int i = 0;
                try
                {
                    //add package cache
                    UsbCacheManager.AddCache(UsbCacheManager.EnumCacheType.LockLogCache);
                    while (i < maxpacks)
                    {
                        if (i == 0)
                        {
                            // The first lock log packet gets 11700 ms to arrive, later ones 50 ms.
                            theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 11700);
                        }
                        else
                        {
                            theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 50);
                        }

                        int curPackNo = 0;
                        try
                        {
                            CheckKeyResponse(commandStructure.CMD, recvbuf, seqno, commandStructure.Content, ref curPackNo);
                        }
                        catch
                        {
                            //adapter for the issue that sometimes firm is losting last package
                            if (curPackNo == maxpacks - 1)
                            {
                                break;
                            }
                            else
                            {
                                i = curPackNo + 1; //we will try to get this missing pack next
                                continue;
                            }
                        }
                        i = i + 1;
                        seqno = curPackNo + 1;
                    }
                    UsbCacheManager.OutputCurrentCache(UsbCacheManager.EnumCacheType.LockLogCache);
                    // An incomplete cache throws, so the catch below still sends GetLockLogs2.
                    if (UsbCacheManager.IsFullCache(UsbCacheManager.EnumCacheType.LockLogCache, ref allmessages))
                    {
                        byte[] fixmessages = new byte[allmessages.Length];
                        bool result = VerifyMultiplePackCheckSum(allmessages, ref fixmessages);
                        if (result)
                        {
                            CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetLockLogs2, ref sendbuf, ref allmessages, ref issuccess, 0);
                            LockLogsStructure logsStruct = (LockLogsStructure)StructArrayConvert.BytesToStuct(fixmessages, typeof(LockLogsStructure));
                            List<LockLogStructure> logs = new List<LockLogStructure>();
                            logs.AddRange(logsStruct.Logs);
                            // The key of the pair is the lock's system name, taken from the
                            // decrypted log block.
                            lockLog = new KeyValuePair<byte[], List<LockLogStructure>>(logsStruct.LockSysName, logs);

                            UsbCacheManager.ClearCurrentCache(UsbCacheManager.EnumCacheType.LockLogCache);
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to receive the complete lock log");
                    }

                }
                catch (Exception e)
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetLockLogs1, false, EnumResponseError.UnKnownError, e.Message));
                    }
                    Logger.WriteCommand("GetLockLogs1(): received package exception, it will continue to send GetLockLogs2 command to keep the status synchronize");
                    if (i > 0)
                    {
                        //receive reply but refuse for package losting, return that reply
                        allmessages[0] = (byte)(allmessages[0]+1);
                        CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetLockLogs2, ref sendbuf, ref allmessages, ref issuccess, 0);
                        issuccess = false;
                    }
                }


            }
            catch (Exception e)
            {
                throw e;
            }
            return issuccess;
        }

        public bool GetTransferKeyStatus(ref TransferKeyStatusStructrue keyStatus)
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetTransferKeyStatus1, ref sendbuf, ref recvbuf, ref issuccess);
            if (issuccess)
            {
                byte[] responseStruct = ProtocolHelper.AESDecrypt(responseOneStruct.Content, parameterManager.R_XOR_K);
                if (ProtocolHelper.CheckSum(responseStruct) != responseStruct[responseStruct.Length - 1])
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetTransferKeyStatus1, false, EnumResponseError.UnKnownError, "The check sum of response from transfer key is not correct."));
                    }
                    issuccess = false;
                }
                else
                {
                    keyStatus = (TransferKeyStatusStructrue)StructArrayConvert.BytesToStuct(responseStruct, typeof(TransferKeyStatusStructrue));
                    CommonCommand32BytesStructure responseFourStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetTransferKeyStatus2, ref sendbuf, ref recvbuf, ref issuccess);
                }
            }
            return issuccess;
        }

        public bool GetLockEvents(ref List<LockEventStructure> events)
        {
            bool issuccess = false;
            Logger.WriteCommand("ACEncoderBridge:GetLockEvents():  entering.....");
            try
            {
                // 14016 bytes is 250 full packs of 56 plus 16 more. So maxpacks works out to 14016
                // / 56 = 250 remainder 16, which gives 251 packs.
                byte[] allmessages = new byte[14016];// 250pack * 56bytes/pack + 16
                int size = allmessages.Length;
                int maxpacks = size % 56;
                if (maxpacks == 0)
                    maxpacks = size / 56;
                else
                    maxpacks = (size / 56) + 1;
                int bytesCount = 64;
                TransferContentStructure content = default(TransferContentStructure);
                content.Initialize(Encoding.ASCII.GetBytes("PV"));//GetLockEvents command code
                byte[] contentbytes = StructArrayConvert.StructToBytes(content);
                CommonCommand32BytesStructure commandStructure = default(CommonCommand32BytesStructure);
                commandStructure.Initialize((byte)EnumCommandsType.GetLockEvents1, contentbytes, true, parameterManager.R_XOR_K);
                sendbuf = StructArrayConvert.StructToBytes(commandStructure);
                try
                {
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetLockEvents1, EnumCommandsStatus.Start, issuccess, ProtocolHelper.ToHexString(sendbuf)));
                    }
                    theReferenceUsbDevice.sendSingleReport(sendbuf, aeskey, true);
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetLockEvents1, EnumCommandsStatus.End, true, "sent completed."));
                    }

                }
                catch (Exception e)
                {
                    if (OnSendCommandToEncoder != null)
                    {
                        OnSendCommandToEncoder(this, new CommandEventArgs(EnumCommandsType.GetLockEvents1, EnumCommandsStatus.Error, false, e.Message));
                    }
                }
                int i = 0;
                int seqno = 0;
                try
                {
                    //add package cache
                    UsbCacheManager.AddCache(UsbCacheManager.EnumCacheType.EventCache);
                    while (i < maxpacks)
                    {
                        //Timeout=8000ms
                        if (i == 0)
                        {
                            // The first event packet gets 8000 ms to arrive, later ones 50 ms.
                            theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 8000);
                        }
                        else
                        {
                            theReferenceUsbDevice.recvSingleReport(ref recvbuf, aeskey, ref bytesCount, true, 50);
                        }

                        int curPackNo = 0;
                        try
                        {
                            CheckKeyResponse(commandStructure.CMD, recvbuf, seqno, commandStructure.Content, ref curPackNo);
                        }
                        catch (Exception e)
                        {
                            //adapter for the issue that sometimes firm is losting last package
                            if (curPackNo == maxpacks - 1)
                            {
                                break;
                            }
                            else
                            {
                                i = curPackNo + 1; //we will try to get this missing pack next
                                continue;
                            }
                        }
                        i = i + 1;
                        seqno = curPackNo + 1;
                    }
                    UsbCacheManager.OutputCurrentCache(UsbCacheManager.EnumCacheType.EventCache);
                    if (UsbCacheManager.IsFullCache(UsbCacheManager.EnumCacheType.EventCache, ref allmessages))
                    {
                        byte[] fixmessages = new byte[allmessages.Length];
                        bool result = VerifyMultiplePackCheckSum(allmessages, ref fixmessages);
                        if (result)
                        {
                            CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetLockEvents2, ref sendbuf, ref allmessages, ref issuccess, 0);
                            LockEventsStructure eventsStruct = (LockEventsStructure)StructArrayConvert.BytesToStuct(fixmessages, typeof(LockEventsStructure));
                            // Events are appended to the caller's list. Nothing is cleared
                            // beforehand.
                            events.AddRange(eventsStruct.Events);
                            UsbCacheManager.ClearCurrentCache(UsbCacheManager.EnumCacheType.EventCache);
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to receive the complete event");
                    }
                }
                catch (Exception e)
                {
                    if (OnReceivedFromEncoder != null)
                    {
                        OnReceivedFromEncoder(this, new ResponseEventArgs(EnumCommandsType.GetLockEvents1, false, EnumResponseError.UnKnownError, e.Message));
                    }
                    Logger.WriteCommand("GetLockEvents1(): received package exception, it will continue to send GetLockEvents2 command to keep the status synchronize");
                    if (i > 0)
                    {
                        //receive reply but refuse for package losting, return that reply
                        allmessages[0] = (byte)(allmessages[0] + 1);
                        CommonCommand32BytesStructure responseFinalStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.GetLockEvents2, ref sendbuf, ref allmessages, ref issuccess, 0);
                        issuccess = false;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            Logger.WriteCommand("ACEncoderBridge:GetLockEvents():  leaving.....issuccess = " + issuccess);
            return issuccess;
        }

        /// <summary>
        /// Erasing a transfer key waits up to 31000 ms, as set in GetSingleCommandTimeout.
        /// </summary>
        public bool EraseTransferKey()
        {
            issuccess = false;
            CommonCommand32BytesStructure responseOneStruct = SendCommandToEncoder<CommonCommand32BytesStructure>(EnumCommandsType.EraseTransferKey, ref sendbuf, ref recvbuf, ref issuccess);
            return issuccess;
        }
        #endregion

        private T SendCommandToEncoder<T>(EnumCommandsType cmdType, ref byte[] sendbuf, ref byte[] recvbuf, ref Dictionary<string, object> parameters, ref bool isSuccess)
        {
            string exString = string.Empty;
            // Parameters are built from recvbuf before it is replaced below. For a second step,
            // recvbuf therefore still holds the first step's reply, so the call order of steps
            // matters.
            parameterManager.GetCommandParameter(cmdType, ref parameters, recvbuf);
            sendbuf = CommandsFactory.GetCommand(cmdType, parameters);
            T retValue;
            retValue = default(T);

            // T must be a struct carrying a StructLayout Size. The reply buffer is sized exactly
            // to it, and default(T).GetType() needs a non-null value.
            int structureLen = retValue.GetType().StructLayoutAttribute.Size;
            recvbuf = new byte[structureLen];
            retValue = SendCommandToEncoder<T>(sendbuf, cmdType, parameters, ref recvbuf, ref isSuccess);
            return retValue;
        }

        private T SendCommandToEncoder<T>(EnumCommandsType cmdType, ref byte[] sendbuf, ref byte[] recvbuf, ref bool isSuccess, Int64 progId = 0)
        {
            string exString = string.Empty;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // progId is only passed on this path. It reaches the handshake parameters through
            // GetCommandParameter.
            parameterManager.GetCommandParameter(cmdType, ref parameters, recvbuf, progId);
            sendbuf = CommandsFactory.GetCommand(cmdType, parameters);
            T retValue;
            retValue = default(T);

            int structureLen = retValue.GetType().StructLayoutAttribute.Size;
            recvbuf = new byte[structureLen];
            retValue = SendCommandToEncoder<T>(sendbuf, cmdType, parameters, ref recvbuf, ref isSuccess);
            return retValue;
        }

        /// <summary>
        /// Send command and receive from Encoder Device one package data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sendbuf"></param>
        /// <param name="recvbuf"></param>
        /// <param name="cmdType"></param>
        /// <param name="parameters"></param>
        /// <param name="isSuccess"></param>
        /// <returns></returns>
        public T SendCommandToEncoder<T>(byte[] sendbuf, EnumCommandsType cmdType, Dictionary<string, object> parameters, ref byte[] recvbuf, ref bool isSuccess)
        {
            #region build command to be sent
            // When the ProgId parameter equals the "-1000" bytes, it is removed, so the handshake
            // goes out without any program id.
            if (cmdType == EnumCommandsType.HandShakeWithEncoder2)
            {
                byte[] progId = (byte[])(parameters["ProgId"]);
                byte[] blankProgId = new byte[] { 0x2D, 0x31, 0x30, 0x30, 0x30 };//-1000

                bool flag = ProtocolHelper.IsByteArrayEqual(progId, blankProgId);
                if (flag)
                    parameters.Remove("ProgId");
            }
            #endregion

            T responseStruct;
            responseStruct = default(T);
            byte errorCode = 0;
            string exString = string.Empty;

            try
            {
                //send command as bytes
                if (OnSendCommandToEncoder != null)
                {
                    OnSendCommandToEncoder(this, new CommandEventArgs(cmdType, EnumCommandsStatus.Start, true, ProtocolHelper.ToHexString(sendbuf)));
                }

                bool isNeedEncrypted = IsNeedEncrypted(cmdType);

                bool isNeedDecrypted = IsNeedDecrypted(cmdType);

                int timeout = GetSingleCommandTimeout(cmdType);
                // The same aeskey field is used for every command. Callers that need another key
                // swap the field before calling and restore it afterwards.
                theReferenceUsbDevice.sendOnePacketInAES16(sendbuf, ref recvbuf, recvbuf.Length, aeskey, isNeedEncrypted, isNeedDecrypted, timeout);

                //parse bytes back as command response content
                responseStruct = ProtocolHelper.ParseCommandResponse<T>(cmdType, sendbuf, recvbuf, parameters, ref isSuccess, ref errorCode);

            }
            catch (Exception e)
            {
                // isSuccess is cleared before the rethrow, so a caller that catches the exception
                // still reads false from its ref flag.
                isSuccess = false;
                string desc = "exception happened, received bytes:" + ProtocolHelper.ToHexString(recvbuf);
                exString = desc + Environment.NewLine + e.Message;
                if (OnSendCommandToEncoder != null)
                {
                    OnSendCommandToEncoder(this, new CommandEventArgs(cmdType, EnumCommandsStatus.Error, false, exString));
                }
                throw e;
            }
            if (OnSendCommandToEncoder != null)
            {
                OnSendCommandToEncoder(this, new CommandEventArgs(cmdType, EnumCommandsStatus.End, isSuccess, ProtocolHelper.ToHexString(recvbuf)));
            }

            if (isSuccess)
            {
                if (OnReceivedFromEncoder != null)
                {
                    OnReceivedFromEncoder(this, new ResponseEventArgs(cmdType, isSuccess, EnumResponseError.Success, ProtocolHelper.ToHexString(recvbuf)));
                }
            }
            else
            {
                if (OnReceivedFromEncoder != null)
                {
                    OnReceivedFromEncoder(this, new ResponseEventArgs(cmdType, isSuccess, (EnumResponseError)errorCode, ProtocolHelper.ToHexString(recvbuf)));
                }
            }
            return responseStruct;
        }

        //this command is not encrypted
        private bool IsNeedEncrypted(EnumCommandsType cmdType)
        {
            bool result = true;
            // This depends on the enum ordering. Every value from HandShakeWithEncoder1 up to, but
            // not including, HandShakeWithEncoder3 is sent unencrypted, so inserting a new value
            // between them changes this.
            if ((int)cmdType >= (int)EnumCommandsType.HandShakeWithEncoder1 && (int)cmdType < (int)EnumCommandsType.HandShakeWithEncoder3)
            { result = false; }
            return result;
        }

        //this command is not decrypted
        private bool IsNeedDecrypted(EnumCommandsType cmdType)
        {
            bool result = true;
            // Only the first handshake reply is read without decryption. Replies from the second
            // handshake step onward are decrypted with aeskey.
            if (cmdType == EnumCommandsType.HandShakeWithEncoder1) { result = false; }
            return result;
        }

        /// <summary>
        /// The default is 3300 ms. Key handshakes, lock info and blacklist writes get 6000 ms, and
        /// erasing or initializing a transfer key gets 31000 ms.
        /// </summary>
        private int GetSingleCommandTimeout(EnumCommandsType cmdType)
        {
            int timeout = 3300;

            //these commands timeout bigger
            if (cmdType == EnumCommandsType.HandShakeWithKey1 || cmdType == EnumCommandsType.HandShakeWithKey3 || cmdType == EnumCommandsType.WriteBlankLocksToTransferKey2
                || cmdType == EnumCommandsType.WriteBlackListToTransferKey2)
            {
                timeout = 6000;
            }
            else if (cmdType == EnumCommandsType.EraseTransferKey)
            {
                //for erase transfer key command
                timeout = 31000;
            }
            else if (cmdType == EnumCommandsType.InitializeTransferKey2)
            {
                //for initialize transfer key command
                timeout = 31000;
            }
            return timeout;
        }

        /// <summary>
        /// Validates one packet of a multi-packet reply and stores its content in the matching
        /// cache. realPackNo is set before any check, so a caller's catch block can still see which
        /// packet arrived. If the struct conversion itself throws, realPackNo stays 0.
        /// </summary>
        private void CheckKeyResponse(byte cmdcode, byte[] recvbuf, Int32 seqno, byte[] sentcontent, ref Int32 realPackNo)
        {
            EnumCommandsType cmdType = (EnumCommandsType)cmdcode;
            CommonCommand64BytesStructure respbytes = (CommonCommand64BytesStructure)StructArrayConvert.BytesToStuct(recvbuf, typeof(CommonCommand64BytesStructure));
            // This is assigned before the command-code check so the pack number survives the
            // exception thrown just below.
            realPackNo = respbytes.PackNo;
            if (respbytes.CMD != (cmdcode + 1))
            {
                throw new Exception("The command code of response is not correct.");
            }

            UsbCacheManager.EnumCacheType cacheType = UsbCacheManager.EnumCacheType.UserKeyLogCache;

            if (cmdType == EnumCommandsType.GetLockLogs1)
                cacheType = UsbCacheManager.EnumCacheType.LockLogCache;
            else if (cmdType == EnumCommandsType.GetLockEvents1)
                cacheType = UsbCacheManager.EnumCacheType.EventCache;

            // Packets are cached even when the sequence check below throws, so an out-of-order
            // packet is still kept under its own number for the completeness check.
            UsbCacheManager.AddCurrentPackage(cacheType, respbytes.PackNo, respbytes.Content);

            // A first packet only 32 bytes long, whose content equals what was sent, is an echoed
            // refusal from the key. It is reported as NACK rather than as data.
            if (seqno == 0 && respbytes.PLen == 32)
            {
                byte[] ackRecvBuf = new byte[32];
                Array.Copy(recvbuf, 0, ackRecvBuf, 0, 32);
                if (ProtocolHelper.IsByteArrayEqual(((CommonCommand32BytesStructure)StructArrayConvert.BytesToStuct(ackRecvBuf, typeof(CommonCommand32BytesStructure))).Content, sentcontent))
                    throw new Exception("The current key return NACK");
            }
            // Any gap in the sequence throws. The receiving loop then jumps its counter past the
            // packet that did arrive.
            if (respbytes.PackNo != seqno)
            {
                throw new Exception("The received packages is not continuous.");
            }
        }

        private bool VerifyMultiplePackCheckSum(byte[] logEvents, ref byte[] verifiedLogEvents)
        {
            // The body is used as received. Only the final 16 bytes are AES-decrypted with R_XOR_K
            // before the checksum runs over the combined buffer. The input must be at least 16
            // bytes long.
            byte[] verifyContent = new byte[logEvents.Length - 16];
            byte[] lastPackEncrypted = new byte[16];
            Array.Copy(logEvents, 0, verifyContent, 0, logEvents.Length - 16);
            Array.Copy(logEvents, logEvents.Length - 16, lastPackEncrypted, 0, 16);
            byte[] bb = ProtocolHelper.AESDecrypt(lastPackEncrypted, parameterManager.R_XOR_K);
            byte[] cc = ProtocolHelper.CombineBytes(verifyContent, bb);
            byte ss = ProtocolHelper.CheckSum(cc);
            // The checksum byte is the last byte of the combined buffer. A mismatch throws, so
            // this method never returns false.
            if (cc[cc.Length - 1] != ss)
            {
                throw new Exception("The checksum of log is not correct.");
            }
            else
            {
                // Callers parse this decrypted combination, not allmessages. allmessages is still
                // what gets echoed in the closing command.
                verifiedLogEvents = cc;
                return true;
            }
        }

        private void WriteLogsAndEvents(EnumCommandsType cmdType, object o)
        {
            string newline = "====================================================";
            Logger.WriteCommand(newline);
            Logger.WriteCommand("Log or event bytes");
            Logger.WriteCommand(newline);
            int k = 0;

            if (o == null)
            {
            }
            else
            {
                TimeSpan startTime = new TimeSpan(DateTime.Now.Ticks);
                if (cmdType == EnumCommandsType.GetUserKeyLogs1)
                {
                    UserKeyLogsStructure logStruct = (UserKeyLogsStructure)o;
                    // This indexes Logs[0] through Logs[999], so the structure must hold at least
                    // 1000 entries.
                    for (int i = 1; i <= 1000; i++)
                    {
                        {
                            Logger.WriteCommand(string.Format("Line {0}: ", k++));
                            Logger.WriteCommand(ProtocolHelper.ToHexString(StructArrayConvert.StructToBytes(logStruct.Logs[i - 1])));
                        }
                        Logger.WriteCommand(Environment.NewLine);
                    }
                    Logger.WriteCommand("Timespan for showing GetUserKeyLogs1 = " + ProtocolHelper.CalcDurationSeconds(startTime, new TimeSpan(DateTime.Now.Ticks)));
                    Logger.WriteCommand(newline);
                }
                else if (cmdType == EnumCommandsType.GetLockLogs1)
                {
                    Dictionary<byte[], List<LockLogStructure>> logStruct = (Dictionary<byte[], List<LockLogStructure>>)o;
                    // The timing line is written once per lock, after that lock's entries, not
                    // once at the end.
                    foreach (KeyValuePair<byte[], List<LockLogStructure>> e in logStruct)
                    {
                        List<LockLogStructure> l = e.Value;
                        foreach (LockLogStructure item in l)
                        {
                            Logger.WriteCommand(string.Format("Line {0}: ", k++));
                            Logger.WriteCommand(ProtocolHelper.ToHexString(StructArrayConvert.StructToBytes(item)));
                            Logger.WriteCommand(Environment.NewLine);
                        }
                        Logger.WriteCommand("Timespan for showing GetLockLogs1 = " + ProtocolHelper.CalcDurationSeconds(startTime, new TimeSpan(DateTime.Now.Ticks)));
                        Logger.WriteCommand(newline);
                    }
                }
                else if (cmdType == EnumCommandsType.GetLockEvents1)
                {
                    List<LockEventStructure> eventStruct = (List<LockEventStructure>)o;
                    foreach (LockEventStructure item in eventStruct)
                    {
                        {
                            Logger.WriteCommand(string.Format("Line {0}: ", k++));
                            Logger.WriteCommand(ProtocolHelper.ToHexString(StructArrayConvert.StructToBytes(item)));
                            Logger.WriteCommand(Environment.NewLine);
                        }

                    }
                    Logger.WriteCommand("Timespan for showing GetLockEvents1 = " + ProtocolHelper.CalcDurationSeconds(startTime, new TimeSpan(DateTime.Now.Ticks)));
                    Logger.WriteCommand(newline);
                }
            }
        }

        /// <summary>
        /// Returns null when the list is empty or nothing matches. The caller then queries the
        /// database.
        /// </summary>
        private KeyInformation SearchKeyInfoInDict(byte[] keyId)
        {
            KeyInformation newKeyInfo = null;
            if (keyList != null && keyList.Count > 0)
            {
                newKeyInfo = keyList.Find(k => ProtocolHelper.IsByteArrayEqual(k.KeySysName, keyId));
            }
            return newKeyInfo;
        }
    }
}
