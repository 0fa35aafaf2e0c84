/*
 * Wraps a generic HID device to exchange reports with a reader, optionally AES-encrypting outgoing
 * payloads and decrypting replies. Byte 0 of each report is kept apart: makeSendPackBuf writes
 * from index 1, and makeRecvBuf drops index 0. sendRecvOneReport is the write-then-read step under
 * the string-returning helpers and sendOnePacketInAES16, while the throwing methods raise
 * exceptions on failure. Payloads are zero-padded to 16-byte multiples for AES-128; sendAESText
 * alone uses AES-256 with a hex key.
 */
using System;
using System.Linq;
using System.Text;
using usbGenericHidCommunications;
using Dormenia.Common;
using Dormenia.Common.Enums;
using AesLib;

namespace Dormenia.Communication
{
    /// <summary>
    /// usb communication encapsulation
    /// preform sending and receiving data report
    /// AES 16-byte encryption and decryption
    /// </summary>
    public class usbReferenceDevice : usbGenericHidCommunication
    {
        static int debugN = 0;
        
        public usbReferenceDevice(int vid, int pid) : base(vid, pid) { }

        public void detachAllUsbDevice()
        {
            if (isDeviceAttached)
            {
                detachUsbDevice();
            }
        }

        /// <summary>
        /// send one report, receive one report, and return reply message
        /// </summary>
        /// <param name="sendbuf"> data packet to send </param>
        /// <param name="recvbuf"> the data packet to be received </param>
        /// <param name="nBytesRead"> max bytes 64, 0 if not succeed </param>
        /// <param name="timeout"> milliseconds </param>
        /// <returns> string.empty if nBytesRead > 0, else error message</returns>
        internal string sendRecvOneReport(byte[] sendbuf, ref byte[] recvbuf, ref int nBytesRead, int timeout = 3 * 1000)
        {
            bool success = writeRawReportToDevice(sendbuf);
            if (!success)
            {
                System.Diagnostics.Debug.WriteLine("Reference Application -> Write report to device failed!");
                return "Write report to device failed!";
            }

            // read the response, packet dsp to pc            
            success = readSingleReportFromDevice(ref recvbuf, ref nBytesRead, timeout);
            if (!success)
                return "Read report to device failed!";

            return string.Empty;
        }

        /// <summary>
        /// Packs or encrypts sendbuf into a fresh report with byte 0 left zero, then writes it
        /// without waiting for a reply; a failed write throws.
        /// </summary>
        public void sendSingleReport(byte[] sendbuf, byte[] AESKey, bool doEncrypt)
        {
            byte[] sendPack = new byte[DeviceInputReportByteLength];            
            makeSendPackBuf(sendbuf, ref sendPack, AESKey, doEncrypt);
            bool success = writeRawReportToDevice(sendPack);
            if (!success)
                 throw new Exception("Failed to send one report to USB device!");
        }

        public void recvSingleReport(ref byte[] recvbuf, byte[] AESKey, ref int nBytesRead, bool doDecrypt, int timeout)
        {
            byte[] recvpack = new byte[DeviceOutReportByteLength];

            if (!readSingleReportFromDevice(ref recvpack, ref nBytesRead, timeout) || nBytesRead == 0)
                throw new Exception("Failed to receive one report from USB device!");

            // Example: 65 bytes read give a 64-byte payload. When decrypting, this length must be
            // a multiple of 16 or makeRecvBuf throws; a read of zero bytes has already thrown
            // above.
            int recvlen = nBytesRead - 1; // deduct package number length     
            recvbuf = new byte[recvlen];

            makeRecvBuf(recvpack, ref recvbuf, recvlen, AESKey, doDecrypt);
        }

        public string sendClearText(string hexText)
        {
            string sendResult;
            int nbytesRecv = 0;
            byte[] rcvBuf = new byte[DeviceInputReportByteLength];
            byte[] sendBuf = new byte[DeviceOutReportByteLength];

            // The hex text is parsed by StringUtil.stringToByteArray and sent unencrypted from
            // index 1. Parsed data longer than the buffer minus one byte makes Array.Copy throw.
            byte[] bytes = StringUtil.stringToByteArray(hexText.ToString());            
            Array.Copy(bytes, 0, sendBuf, 1, bytes.Length); // send buffer has length of 64, nothing need extra to do

            sendResult = sendRecvOneReport(sendBuf, ref rcvBuf, ref nbytesRecv);
            // Fewer than 2 bytes means no payload came back, so the status text is returned
            // instead.
            if (nbytesRecv < 2)
                return sendResult;
            
            // Formats the whole buffer after byte 0 as dash-separated hex such as "0A-FF-00",
            // regardless of how many bytes were actually read.
            byte[] bytes2 = new byte[rcvBuf.Length-1];
            Array.Copy(rcvBuf, 1, bytes2, 0, bytes2.Length);
            sendResult = BitConverter.ToString(bytes2, 0, bytes2.Length);           
            
            return sendResult;
        }

        /// <summary>
        /// Sends the ASCII codes of the characters, not bytes parsed from hex: "1A" becomes 0x31
        /// 0x41.
        /// </summary>
        internal string sendAES16(string hexText, string AESKey, bool doEncryptSend = true, bool doDecryptRecv = false)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(hexText);
            return sendAES16(bytes, AESKey, doEncryptSend, doDecryptRecv);
        }

        /// <summary>
        /// The key string's ASCII bytes become the key. On an error, the error text is returned.
        /// Without decryption, makeRecvBuf replaces rtnAesBytes through ref, so the hex covers
        /// every byte after byte 0 of the reply, not just 16.
        /// </summary>
        internal string sendAES16(byte[] cmdBytes, string AESKey, bool doEncryptSend = true, bool doDecryptRecv = false)
        {
            byte[] AESKeyBytes = System.Text.Encoding.ASCII.GetBytes(AESKey);
            byte[] rtnAesBytes = new byte[16];
            
            string rtnMsg = send16BytesInAES16(cmdBytes, ref rtnAesBytes, AESKeyBytes, doEncryptSend, doDecryptRecv);
            
            if (rtnMsg == null || rtnMsg.Length == 0)
                rtnMsg = BitConverter.ToString(rtnAesBytes);

            return rtnMsg;
        }

        /// <summary>
        /// Reports bad sizes and a zero-byte reply as message strings instead of throwing. On
        /// success, recvbuf receives everything after byte 0, decrypted if asked, and the result is
        /// empty.
        /// </summary>
        internal string send16BytesInAES16(byte[] sendbuf, ref byte[] recvbuf, byte[] AESKey, bool doEncryptSend, bool doDecryptRecv)
        {
            if (sendbuf.Length > 64)
                return "Input parameter error(sendbuf): buf length exceeds 64";
            if (AESKey.Length > 16)
                return "Input parameter error(sendbuf): AES key length > 16";

            int nBytesRead = 0;
            byte[] recvPack = new byte[DeviceInputReportByteLength];
            byte[] sendPack = new byte[DeviceInputReportByteLength];
            makeSendPackBuf(sendbuf, ref sendPack, AESKey, doEncryptSend);
            
            string rtnMsg = sendRecvOneReport(sendPack, ref recvPack, ref nBytesRead);
            if (nBytesRead == 0)
                return rtnMsg;

            makeRecvBuf(recvPack, ref recvbuf, AESKey, doDecryptRecv);

            return string.Empty;
        }


        /// <summary>
        /// Throwing counterpart of send16BytesInAES16 with a caller-chosen reply length and
        /// timeout. It fails when nothing is read or fewer than recvlen bytes arrive, then returns
        /// recvlen bytes taken after byte 0.
        /// </summary>
        public void sendOnePacketInAES16(byte[] sendbuf, ref byte[] recvbuf, int recvlen, byte[] AESKey, bool doEncryptSend, bool doDecryptRecv, int timeout = 3 * 1000)
        {
            debugN++;
            if (sendbuf.Length > 64)
                throw new Exception("Input parameter error(sendbuf): buf length exceeds 64");
            if (AESKey.Length > 16)
                throw new Exception("Input parameter error(sendbuf): AES key length > 16");

            int nBytesRead = 0;
            byte[] recvPack = new byte[DeviceInputReportByteLength];
            byte[] sendPack = new byte[DeviceInputReportByteLength];
            makeSendPackBuf(sendbuf, ref sendPack, AESKey, doEncryptSend);

            string rtnMsg = sendRecvOneReport(sendPack, ref recvPack, ref nBytesRead, timeout);
            if (nBytesRead == 0)
                throw new Exception(rtnMsg);

            if (nBytesRead < recvlen)
                throw new Exception("Error: response data packet size is less than expected size recvlen!");

            makeRecvBuf(recvPack, ref recvbuf, recvlen, AESKey, doDecryptRecv);
        }

        /// <summary>
        /// Splits a long buffer into report-sized slots of sendPack, each chunk packed by
        /// makeSendPackBuf. The slot count comes from sendPack's length, so the caller sizes it. An
        /// extra slot gets an empty chunk, or throws once the remaining length turns negative.
        /// </summary>
        void makeBigSendPackBuf(byte[] sendbuf, ref byte[] sendPack, byte[] AESKey, bool doEncryptSend)
        {
            int reportSenBytelength = DeviceInputReportByteLength - 1;
            int packnum = sendPack.Length / DeviceInputReportByteLength; 
            
            for (int j = 0; j < packnum; j++)
            {
                // Example with 65-byte reports, a 100-byte sendbuf and a 130-byte sendPack: slot 0
                // takes bytes 0–63 and slot 1 the remaining 36, which encryption pads to 48.
                int sendbufLenPerPack = sendbuf.Length - j * (reportSenBytelength) > reportSenBytelength ? reportSenBytelength : sendbuf.Length - j * (reportSenBytelength);
                byte[] packSendnocry = new byte[sendbufLenPerPack];
                byte[] packSendcry = new byte[DeviceInputReportByteLength];

                Array.Copy(sendbuf, j * (reportSenBytelength), packSendnocry, 0, sendbufLenPerPack);
                makeSendPackBuf(packSendnocry, ref packSendcry, AESKey, doEncryptSend);
                Array.Copy(packSendcry, 0, sendPack, j * DeviceInputReportByteLength, DeviceInputReportByteLength);
            }   
        }
        /// <summary>
        /// Writes the payload into sendPack from index 1 and leaves byte 0 untouched. When
        /// encrypting, it zero-pads to a multiple of 16 (20 bytes become 32) and applies AES-128;
        /// sendPack must hold the padded length plus one.
        /// </summary>
        void makeSendPackBuf(byte[] sendbuf, ref byte[] sendPack, byte[] AESKey, bool doEncryptSend)
        {
            if (doEncryptSend)
            {
                int sendlen = sendbuf.Length;
                if (sendbuf.Length % 16 != 0)
                    sendlen = (sendbuf.Length / 16 + 1) * 16;

                byte[] packSend = new byte[sendlen];
                byte[] packSendEncrypted = new byte[sendlen];

                Array.Copy(sendbuf, packSend, sendbuf.Length);

                byte[] myAESkey = new byte[16];
                Array.Copy(AESKey, myAESkey, AESKey.Length < 16 ? AESKey.Length : 16);
                Aes aesOod = new Aes(Aes.KeySize.Aes128, AESKey);
                aesOod.CipherBlock(packSend, out packSendEncrypted);

                Array.Copy(packSendEncrypted, 0, sendPack, 1, packSendEncrypted.Length);
            }
            else
            {
                Array.Copy(sendbuf, 0, sendPack, 1, sendbuf.Length);
            }
        }

        /// <summary>
        /// Reads recvlen bytes after byte 0. recvbuf is always replaced, never filled in place: by
        /// the decrypted output, which needs whole 16-byte blocks, or by a fresh copy.
        /// </summary>
        void makeRecvBuf(byte[] recvPack, ref byte[] recvbuf, int recvlen, byte[] AESKey, bool doDecryptRecv)
        {
            if (doDecryptRecv)
            {
                if (recvlen % 16 != 0)
                    throw new Exception("Recvlen is not times of 16 for AES decryption!");

                byte[] recvbufEncry = new byte[recvlen];
                Array.Copy(recvPack, 1, recvbufEncry, 0, recvbufEncry.Length); // encrypted data

                byte[] key = new byte[16];
                Array.Copy(AESKey, key, AESKey.Length < 16 ? AESKey.Length : 16);
                Aes aesOod = new Aes(Aes.KeySize.Aes128, AESKey);
                aesOod.InvCipherBlock(recvbufEncry, out recvbuf);
            }
            else
            {
                recvbuf = new byte[recvlen];
                Array.Copy(recvPack, 1, recvbuf, 0, recvbuf.Length);                
            }
        }

        void makeRecvBuf(byte[] recvPack, ref byte[] recvbuf, byte[] AESKey, bool doDecryptRecv)
        {
            makeRecvBuf(recvPack, ref recvbuf, recvPack.Length - 1, AESKey, doDecryptRecv);
        }

        /// <summary>
        /// Encrypts hex-parsed text with AES-256 under a hex-parsed key and sends it as one report.
        /// Only the status string from sendRecvOneReport is returned; the reply left in rcvBuf is
        /// not used.
        /// </summary>
        public string sendAESText(string hexText, string AESKey)
        {
             string sendResult;
            int nbytesRecv = 0;
            byte[] rcvBuf = new byte[DeviceInputReportByteLength];
            byte[] sendBuf = new byte[DeviceOutReportByteLength];

            byte[] bytes = StringUtil.stringToByteArray(hexText.ToString());
            byte[] aesKeyBytes = StringUtil.stringToByteArray(AESKey.ToString());

            // Copies the parsed bytes from index 0 of a block-aligned payload and zero-fills the rest of it.
            byte[] payload = new byte[(sendBuf.Length - 1) / 16 * 16];
            // The payload length rounds the buffer length minus one down to a multiple of 16, such
            // as 64 for a 65-byte buffer; parsed bytes past that are dropped.
            for (int i = 0; i < payload.Length; i++)
            {
                if (i < bytes.Length)
                    payload[i] = bytes[i];
                else
                    payload[i] = 0x00;
            }

            byte[] encrypted;
            Aes oodAes = new Aes(Aes.KeySize.Aes256, aesKeyBytes);
            oodAes.CipherBlock(payload, out encrypted);
            Array.Copy(encrypted, 0, sendBuf, 1, encrypted.Length);

            sendResult = sendRecvOneReport(sendBuf, ref rcvBuf, ref nbytesRecv);

            return sendResult;
        }
    }
}
