using System;
using System.Runtime.Serialization;

using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// The key currently in the encoder: its type and its identity on the key (KeySysName,
    /// KeySysCode), with the details the database holds for it. A new object, and one whose name
    /// was cleaned after a failed handshake, reads as NOKEY with an empty system name.
    /// </summary>
    [DataContract]
    public class KeyInformation
    {
        /// <summary>
        /// A key goes to sleep after 2.5 s without a command; SleepTime waits that out.
        /// </summary>
        const int keyTimeout = 2500;
        const int keySleepTime = 3000;

        EnumKeyType keyType;
        byte[] keySysName;
        byte[] keySysCode;
        int keyID;
        int deviceStatusLogID;
        DateTime cDate;
        string nameLang1;
        string keyGroupNameLang1;
        string keyGroupNameLang2;
        string userName;
        string serialNumber;
        string keyFirmVersion;
        int keyBatteryStatus;

        public KeyInformation()
        {
            keyType = EnumKeyType.NOKEY;
            keySysName = new byte[0];
        }

        public KeyInformation(EnumKeyType type, byte[] sysName, byte[] sysCode)
        {
            keyType = type;
            keySysName = sysName;
            keySysCode = sysCode;
        }

        [DataMember]
        public EnumKeyType KeyType
        {
            get { return keyType; }
            set { keyType = value; }
        }
        [DataMember]
        public byte[] KeySysName
        {
            get { return keySysName; }
            set { keySysName = value; }
        }
        [DataMember]
        public byte[] KeySysCode
        {
            get { return keySysCode; }
            set { keySysCode = value; }
        }
        [DataMember]
        public int KeyID
        {
            get { return keyID; }
            set { keyID = value; }
        }
        [DataMember]
        public int DeviceStatusLogID
        {
            get { return deviceStatusLogID; }
            set { deviceStatusLogID = value; }
        }
        [DataMember]
        public DateTime CDate
        {
            get { return cDate; }
            set { cDate = value; }
        }
        [DataMember]
        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        [DataMember]
        public string KeyGroupNameLang1
        {
            get { return keyGroupNameLang1; }
            set { keyGroupNameLang1 = value; }
        }
        [DataMember]
        public string KeyGroupNameLang2
        {
            get { return keyGroupNameLang2; }
            set { keyGroupNameLang2 = value; }
        }
        [DataMember]
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        [DataMember]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        [DataMember]
        public string KeyFirmVersion
        {
            get { return keyFirmVersion; }
            set { keyFirmVersion = value; }
        }
        [DataMember]
        public int KeyBatteryStatus
        {
            get { return keyBatteryStatus; }
            set { keyBatteryStatus = value; }
        }

        /// <summary>
        /// Milliseconds a key stays awake without a command.
        /// </summary>
        public int Timeout
        {
            get { return keyTimeout; }
        }

        /// <summary>
        /// Milliseconds to wait so that a key is surely asleep before handshaking with it again.
        /// </summary>
        public int SleepTime
        {
            get { return keySleepTime; }
        }

        /// <summary>
        /// A blank key reports a system name of all 00 or all FF bytes.
        /// </summary>
        public bool IsBlankKey
        {
            get
            {
                if (keySysName == null || keySysName.Length == 0)
                    return false;
                bool allZero = true;
                bool allFF = true;
                foreach (byte b in keySysName)
                {
                    if (b != 0x00) allZero = false;
                    if (b != 0xFF) allFF = false;
                }
                return allZero || allFF;
            }
        }

        public bool IsUserKey
        {
            get { return keyType == EnumKeyType.UKEY; }
        }

        public bool IsTransferKey
        {
            get { return keyType == EnumKeyType.PKEY; }
        }

        /// <summary>
        /// Copies every value of the given key into this object.
        /// </summary>
        public void Clone(KeyInformation source)
        {
            keyType = source.keyType;
            keySysName = source.keySysName;
            keySysCode = source.keySysCode;
            keyID = source.keyID;
            deviceStatusLogID = source.deviceStatusLogID;
            cDate = source.cDate;
            nameLang1 = source.nameLang1;
            keyGroupNameLang1 = source.keyGroupNameLang1;
            keyGroupNameLang2 = source.keyGroupNameLang2;
            userName = source.userName;
            serialNumber = source.serialNumber;
            keyFirmVersion = source.keyFirmVersion;
            keyBatteryStatus = source.keyBatteryStatus;
        }

        /// <summary>
        /// Makes this object describe the given key alone; the database details are cleared.
        /// </summary>
        public void Reset(byte type, byte[] sysName, byte[] sysCode)
        {
            Clone(new KeyInformation((EnumKeyType)type, sysName, sysCode));
        }

        /// <summary>
        /// Forgets the key after a failed handshake: no key type and an empty system name, so the
        /// next key is never taken for this one.
        /// </summary>
        public void CleanKeySysName()
        {
            keyType = EnumKeyType.NOKEY;
            keySysName = new byte[0];
        }
    }
}
