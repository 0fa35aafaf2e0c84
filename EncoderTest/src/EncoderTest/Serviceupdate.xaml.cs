using System;
using System.Windows;
using Dormenia.Common;
using Dormenia.Common.Entities;

namespace EncoderTest
{
    /// <summary>
    /// Dialog that changes the stored service address (Properties.Settings wcfserviceip). The
    /// address it accepts is saved and copied into servicesettings; an emptied address leaves
    /// servicesettings.WCFServiceIP empty.
    /// </summary>
    public partial class Serviceupdate : Window
    {
        public Serviceupdate()
        {
            InitializeComponent();
            txtServiceUrl.Text = Properties.Settings.Default.wcfserviceip;
            btnUpdate.Content = Messages.GetAcsysconnectMessageByKeyLang("updateservice", Login.ClientLang);
        }

        /// <summary>
        /// An address is accepted on the same test as at login: its page must contain
        /// "transferkeyclient". A refused address keeps the dialog open with a message.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            string url = txtServiceUrl.Text.Trim();
            if (url != "" && !IsTransferkeyService(url))
            {
                lbStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("notvalidserviceurl", Login.ClientLang);
                return;
            }
            if (url != "")
            {
                Properties.Settings.Default.wcfserviceip = url;
                Properties.Settings.Default.Save();
            }
            servicesettings.WCFServiceIP = url;
            Close();
        }

        private bool IsTransferkeyService(string url)
        {
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.Headers[System.Net.HttpRequestHeader.UserAgent] = "aaaaaaaa";
                    return client.DownloadString(url).ToLower().Contains("transferkeyclient");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
