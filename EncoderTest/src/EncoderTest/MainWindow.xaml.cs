/*
 * Drives a test window for a USB encoder device held in App.theReferenceUsbDevice, together with
 * the shared App.encoderEngine. Window messages for the application's main window handle are
 * hooked and passed to the device. Its attach and detach events switch the device buttons on or
 * off and resume or pause the engine. Typed hex text is sent in clear or AES-encrypted, and each
 * request and reply is logged in msgBox under a shared line number.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Dormenia.Common;

namespace EncoderTest
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public DispatcherTimer tmrContinuousDataCollect;
        public DispatcherTimer tmrDelay;
        /// <summary>
        /// True while the user has paused the engine with the pause button; it keeps a device
        /// reattach from resuming the engine on its own.
        /// </summary>
        private bool bPause = false;

        public MainWindow()
        {
            InitializeComponent();
            // Closing this window shuts down its dispatcher, ending the UI thread's message loop.
            Closed += (sender, e) => Dispatcher.InvokeShutdown();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Device notifications are registered for, and the hook at the end is added to, the
            // handle of Application.Current.MainWindow rather than of this instance.
            IntPtr handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            App.theReferenceUsbDevice.registerForDeviceNotifications(handle);
            App.theReferenceUsbDevice.usbEvent += usbEvent_receiver;
            setLayoutForDevice();
            // When App.encoderEngine is null the += throws, the catch reports it in the log, and
            // the pause button is then disabled below.
            try
            {
                App.encoderEngine.OnProcessMessage += DisplayMessage;
            }
            catch
            {
                DisplayMessageTextBox(msgBox, "Invalid station, encoder engine is not started.");
            }
            if (App.encoderEngine == null)
                btn_pause.IsEnabled = false;

            HwndSource source = HwndSource.FromHwnd(handle);
            source.AddHook(HandleMessages);
        }

        /// <summary>
        /// Every window message goes to the device first; the device may set handled, and the hook
        /// itself always returns zero.
        /// </summary>
        private IntPtr HandleMessages(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            App.theReferenceUsbDevice.handleDeviceNotificationMessages(hWnd, msg, wParam, lParam, ref handled);
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On the UI thread the text is appended directly; from another thread the append and a
        /// scroll to the end are queued at the same priority, so they run in that order.
        /// </summary>
        private void DisplayMessageTextBox(TextBox txtbox, string msg)
        {
            if (txtbox.Dispatcher.CheckAccess())
            {
                txtbox.AppendText(msg + Environment.NewLine);
            }
            else
            {
                txtbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => txtbox.AppendText(msg + Environment.NewLine)));
                txtbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => txtbox.ScrollToEnd()));
            }
        }

        private void DisplayMessageTextBlock(TextBlock tblock, string msg)
        {
            if (tblock.Dispatcher.CheckAccess())
            {
                tblock.Text = msg;
            }
            else
            {
                tblock.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => tblock.Text = msg));
            }
        }

        private void DisplayMessage(object o, string msg)
        {
            DisplayMessageTextBox(msgBox, msg);
        }

        private void usbEvent_receiver(object o, EventArgs e)
        {
            setLayoutForDevice();
        }

        /// <summary>
        /// Always queued through BeginInvoke, even on the UI thread, so the new enabled state takes
        /// effect only after the current handler returns.
        /// </summary>
        private void enableControl(Button btn, bool isEnabled)
        {
            btn.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => btn.IsEnabled = isEnabled));
        }

        private void setLayoutForDevice()
        {
            // Attached enables the device buttons and resumes the engine unless the user paused
            // it; detached disables them and always pauses the engine when one exists.
            if (App.theReferenceUsbDevice.isDeviceAttached)
            {
                DisplayMessageTextBox(msgBox, "Encoder is Connected");
                DisplayMessageTextBlock(statusTextBlock, "Encoder is Connected");
                enableControl(btn_detach, true);
                enableControl(btn_sendClear, true);
                enableControl(btn_sendAes, true);
                enableControl(btn_handshake, true);
                enableControl(btn_pause, true);
                if (!bPause && App.encoderEngine != null)
                    App.encoderEngine.ResumeEngine();
            }
            else
            {
                DisplayMessageTextBox(msgBox, "Encoder is NOT Connected");
                DisplayMessageTextBlock(statusTextBlock, "Encoder is NOT Connected");
                enableControl(btn_detach, false);
                enableControl(btn_sendClear, false);
                enableControl(btn_sendAes, false);
                enableControl(btn_handshake, false);
                enableControl(btn_pause, false);
                if (App.encoderEngine != null)
                    App.encoderEngine.PauseEngine();
            }
        }

        private void btn_enumerate_Click(object sender, RoutedEventArgs e)
        {
            App.theReferenceUsbDevice.findTargetDevice();
            setLayoutForDevice();
        }

        private void btn_sendClear_Click(object sender, RoutedEventArgs e)
        {
            string text = textBox1.Text;
            text = StringUtil.formatHex(text);
            // Plus increments the shared counter and Num reads it unchanged, so a request and its
            // reply share a number, for example 3:request then 3:reply.
            msgBox.AppendText(LineNum.Plus.ToString() + ":" + text + Environment.NewLine);
            string reply = App.theReferenceUsbDevice.sendClearText(text);
            msgBox.AppendText(LineNum.Num.ToString() + ":" + reply + Environment.NewLine);
        }

        private void btn_detach_Click(object sender, RoutedEventArgs e)
        {
            App.theReferenceUsbDevice.detachAllUsbDevice();
            setLayoutForDevice();
        }

        private void HEXBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the first character of the key's name is tested, so Key.D5 is checked as 'D'
            // and Key.NumPad5 as 'N'.
            char keyChar = e.Key.ToString()[0];
            if (StringUtil.isHex(keyChar))
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void btn_sendAes_Click(object sender, RoutedEventArgs e)
        {
            string text = textBox1.Text;
            text = StringUtil.formatHex(text);
            string aesKey = StringUtil.formatHex(tboxAESKey1.Text);
            msgBox.AppendText(LineNum.Plus.ToString() + ":" + text + Environment.NewLine);
            string reply = App.theReferenceUsbDevice.sendAESText(text, aesKey);
            msgBox.AppendText(LineNum.Num.ToString() + ":" + reply + Environment.NewLine);
        }

        private void NumBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row and keypad digits pass; every other key, including Backspace and Tab,
            // is marked handled and suppressed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Toggles between pausing and resuming the engine, keeping the button caption and bPause
        /// in step.
        /// </summary>
        private void btn_pause_Click(object sender, RoutedEventArgs e)
        {
            if (!bPause)
            {
                App.encoderEngine.PauseEngine();
                btn_pause.Content = "Resume";
                bPause = true;
            }
            else
            {
                App.encoderEngine.ResumeEngine();
                btn_pause.Content = "Pause";
                bPause = false;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (App.encoderEngine != null)
            {
                // OnExiting is set before ResumeEngine, so the flag is already true when a paused
                // engine is resumed.
                App.encoderEngine.OnExiting = true;
                App.encoderEngine.ResumeEngine();
            }
            if (App.theReferenceUsbDevice != null)
            {
                App.theReferenceUsbDevice.usbEvent -= usbEvent_receiver;
            }
        }

        /// <summary>
        /// Static counter shared by every MainWindow instance for the whole process; Plus
        /// pre-increments, so its first call returns 1.
        /// </summary>
        public static class LineNum
        {
            private static int _num = 0;

            public static int Plus
            {
                get { return ++_num; }
            }

            public static int Num
            {
                get { return _num; }
            }
        }
    }
}
