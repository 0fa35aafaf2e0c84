using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;

using Dormenia.Communication;
using Dormenia.Common.Entities;

// The test client calls the internal control contract.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BackEnd.Tests")]

namespace MineRia
{
    /// <summary>
    /// Start of the encoder service: the encoder device, the engine (its constructor opens the
    /// MineRia host) and the control service host. Endpoints and settings come from App.config.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // The GarvaRix address the data access reads.
            servicesettings.WCFServiceIP = ConfigurationManager.AppSettings["wcfserviceip"];

            usbReferenceDevice usbDevice = new usbReferenceDevice(0x0483, 0x5750);
            EncoderEngine encoderEngine = new EncoderEngine(usbDevice);
            encoderEngine.OnProcessMessage += (sender, msg) => Console.Write(msg);

            ServiceHost controlService = new ServiceHost(new AcsysconnectControlService());
            controlService.Open();

            encoderEngine.Start();
            // The engine runs while the encoder is attached.
            if (usbDevice.isDeviceAttached)
                encoderEngine.ResumeEngine();

            Console.WriteLine("MineRia started.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
