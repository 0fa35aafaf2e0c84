using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dormenia.Common.Enums;

namespace EncoderTest
{
    /// <summary>
    /// The window shown after login: the encoder's connect status, its encode status and a detail
    /// line, set through EncoderStatus.
    /// </summary>
    public partial class EncoderStatusWindow : Window
    {
        public EncoderStatusWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The encoder window opens with the status: it registers the device and resumes the
        /// engine for the user who logged in.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow encoderWindow = new MainWindow();
            encoderWindow.Show();
        }

        public void SetEncoderConnectStatus(EnumEncoderConnectStatus encoderConnectStatus)
        {
            DisplayText(tbConnectStatus, encoderConnectStatus.ToString());
        }

        public void SetEncodeStatus(EnumEncoderStatus encoderStatus)
        {
            DisplayText(tbEncodeStatus, encoderStatus.ToString());
        }

        public void SetEncoderDetailDescription(string detailDescription)
        {
            DisplayText(tbDetailDescription, detailDescription);
        }

        /// <summary>
        /// A call from another thread is posted to the window's dispatcher.
        /// </summary>
        private void DisplayText(TextBlock tblock, string text)
        {
            if (tblock.Dispatcher.CheckAccess())
            {
                tblock.Text = text;
            }
            else
            {
                tblock.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => tblock.Text = text));
            }
        }
    }
}
