using System;
using System.Collections.Generic;
using System.Text;
using Dormenia.Common;
using Dormenia.Common.Enums;
using Dormenia.Communication.Protocol;

namespace Dormenia.Communication
{
    /// <summary>
    /// The protocol's keys, and the parameters a command takes besides those its caller gives: the
    /// random numbers and keys of the encoder handshake, the program id, the key's last answer that a
    /// confirm frame sends back, and the key the data for a key is encrypted with.
    /// </summary>
    public class CommandParameterManager
    {
        /// <summary>
        /// The key an encoder leaves the factory with; its handshake answer says PasswordType 0 while
        /// it still holds it.
        /// </summary>
        private static readonly byte[] defaultROFD = new byte[] { 0x52, 0x4F, 0x46, 0x44, 0x1A, 0x7C, 0x33, 0xE5, 0x08, 0xB1, 0x6D, 0x42, 0x9F, 0x27, 0xC4, 0x5E };

        /// <summary>
        /// The key handshake step 3 gives an encoder in place of its factory key (PasswordType 1).
        /// </summary>
        private static readonly byte[] encoderNewKey = new byte[] { 0x4E, 0x4B, 0x45, 0x59, 0xD3, 0x61, 0x0F, 0x98, 0x2B, 0xE7, 0x54, 0xA6, 0x13, 0xCC, 0x70, 0x89 };

        /// <summary>
        /// The key the content for and from a key is encrypted with inside the encoder's frames.
        /// </summary>
        private static readonly byte[] rXorK = new byte[] { 0x52, 0x58, 0x4B, 0x31, 0x64, 0xF2, 0x3D, 0x87, 0xA0, 0x1E, 0xB9, 0x46, 0x7A, 0xD5, 0x02, 0xEB };

        private byte[] keyPassword = new byte[16];
        private HandShakeWithKeyContentStructure1 keyStructure;

        public byte[] DefaultROFD
        {
            get { return defaultROFD; }
        }

        public byte[] EncoderNewKey
        {
            get { return encoderNewKey; }
        }

        /// <summary>
        /// The key the encoder's frames are encrypted with until the handshake sets another.
        /// </summary>
        public byte[] AESKey
        {
            get { return defaultROFD; }
        }

        /// <summary>
        /// Sixteen zero bytes: the system password is read from the database when first needed.
        /// </summary>
        public byte[] SysPwd
        {
            get { return new byte[16]; }
        }

        public byte[] R_XOR_K
        {
            get { return rXorK; }
        }

        /// <summary>
        /// The current key's password, its system code.
        /// </summary>
        public byte[] KeyPassword
        {
            get { return keyPassword; }
            set { keyPassword = value; }
        }

        /// <summary>
        /// The current key's answer to the key handshake.
        /// </summary>
        public HandShakeWithKeyContentStructure1 KeyStructure
        {
            get { return keyStructure; }
            set { keyStructure = value; }
        }

        /// <summary>
        /// Adds what the command needs beyond the caller's parameters. recvbuf is the answer to the
        /// step before (for a log or event stream's closing command, the whole stream).
        /// </summary>
        public void GetCommandParameter(EnumCommandsType cmdType, ref Dictionary<string, object> parameters, byte[] recvbuf, Int64 progId = 0)
        {
            switch (cmdType)
            {
                case EnumCommandsType.HandShakeWithEncoder1:
                    parameters["RandomNumber"] = ProtocolHelper.GetRandomNumber();
                    break;
                case EnumCommandsType.HandShakeWithEncoder2:
                    parameters["ProgId"] = Encoding.ASCII.GetBytes(progId.ToString());
                    break;
                case EnumCommandsType.HandShakeWithEncoder3:
                    parameters["NewAESKey"] = encoderNewKey;
                    break;
                case EnumCommandsType.HandShakeWithEncoder5:
                    byte[] sessionKey = new byte[16];
                    using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(sessionKey);
                    }
                    parameters["SessionKey"] = sessionKey;
                    break;
                // a confirm sends back the key's answer to the step before
                case EnumCommandsType.HandShakeWithKey3:
                case EnumCommandsType.GetUserKeyBatteryStatus2:
                case EnumCommandsType.GetUserKeyVersion2:
                case EnumCommandsType.GetTransferKeyVersion2:
                case EnumCommandsType.GetTransferKeyBatteryStatus2:
                case EnumCommandsType.GetTransferKeyStatus2:
                    parameters["Confirm"] = ((CommonCommand32BytesStructure)StructArrayConvert.BytesToStuct(recvbuf, typeof(CommonCommand32BytesStructure))).Content;
                    break;
                // the closing command of a stream sends back its first 16 bytes
                case EnumCommandsType.GetUserKeyLogs2:
                case EnumCommandsType.GetLockLogs2:
                case EnumCommandsType.GetLockEvents2:
                    byte[] first = new byte[16];
                    Array.Copy(recvbuf, first, 16);
                    parameters["Confirm"] = first;
                    break;
                // the data for a key; the key answers with it encrypted once more
                case EnumCommandsType.SetTemporaryAccessRight2:
                case EnumCommandsType.SetPermanentAccessRight2:
                case EnumCommandsType.SetWeeklyAccessRight2:
                case EnumCommandsType.SetWeeklyAccessRight3:
                case EnumCommandsType.DeleteAccessRight2:
                case EnumCommandsType.InitializeUserKey2:
                case EnumCommandsType.SetTimeToUserKey2:
                case EnumCommandsType.SetUserKeyDaylight2:
                case EnumCommandsType.InitializeTransferKey2:
                case EnumCommandsType.SetTimeToTransferKey2:
                case EnumCommandsType.WriteBlankLocksToTransferKey2:
                case EnumCommandsType.DeleteLock2:
                    parameters["PwdKey"] = rXorK;
                    break;
            }
        }
    }
}
