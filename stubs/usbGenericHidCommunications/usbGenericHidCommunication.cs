// Stand-in for the outside generic USB HID library the code names
// (usbGenericHidCommunications.usbGenericHidCommunication, the base of 002's usbReferenceDevice),
// written from its callers (002 UsbReferenceDevice, 007/008 EncoderEngine, 008 MainWindow). There is
// no USB here: a report written to the device goes to the simulated encoder (SimulatedEncoder.cs)
// and its answers come back as input reports.
using System;
using System.Threading;

namespace usbGenericHidCommunications
{
    public class usbGenericHidCommunication
    {
        /// <summary>
        /// A report is one zero byte followed by 64 payload bytes, both ways.
        /// </summary>
        const int reportLength = 65;
        const int WM_DEVICECHANGE = 0x0219;

        int vendorId;
        int productId;
        bool deviceAttached = false;
        IntPtr notificationHandle = IntPtr.Zero;
        readonly SimulatedEncoder encoder = new SimulatedEncoder();
        readonly object reportLock = new object();

        /// <summary>
        /// Raised when the device is attached or detached.
        /// </summary>
        public event EventHandler usbEvent;

        public usbGenericHidCommunication(int vid, int pid)
        {
            vendorId = vid;
            productId = pid;
            findTargetDevice();
        }

        public bool isDeviceAttached
        {
            get { return deviceAttached; }
        }

        public int DeviceInputReportByteLength
        {
            get { return reportLength; }
        }

        public int DeviceOutReportByteLength
        {
            get { return reportLength; }
        }

        /// <summary>
        /// The simulated encoder is always plugged in, so this attaches it whatever the ids are.
        /// </summary>
        public bool findTargetDevice()
        {
            bool wasAttached = deviceAttached;
            deviceAttached = true;
            if (!wasAttached && usbEvent != null)
                usbEvent(this, EventArgs.Empty);
            return deviceAttached;
        }

        public void detachUsbDevice()
        {
            deviceAttached = false;
            lock (reportLock)
            {
                encoder.Reset();
            }
            if (usbEvent != null)
                usbEvent(this, EventArgs.Empty);
        }

        public bool registerForDeviceNotifications(IntPtr windowHandle)
        {
            notificationHandle = windowHandle;
            return true;
        }

        /// <summary>
        /// A device-change message makes the library look for the device again.
        /// </summary>
        public void handleDeviceNotificationMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                findTargetDevice();
                handled = true;
            }
        }

        /// <summary>
        /// Byte 0 of the report is not sent; the encoder gets the 64 bytes after it.
        /// </summary>
        public bool writeRawReportToDevice(byte[] outputReportBuffer)
        {
            if (!deviceAttached || outputReportBuffer == null || outputReportBuffer.Length < 2)
                return false;
            byte[] payload = new byte[reportLength - 1];
            Array.Copy(outputReportBuffer, 1, payload, 0, Math.Min(payload.Length, outputReportBuffer.Length - 1));
            lock (reportLock)
            {
                encoder.Receive(payload);
                Monitor.PulseAll(reportLock);
            }
            return true;
        }

        /// <summary>
        /// Waits up to timeout ms for the encoder's next report; on success the buffer holds the whole
        /// report (byte 0 zero) and numberOfBytesRead its length.
        /// </summary>
        public bool readSingleReportFromDevice(ref byte[] inputReportBuffer, ref int numberOfBytesRead, int timeout)
        {
            numberOfBytesRead = 0;
            if (!deviceAttached)
                return false;
            byte[] payload = null;
            DateTime until = DateTime.Now.AddMilliseconds(timeout);
            lock (reportLock)
            {
                while ((payload = encoder.NextReport()) == null)
                {
                    int left = (int)(until - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        return false;
                    Monitor.Wait(reportLock, left);
                }
            }
            if (inputReportBuffer == null || inputReportBuffer.Length < reportLength)
                inputReportBuffer = new byte[reportLength];
            inputReportBuffer[0] = 0x00;
            Array.Copy(payload, 0, inputReportBuffer, 1, payload.Length);
            numberOfBytesRead = reportLength;
            return true;
        }
    }
}
