using System;
using System.Configuration;
using System.IO;

using Dormenia.Common.Entities;
using Dormenia.Communication;

namespace CommunicationExample
{
    /// <summary>
    /// Dormenia.Communication as an encoder station uses it: connects to the encoder (the simulated
    /// one behind the HID stand-in), shakes hands with the key in its slot and prints that key.
    /// Usage: mono CommunicationExample.exe [key to present: blank | blank transfer | blocked]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            servicesettings.WCFServiceIP = ConfigurationManager.AppSettings["wcfserviceip"];
            // The simulated encoder's key slot (README, "Presenting a key").
            if (args.Length > 0)
                File.WriteAllText(Environment.GetEnvironmentVariable("ENCODER_KEY_FILE") ?? "encoder-key.xml", string.Join(" ", args));

            ACEncoderBridge bridge = new ACEncoderBridge();
            bridge.ReferenceUsbDevice = new usbReferenceDevice(0x0483, 0x5750);
            if (!bridge.ConnectToEncoder())
            {
                Console.WriteLine("The encoder does not answer.");
                return;
            }
            bool hasKey = bridge.HandShakeWithKey();
            KeyInformation key = bridge.CurrentKeyInfo;
            if (!hasKey)
            {
                Console.WriteLine("No key of this system in the slot: " + key.KeyType);
                return;
            }
            Console.WriteLine("Key: " + (key.IsTransferKey ? "transfer key" : "user key") + (key.IsBlankKey ? ", blank" : ""));
            Console.WriteLine("System name: " + BitConverter.ToString(key.KeySysName ?? new byte[0]));
        }
    }
}
