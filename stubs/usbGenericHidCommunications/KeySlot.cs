// The key slot of the simulated encoder (SimulatedEncoder.cs), part of the HID stand-in: the key that
// is presented, read from and written back to a plain XML file, and the key's side of the key
// commands. A key is presented by writing the file (the words "blank", "blank transfer" or "blocked"
// will do) and removed by deleting it; the file is ENCODER_KEY_FILE, or encoder-key.xml in the working
// directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Dormenia.Common.Enums;

namespace usbGenericHidCommunications
{
    [XmlRoot("Key")]
    public class KeySlot
    {
        public const string Blank = "Blank";
        public const string UserKey = "UserKey";
        public const string TransferKey = "TransferKey";
        public const string Blocked = "Blocked";

        [XmlAttribute] public string Kind = Blank;
        /// <summary>What the key is made as, UserKey or TransferKey; a blank key stays it.</summary>
        [XmlAttribute] public string Hardware = UserKey;
        [XmlAttribute] public string SysName = "";
        [XmlAttribute] public string SysCode = "";
        /// <summary>The system password the key encrypts its handshake answer with.</summary>
        [XmlAttribute] public string SysPassword = "";
        [XmlAttribute] public byte Role;
        /// <summary>Seconds the key's clock runs ahead of this machine's.</summary>
        [XmlAttribute] public long ClockOffset;
        /// <summary>0 low, 1 full.</summary>
        [XmlAttribute] public byte Battery = 1;
        [XmlAttribute] public string Version = "";
        [XmlAttribute] public string Daylight = "";
        [XmlElement("Right")] public List<KeyRight> Rights = new List<KeyRight>();
        [XmlElement("Log")] public List<KeyLog> Logs = new List<KeyLog>();
        [XmlElement("InitLock")] public List<KeyLock> InitLocks = new List<KeyLock>();
        [XmlElement("DeleteLock")] public List<KeyLock> DeleteLocks = new List<KeyLock>();
        [XmlElement("BlackList")] public List<KeyBlackList> BlackList = new List<KeyBlackList>();
        [XmlElement("LockLogs")] public List<KeyLockLogs> LockLogs = new List<KeyLockLogs>();
        [XmlElement("Event")] public List<KeyEvent> Events = new List<KeyEvent>();

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("ENCODER_KEY_FILE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "encoder-key.xml") : path;
            }
        }

        /// <summary>
        /// The presented key, or null when the slot is empty.
        /// </summary>
        public static KeySlot Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
                return null;
            string text = File.ReadAllText(path).Trim();
            if (text.StartsWith("<"))
            {
                using (StringReader reader = new StringReader(text))
                    return (KeySlot)new XmlSerializer(typeof(KeySlot)).Deserialize(reader);
            }
            KeySlot key = new KeySlot();
            if (text.EndsWith("transfer", StringComparison.OrdinalIgnoreCase))
                key.Hardware = TransferKey;
            if (text.Equals(Blocked, StringComparison.OrdinalIgnoreCase))
            {
                // a key of another system: its answer can't be read with this system's password
                Random random = new Random();
                key.Kind = Blocked;
                key.SysName = Hex(RandomBytes(random, 5));
                key.SysPassword = Hex(RandomBytes(random, 16));
            }
            key.Save();
            return key;
        }

        public void Save()
        {
            using (StreamWriter writer = new StreamWriter(FilePath, false, new UTF8Encoding(false)))
                new XmlSerializer(typeof(KeySlot)).Serialize(writer, this);
        }

        public bool Is(params string[] kinds)
        {
            return kinds.Contains(Kind);
        }

        public DateTime Now
        {
            get { return DateTime.Now.AddSeconds(ClockOffset); }
        }

        /// <summary>
        /// Step 1 of the key handshake: type (UKEY or PKEY as made, WRONGKEY when blocked) and id (the
        /// system name, all 00 on a blank key) in 16 bytes with a checksum, encrypted with an empty
        /// password on a blank key and with the system password on an initialized one.
        /// </summary>
        internal byte[] HandShakeAnswer()
        {
            byte[] answer = new byte[16];
            answer[0] = Kind == Blocked ? (byte)EnumKeyType.WRONGKEY : Hardware == TransferKey ? (byte)EnumKeyType.PKEY : (byte)EnumKeyType.UKEY;
            if (Kind != Blank)
                Array.Copy(Bytes(SysName, 5), 0, answer, 1, 5);
            answer[15] = SimulatedEncoder.Sum(answer);
            return SimulatedEncoder.Encrypt(answer, Kind == Blank ? new byte[16] : Bytes(SysPassword, 16));
        }

        internal void Initialize(string kind, byte[] data)
        {
            Erase();
            Kind = kind;
            SysName = Hex(SimulatedEncoder.Slice(data, 0, 5));
            SysCode = Hex(SimulatedEncoder.Slice(data, 5, 16));
            SysPassword = Hex(SimulatedEncoder.Slice(data, 21, 16));
            Role = kind == TransferKey ? data[37] : (byte)0;
            Version = kind == TransferKey ? "TK 1.04" : "UK 1.02";
        }

        internal void Erase()
        {
            Kind = Blank;
            SysName = SysCode = SysPassword = Daylight = "";
            Role = 0;
            Rights.Clear();
            Logs.Clear();
            InitLocks.Clear();
            DeleteLocks.Clear();
            BlackList.Clear();
            LockLogs.Clear();
            Events.Clear();
        }

        /// <summary>
        /// The date as the locks write it: year-2000 (7 bits), month-1 (4), day-1 (5), hour (8),
        /// minute (8), most significant first.
        /// </summary>
        internal static byte[] DateBytes(DateTime t)
        {
            uint v = (uint)((t.Year - 2000) << 25 | (t.Month - 1) << 21 | (t.Day - 1) << 16 | t.Hour << 8 | t.Minute);
            return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        internal static DateTime DateFromBytes(byte[] b, int second)
        {
            uint v = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
            return new DateTime(2000 + (int)(v >> 25), (int)((v >> 21) & 0x0F) + 1, (int)((v >> 16) & 0x1F) + 1,
                (int)((v >> 8) & 0xFF), (int)(v & 0xFF), second);
        }

        internal static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        internal static string TimeText(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        internal static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        internal static byte[] Bytes(string hex, int length)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length && 2 * i + 1 < hex.Length; i++)
                result[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return result;
        }

        static byte[] RandomBytes(Random random, int length)
        {
            byte[] bytes = new byte[length];
            random.NextBytes(bytes);
            return bytes;
        }
    }

    public class KeyRight
    {
        [XmlAttribute] public string Type;      // Temporary, Permanent, Weekly
        [XmlAttribute] public string Lock;      // lock or lock group id, 3 bytes hex
        [XmlAttribute] public string Code;
        [XmlAttribute] public string Start;     // the 4 date bytes as sent, hex
        [XmlAttribute] public string End;
        [XmlAttribute] public byte Dst;
        [XmlAttribute] public string Slices;    // weekly: 70 bytes hex
    }

    public class KeyLog
    {
        [XmlAttribute] public string Time;      // yyyy-MM-dd HH:mm
        [XmlAttribute] public string Lock;
        [XmlAttribute] public byte Result;
        [XmlAttribute] public byte Counter;
    }

    public class KeyLock
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Code;
        [XmlAttribute] public string Group;
        [XmlAttribute] public string GroupCode;
    }

    public class KeyBlackList
    {
        [XmlAttribute] public string Lock;
        [XmlAttribute] public string Keys;      // key names, hex, comma-separated
    }

    public class KeyLockLogs
    {
        [XmlAttribute] public string Lock;
        [XmlElement("Log")] public List<KeyLockLog> Logs = new List<KeyLockLog>();
    }

    public class KeyLockLog
    {
        [XmlAttribute] public string Time;
        [XmlAttribute] public string Key;
        [XmlAttribute] public byte Result;
    }

    public class KeyEvent
    {
        [XmlAttribute] public byte Type;        // 0 insert, 1 key status, 2 withdraw, 3 failed
        [XmlAttribute] public string Time;
        [XmlAttribute] public string Lock;
        [XmlAttribute] public byte Status;
    }
}
