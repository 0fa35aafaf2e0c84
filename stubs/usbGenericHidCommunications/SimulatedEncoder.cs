// The simulated encoder behind the HID stand-in (usbGenericHidCommunication.cs): a plain stand-in for
// the USB encoder device, which can't be had here. It answers the frames 002 builds
// (Protocol/*.cs, CommandsFactory, ACEncoderBridge) from its own state: its handshake key, program id
// and session key, and the key in its slot (KeySlot.cs). Its factory key and the key-channel key
// (R_XOR_K) are the ones 002's CommandParameterManager defines.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using Dormenia.Common.Enums;

namespace usbGenericHidCommunications
{
    public class SimulatedEncoder
    {
        static byte[] factoryKey;
        static byte[] channelKey;

        // kept by the encoder across sessions
        int passwordType = 0;           // 0: it still holds the factory key, 1: the host gave it a new key
        byte[] password;
        int encoderId = 1;
        byte[] progId = Fill(16, 0xFF);  // all FF until a host gives it a program id
        byte[] firmware = new byte[] { 0x01, 0x00, 0x02, 0x05 };
        bool ledOn = false;

        // the current session
        byte[] currentKey;
        readonly KeyChannel keyChannel = new KeyChannel();
        readonly Queue<byte[]> reports = new Queue<byte[]>();

        /// <summary>
        /// The factory key and R_XOR_K, read once from 002's CommandParameterManager.
        /// </summary>
        static void LoadHostKeys()
        {
            if (factoryKey != null)
                return;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType("Dormenia.Communication.CommandParameterManager");
                if (type == null)
                    continue;
                object manager = Activator.CreateInstance(type);
                channelKey = (byte[])type.GetProperty("R_XOR_K").GetValue(manager, null);
                factoryKey = (byte[])type.GetProperty("DefaultROFD").GetValue(manager, null);
                return;
            }
            throw new InvalidOperationException("Dormenia.Communication is not loaded, so the encoder has no factory key.");
        }

        /// <summary>
        /// Unplugging ends the session; what the encoder keeps stays.
        /// </summary>
        internal void Reset()
        {
            currentKey = null;
            reports.Clear();
        }

        internal byte[] NextReport()
        {
            return reports.Count > 0 ? reports.Dequeue() : null;
        }

        /// <summary>
        /// Takes the 64 bytes of one output report. The first two handshake steps come in clear, every
        /// other frame encrypted with the current key; a frame that fits neither gets no answer.
        /// </summary>
        internal void Receive(byte[] payload)
        {
            LoadHostKeys();
            if (password == null)
                password = factoryKey;
            reports.Clear();
            byte cmd = payload[1];
            if ((cmd == (byte)EnumCommandsType.HandShakeWithEncoder1 || cmd == (byte)EnumCommandsType.HandShakeWithEncoder2)
                && IsValidFrame(payload))
            {
                Dispatch(payload, null);
                return;
            }
            if (currentKey == null)
                return;
            byte[] frame = Decrypt(payload, currentKey);
            if (IsValidFrame(frame))
                Dispatch(frame, currentKey);
        }

        void Dispatch(byte[] frame, byte[] key)
        {
            EnumCommandsType cmd = (EnumCommandsType)frame[1];
            byte[] content = Slice(frame, 7, 16);
            switch (cmd)
            {
                case EnumCommandsType.HandShakeWithEncoder1:
                    HandShake1(frame);
                    break;
                case EnumCommandsType.HandShakeWithEncoder2:
                    // the program id comes as ASCII digits; anything else leaves the stored one
                    string id = System.Text.Encoding.ASCII.GetString(content).TrimEnd('\0');
                    if (id.Length > 0 && id.Trim("0123456789".ToCharArray()).Length == 0)
                        progId = Pad(content, 16);
                    currentKey = password;
                    Answer16(frame, password, null);
                    break;
                case EnumCommandsType.HandShakeWithEncoder3:
                    Answer16(frame, key, null);
                    password = content;
                    passwordType = 1;
                    currentKey = password;
                    break;
                case EnumCommandsType.HandShakeWithEncoder5:
                    Answer16(frame, key, null);
                    currentKey = content;
                    break;
                case EnumCommandsType.HandShakeWithEncoder6:
                    Answer16(frame, key, firmware);
                    break;
                case EnumCommandsType.SetEncoderLedStatus:
                    ledOn = content[0] == 0x01;
                    Answer16(frame, key, null);
                    break;
                default:
                    try
                    {
                        foreach (byte[] answer in keyChannel.Answer(frame, channelKey))
                            reports.Enqueue(Encrypt(Pad(answer, 64), key));
                    }
                    catch (Exception e)
                    {
                        // a key file that can't be read is a broken key: no answer
                        System.Diagnostics.Trace.WriteLine("simulated encoder: " + e.Message);
                    }
                    break;
            }
        }

        /// <summary>
        /// Step 1 answers in clear: the password type, the encoder's id and random number, the first 8
        /// bytes of AES(key, host random + encoder random) and the program id. Byte 6 of the host's
        /// frame is the host's flag, not part of its random number.
        /// </summary>
        void HandShake1(byte[] frame)
        {
            int hostRandom = BitConverter.ToInt32(frame, 3) & 0x00FFFFFF;
            int randomNumber = new Random().Next(10000);
            byte[] randoms = new byte[16];
            Array.Copy(BitConverter.GetBytes(hostRandom), 0, randoms, 0, 4);
            Array.Copy(BitConverter.GetBytes(randomNumber), 0, randoms, 4, 4);
            byte[] answer = new byte[39];
            answer[1] = 39;
            answer[2] = (byte)(frame[1] + 1);
            Array.Copy(BitConverter.GetBytes(passwordType), 0, answer, 3, 4);
            Array.Copy(BitConverter.GetBytes(encoderId), 0, answer, 7, 4);
            Array.Copy(BitConverter.GetBytes(randomNumber), 0, answer, 11, 4);
            Array.Copy(Encrypt(randoms, password), 0, answer, 15, 8);
            Array.Copy(progId, 0, answer, 23, 16);
            currentKey = password;
            reports.Enqueue(Pad(answer, 64));
        }

        /// <summary>
        /// The encoder's own 16-byte answer: "ACK", and from byte 10 the firmware version when asked.
        /// </summary>
        void Answer16(byte[] frame, byte[] key, byte[] version)
        {
            byte[] answer = new byte[16];
            answer[1] = (byte)(frame[1] + 1);
            answer[2] = 16;
            answer[3] = (byte)'A';
            answer[4] = (byte)'C';
            answer[5] = (byte)'K';
            if (version != null)
                Array.Copy(version, 0, answer, 10, 4);
            answer[15] = Sum(answer);
            reports.Enqueue(Encrypt(Pad(answer, 64), key));
        }

        /// <summary>
        /// PLen (byte 2) is the frame length and the frame's last byte the sum of the bytes before it.
        /// </summary>
        static bool IsValidFrame(byte[] frame)
        {
            int length = frame[2];
            return length >= 16 && length <= frame.Length && Sum(Slice(frame, 0, length)) == frame[length - 1];
        }

        #region bytes and AES

        internal static byte Sum(byte[] bytes)
        {
            byte sum = 0;
            for (int i = 0; i < bytes.Length - 1; i++)
                sum = (byte)(sum + bytes[i]);
            return sum;
        }

        internal static byte[] Slice(byte[] bytes, int start, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(bytes, start, result, 0, Math.Max(0, Math.Min(length, bytes.Length - start)));
            return result;
        }

        internal static byte[] Pad(byte[] bytes, int length)
        {
            return Slice(bytes, 0, Math.Max(length, bytes.Length));
        }

        internal static byte[] Fill(int length, byte value)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
                result[i] = value;
            return result;
        }

        /// <summary>
        /// AES-128, each 16-byte block on its own, a short last block zero-padded.
        /// </summary>
        internal static byte[] Encrypt(byte[] data, byte[] key)
        {
            using (ICryptoTransform transform = Aes128(key).CreateEncryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        internal static byte[] Decrypt(byte[] data, byte[] key)
        {
            using (ICryptoTransform transform = Aes128(key).CreateDecryptor())
                return transform.TransformFinalBlock(data, 0, data.Length - data.Length % 16);
        }

        static SymmetricAlgorithm Aes128(byte[] key)
        {
            SymmetricAlgorithm aes = new RijndaelManaged();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;
            aes.KeySize = 128;
            aes.Key = Slice(key, 0, 16);
            return aes;
        }

        #endregion
    }
}
