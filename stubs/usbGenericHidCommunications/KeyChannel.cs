// The key commands of the simulated encoder (SimulatedEncoder.cs), part of the HID stand-in: the
// encoder passes them to the key in its slot (KeySlot.cs) and answers with what the key says. The
// key's own content inside a frame is encrypted with R_XOR_K. A refused frame is sent back unchanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dormenia.Common.Enums;

namespace usbGenericHidCommunications
{
    class KeyChannel
    {
        byte[] rxk;
        byte lastCommand;       // the last frame the key accepted
        byte[] lastAnswer;      // the key's last answer, which a confirm frame must send back
        byte[] image;           // the stream last sent
        byte[] weeklyPart;
        List<byte> blackListData = new List<byte>();

        /// <summary>
        /// The frames the encoder answers with, none when the key gives no answer.
        /// </summary>
        internal List<byte[]> Answer(byte[] frame, byte[] channelKey)
        {
            rxk = channelKey;
            KeySlot key = KeySlot.Load();
            EnumCommandsType cmd = (EnumCommandsType)frame[1];
            if (key == null)
                return Nack(frame);
            List<byte[]> answer;
            switch (cmd)
            {
                case EnumCommandsType.HandShakeWithKey1:
                    lastAnswer = key.HandShakeAnswer();
                    answer = Reply(frame, lastAnswer);
                    break;
                case EnumCommandsType.HandShakeWithKey3:
                    answer = Confirm(frame, lastAnswer);
                    break;

                case EnumCommandsType.InitializeUserKey1:
                    answer = Step1(frame, key.Hardware == KeySlot.UserKey && key.Is(KeySlot.Blank, KeySlot.UserKey));
                    break;
                case EnumCommandsType.InitializeTransferKey1:
                    answer = Step1(frame, key.Hardware == KeySlot.TransferKey && key.Is(KeySlot.Blank, KeySlot.TransferKey));
                    break;
                case EnumCommandsType.SetTimeToUserKey1:
                case EnumCommandsType.SetTemporaryAccessRight1:
                case EnumCommandsType.SetPermanentAccessRight1:
                case EnumCommandsType.SetWeeklyAccessRight1:
                case EnumCommandsType.DeleteAccessRight1:
                case EnumCommandsType.SetUserKeyDaylight1:
                    answer = Step1(frame, key.Is(KeySlot.UserKey));
                    break;
                case EnumCommandsType.SetTimeToTransferKey1:
                case EnumCommandsType.WriteBlankLocksToTransferKey1:
                case EnumCommandsType.WriteBlackListToTransferKey1:
                case EnumCommandsType.DeleteLock1:
                    answer = Step1(frame, key.Is(KeySlot.TransferKey));
                    break;

                case EnumCommandsType.GetUserKeyBatteryStatus1:
                    answer = Query(frame, key.Is(KeySlot.UserKey), new byte[] { key.Battery });
                    break;
                case EnumCommandsType.GetTransferKeyBatteryStatus1:
                    answer = Query(frame, key.Is(KeySlot.TransferKey), new byte[] { key.Battery });
                    break;
                case EnumCommandsType.GetUserKeyVersion1:
                    // the same command asks the time when its content code is 0x5A
                    answer = Query(frame, key.Is(KeySlot.UserKey), Inner(frame)[0] == 0x5A ? TimeAnswer(key) : Encoding.ASCII.GetBytes(key.Version));
                    break;
                case EnumCommandsType.GetTransferKeyVersion1:
                    answer = Query(frame, key.Is(KeySlot.TransferKey), Encoding.ASCII.GetString(Inner(frame), 0, 2) == "PZ" ? TimeAnswer(key) : Encoding.ASCII.GetBytes(key.Version));
                    break;
                case EnumCommandsType.GetTransferKeyStatus1:
                    answer = Query(frame, key.Is(KeySlot.TransferKey), StatusAnswer(key));
                    break;
                case EnumCommandsType.GetUserKeyBatteryStatus2:
                case EnumCommandsType.GetUserKeyVersion2:
                case EnumCommandsType.GetTransferKeyBatteryStatus2:
                case EnumCommandsType.GetTransferKeyVersion2:
                case EnumCommandsType.GetTransferKeyStatus2:
                    answer = Confirm(frame, lastAnswer);
                    break;

                case EnumCommandsType.InitializeUserKey2:
                case EnumCommandsType.InitializeTransferKey2:
                    answer = Data(frame, key, data => key.Initialize(cmd == EnumCommandsType.InitializeUserKey2 ? KeySlot.UserKey : KeySlot.TransferKey, data));
                    break;
                case EnumCommandsType.SetTimeToUserKey2:
                case EnumCommandsType.SetTimeToTransferKey2:
                    answer = Data(frame, key, data => key.ClockOffset = (long)(KeySlot.DateFromBytes(data, cmd == EnumCommandsType.SetTimeToUserKey2 ? data[5] : 0) - DateTime.Now).TotalSeconds);
                    break;
                case EnumCommandsType.SetTemporaryAccessRight2:
                case EnumCommandsType.SetPermanentAccessRight2:
                    answer = Data(frame, key, data => AddRight(key, cmd == EnumCommandsType.SetTemporaryAccessRight2 ? "Temporary" : "Permanent", SimulatedEncoder.Slice(data, 0, 32)));
                    break;
                case EnumCommandsType.SetWeeklyAccessRight2:
                    weeklyPart = SimulatedEncoder.Slice(frame, 3, 56);
                    answer = Data(frame, key, null);
                    break;
                case EnumCommandsType.SetWeeklyAccessRight3:
                    answer = Data(frame, key, data => AddRight(key, "Weekly",
                        SimulatedEncoder.Decrypt(weeklyPart.Concat(SimulatedEncoder.Slice(frame, 3, 56)).ToArray(), rxk)));
                    break;
                case EnumCommandsType.DeleteAccessRight2:
                    answer = Data(frame, key, data => key.Rights.RemoveAll(r => r.Lock == KeySlot.Hex(SimulatedEncoder.Slice(data, 0, 3))));
                    break;
                case EnumCommandsType.SetUserKeyDaylight2:
                    answer = Data(frame, key, data => key.Daylight = KeySlot.Hex(data));
                    break;
                case EnumCommandsType.WriteBlankLocksToTransferKey2:
                    answer = Data(frame, key, data => WriteLock(key, data));
                    break;
                case EnumCommandsType.DeleteLock2:
                    answer = Data(frame, key, data => key.DeleteLocks.Add(new KeyLock { Name = KeySlot.Hex(SimulatedEncoder.Slice(data, 0, 3)), Code = KeySlot.Hex(SimulatedEncoder.Slice(data, 3, 16)) }));
                    break;
                case EnumCommandsType.WriteBlackListToTransferKey2:
                    answer = BlackListPack(frame, key);
                    break;

                case EnumCommandsType.GetUserKeyLogs1:
                    answer = Stream(frame, key.Is(KeySlot.UserKey), () => UserLogImage(key));
                    break;
                case EnumCommandsType.GetLockLogs1:
                    answer = Stream(frame, key.Is(KeySlot.TransferKey) && key.LockLogs.Count > 0, () => LockLogImage(key.LockLogs[0]));
                    break;
                case EnumCommandsType.GetLockEvents1:
                    answer = Stream(frame, key.Is(KeySlot.TransferKey), () => EventImage(key));
                    break;
                case EnumCommandsType.GetUserKeyLogs2:
                    answer = StreamConfirm(frame, key, () => key.Logs.Clear());
                    break;
                case EnumCommandsType.GetLockLogs2:
                    answer = StreamConfirm(frame, key, () => key.LockLogs.RemoveAt(0));
                    break;
                case EnumCommandsType.GetLockEvents2:
                    answer = StreamConfirm(frame, key, () => key.Events.Clear());
                    break;

                case EnumCommandsType.EraseUserKey:
                case EnumCommandsType.EraseTransferKey:
                    if (key.Hardware != (cmd == EnumCommandsType.EraseUserKey ? KeySlot.UserKey : KeySlot.TransferKey) || key.Is(KeySlot.Blocked) || Inner(frame) == null)
                    {
                        answer = Nack(frame);
                        break;
                    }
                    key.Erase();
                    key.Save();
                    answer = Ack(frame);
                    break;
                default:
                    answer = new List<byte[]>();
                    break;
            }
            if (answer.Count > 0 && answer[0][1] != frame[1])
                lastCommand = frame[1];
            return answer;
        }

        /// <summary>
        /// The key's content in a 32-byte frame, decrypted; null when its checksum is wrong.
        /// </summary>
        byte[] Inner(byte[] frame)
        {
            byte[] inner = SimulatedEncoder.Decrypt(SimulatedEncoder.Slice(frame, 7, 16), rxk);
            return inner[15] == SimulatedEncoder.Sum(inner) ? inner : null;
        }

        List<byte[]> Step1(byte[] frame, bool accepted)
        {
            if (!accepted || Inner(frame) == null)
                return Nack(frame);
            return Reply(frame, KeyAnswer(Encoding.ASCII.GetBytes("ACK")));
        }

        List<byte[]> Query(byte[] frame, bool accepted, byte[] data)
        {
            if (!accepted || Inner(frame) == null)
                return Nack(frame);
            lastAnswer = KeyAnswer(data);
            return Reply(frame, lastAnswer);
        }

        /// <summary>
        /// A confirm frame sends back the key's last answer, encrypted once more.
        /// </summary>
        List<byte[]> Confirm(byte[] frame, byte[] expected)
        {
            byte[] sent = SimulatedEncoder.Decrypt(SimulatedEncoder.Slice(frame, 7, 16), rxk);
            if (expected == null || !sent.SequenceEqual(expected))
                return Nack(frame);
            return Ack(frame);
        }

        /// <summary>
        /// The second step of a key command carries the data; it is taken only right after its first
        /// step, and the key answers with the frame's content encrypted once more.
        /// </summary>
        List<byte[]> Data(byte[] frame, KeySlot key, Action<byte[]> apply)
        {
            if (lastCommand != frame[1] - 2)
                return Nack(frame);
            byte[] data = frame[2] == 64
                ? SimulatedEncoder.Decrypt(SimulatedEncoder.Slice(frame, 3, 48), rxk)
                : SimulatedEncoder.Decrypt(SimulatedEncoder.Slice(frame, 7, 16), rxk);
            try
            {
                if (apply != null)
                {
                    apply(data);
                    key.Save();
                }
            }
            catch (Exception)
            {
                return Nack(frame);
            }
            return Reply(frame, SimulatedEncoder.Encrypt(SimulatedEncoder.Slice(frame, 7, 16), rxk));
        }

        void AddRight(KeySlot key, string type, byte[] data)
        {
            if (data[data.Length - 1] != SimulatedEncoder.Sum(data))
                throw new ArgumentException("The checksum of the access right is wrong.");
            KeyRight right = new KeyRight { Type = type, Lock = KeySlot.Hex(SimulatedEncoder.Slice(data, 0, 3)), Code = KeySlot.Hex(SimulatedEncoder.Slice(data, 3, 16)) };
            if (type != "Permanent")
            {
                right.Start = KeySlot.Hex(SimulatedEncoder.Slice(data, 19, 4));
                right.End = KeySlot.Hex(SimulatedEncoder.Slice(data, 23, 4));
            }
            if (type == "Temporary")
                right.Dst = data[27];
            if (type == "Weekly")
                right.Slices = KeySlot.Hex(SimulatedEncoder.Slice(data, 27, 70));
            key.Rights.RemoveAll(r => r.Lock == right.Lock);
            key.Rights.Add(right);
        }

        /// <summary>
        /// A blank lock written to a transfer key is initialized when the key visits it, which the key
        /// records as an insert event naming the lock.
        /// </summary>
        void WriteLock(KeySlot key, byte[] data)
        {
            KeyLock lockInfo = new KeyLock
            {
                Name = KeySlot.Hex(SimulatedEncoder.Slice(data, 0, 3)),
                Code = KeySlot.Hex(SimulatedEncoder.Slice(data, 3, 16)),
                Group = KeySlot.Hex(SimulatedEncoder.Slice(data, 19, 3)),
                GroupCode = KeySlot.Hex(SimulatedEncoder.Slice(data, 22, 16))
            };
            key.InitLocks.RemoveAll(l => l.Name == lockInfo.Name);
            key.InitLocks.Add(lockInfo);
            key.Events.Add(new KeyEvent { Type = 0, Time = KeySlot.TimeText(key.Now), Lock = lockInfo.Name });
        }

        /// <summary>
        /// The blacklist comes in 64-byte packs with no answer, the last one in a 32-byte frame; then
        /// the key takes the whole 512-byte list (lock name, 100 key names, checksum) and answers once.
        /// </summary>
        List<byte[]> BlackListPack(byte[] frame, KeySlot key)
        {
            bool first = lastCommand == frame[1] - 2;
            if (!first && lastCommand != frame[1])
                return Nack(frame);
            if (first)
                blackListData.Clear();
            lastCommand = frame[1];
            if (frame[2] == 64)
            {
                blackListData.AddRange(SimulatedEncoder.Slice(frame, 3, 56));
                return new List<byte[]>();
            }
            blackListData.AddRange(SimulatedEncoder.Slice(frame, 3, 28));
            byte[] list = SimulatedEncoder.Decrypt(SimulatedEncoder.Slice(blackListData.ToArray(), 0, 512), rxk);
            if (list[511] != SimulatedEncoder.Sum(list))
                return Nack(frame);
            List<string> keys = new List<string>();
            for (int i = 3; i + 5 <= 503; i += 5)
            {
                byte[] name = SimulatedEncoder.Slice(list, i, 5);
                if (name.Any(b => b != 0))
                    keys.Add(KeySlot.Hex(name));
            }
            key.BlackList.Add(new KeyBlackList { Lock = KeySlot.Hex(SimulatedEncoder.Slice(list, 0, 3)), Keys = string.Join(",", keys) });
            key.Save();
            return Ack(frame);
        }

        List<byte[]> Stream(byte[] frame, bool accepted, Func<byte[]> makeImage)
        {
            if (!accepted || Inner(frame) == null)
                return Nack(frame);
            image = makeImage();
            List<byte[]> packs = new List<byte[]>();
            for (int i = 0; i * 56 < image.Length; i++)
            {
                byte[] pack = new byte[64];
                pack[0] = (byte)i;
                pack[1] = (byte)(frame[1] + 1);
                pack[2] = 64;
                Array.Copy(image, i * 56, pack, 3, Math.Min(56, image.Length - i * 56));
                pack[63] = SimulatedEncoder.Sum(pack);
                packs.Add(pack);
            }
            return packs;
        }

        /// <summary>
        /// The closing frame sends back the first 16 bytes of the stream; then the key lets go of what
        /// it sent.
        /// </summary>
        List<byte[]> StreamConfirm(byte[] frame, KeySlot key, Action done)
        {
            List<byte[]> answer = Confirm(frame, image == null ? null : SimulatedEncoder.Slice(image, 0, 16));
            if (answer[0][1] != frame[1])
            {
                done();
                key.Save();
                image = null;
            }
            return answer;
        }

        /// <summary>
        /// 1000 logs of 9 bytes (date, lock, result, counter), empty ones FF, 7 spare bytes and a
        /// checksum; the last 16 bytes encrypted.
        /// </summary>
        byte[] UserLogImage(KeySlot key)
        {
            byte[] image = SimulatedEncoder.Fill(9008, 0xFF);
            for (int i = 0; i < key.Logs.Count && i < 1000; i++)
            {
                KeyLog log = key.Logs[i];
                Array.Copy(KeySlot.DateBytes(KeySlot.ParseTime(log.Time)), 0, image, i * 9, 4);
                Array.Copy(KeySlot.Bytes(log.Lock, 3), 0, image, i * 9 + 4, 3);
                image[i * 9 + 7] = log.Result;
                image[i * 9 + 8] = log.Counter;
            }
            return Seal(image, 7);
        }

        /// <summary>
        /// Count, lock name, 11 filler bytes, 1000 logs of 10 bytes (date, key, result), 15 spare
        /// bytes and a checksum; the last 16 bytes encrypted.
        /// </summary>
        byte[] LockLogImage(KeyLockLogs set)
        {
            byte[] image = SimulatedEncoder.Fill(10032, 0xFF);
            Array.Copy(BitConverter.GetBytes((ushort)set.Logs.Count), 0, image, 0, 2);
            Array.Copy(KeySlot.Bytes(set.Lock, 3), 0, image, 2, 3);
            Array.Copy(new byte[11], 0, image, 5, 11);
            for (int i = 0; i < set.Logs.Count && i < 1000; i++)
            {
                KeyLockLog log = set.Logs[i];
                Array.Copy(KeySlot.DateBytes(KeySlot.ParseTime(log.Time)), 0, image, 16 + i * 10, 4);
                Array.Copy(KeySlot.Bytes(log.Key, 5), 0, image, 16 + i * 10 + 4, 5);
                image[16 + i * 10 + 9] = log.Result;
            }
            return Seal(image, 15);
        }

        /// <summary>
        /// 1750 events of 8 bytes (date, lock, status) in four blocks of 500 by type, 15 spare bytes
        /// and a checksum; the last 16 bytes encrypted.
        /// </summary>
        byte[] EventImage(KeySlot key)
        {
            byte[] image = SimulatedEncoder.Fill(14016, 0xFF);
            int[] next = new int[] { 0, 500, 1000, 1500 };
            foreach (KeyEvent evt in key.Events)
            {
                int i = next[Math.Min((int)evt.Type, 3)]++;
                if (i >= 1750 || (evt.Type < 3 && i >= 500 * (evt.Type + 1)))
                    continue;
                Array.Copy(KeySlot.DateBytes(KeySlot.ParseTime(evt.Time)), 0, image, i * 8, 4);
                Array.Copy(KeySlot.Bytes(evt.Lock, 3), 0, image, i * 8 + 4, 3);
                image[i * 8 + 7] = evt.Status;
            }
            return Seal(image, 15);
        }

        /// <summary>
        /// Zeroes the spare bytes, sets the checksum and encrypts the last 16 bytes.
        /// </summary>
        byte[] Seal(byte[] image, int spare)
        {
            Array.Copy(new byte[spare], 0, image, image.Length - 1 - spare, spare);
            image[image.Length - 1] = SimulatedEncoder.Sum(image);
            byte[] last = SimulatedEncoder.Encrypt(SimulatedEncoder.Slice(image, image.Length - 16, 16), rxk);
            Array.Copy(last, 0, image, image.Length - 16, 16);
            return image;
        }

        static byte[] TimeAnswer(KeySlot key)
        {
            return Encoding.ASCII.GetBytes(key.Now.ToString("yyyyMMddHHmm"));
        }

        static byte[] StatusAnswer(KeySlot key)
        {
            byte[] status = new byte[11];
            ushort[] counts = new ushort[] { (ushort)key.InitLocks.Count, (ushort)key.DeleteLocks.Count, (ushort)key.BlackList.Count, (ushort)key.LockLogs.Count, (ushort)key.Events.Count };
            for (int i = 0; i < counts.Length; i++)
                Array.Copy(BitConverter.GetBytes(counts[i]), 0, status, i * 2, 2);
            status[10] = 0x01;
            return status;
        }

        /// <summary>
        /// The key's 16-byte answer: data, zeros, checksum, encrypted with R_XOR_K.
        /// </summary>
        byte[] KeyAnswer(byte[] data)
        {
            byte[] answer = SimulatedEncoder.Slice(data, 0, 16);
            answer[15] = SimulatedEncoder.Sum(answer);
            return SimulatedEncoder.Encrypt(answer, rxk);
        }

        static List<byte[]> Reply(byte[] frame, byte[] content)
        {
            byte[] reply = new byte[32];
            reply[1] = (byte)(frame[1] + 1);
            reply[2] = 32;
            Array.Copy(content, 0, reply, 7, 16);
            reply[31] = SimulatedEncoder.Sum(reply);
            return new List<byte[]> { reply };
        }

        static List<byte[]> Ack(byte[] frame)
        {
            return Reply(frame, SimulatedEncoder.Slice(Encoding.ASCII.GetBytes("ACK"), 0, 16));
        }

        static List<byte[]> Nack(byte[] frame)
        {
            return new List<byte[]> { SimulatedEncoder.Slice(frame, 0, frame[2]) };
        }
    }
}
