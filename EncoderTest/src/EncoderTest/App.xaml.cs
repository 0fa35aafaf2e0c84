using System.Windows;
using Dormenia.Communication;

namespace EncoderTest
{
    /// <summary>
    /// The start: the encoder device and the engine that works it are made once, then LoginWindow
    /// opens. The engine thread waits until MainWindow resumes it.
    /// </summary>
    public partial class App : Application
    {
        public static usbReferenceDevice theReferenceUsbDevice;
        public static EncoderEngine encoderEngine;

        protected override void OnStartup(StartupEventArgs e)
        {
            theReferenceUsbDevice = new usbReferenceDevice(0x0483, 0x5750);
            encoderEngine = new EncoderEngine(theReferenceUsbDevice);
            encoderEngine.Start();

            base.OnStartup(e);
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();
        }
    }
}
