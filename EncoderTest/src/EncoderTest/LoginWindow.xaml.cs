/*
 * Presents the login form, labels it from the message table in English, and probes the stored
 * service URL before the login button is enabled. On login, the typed credentials are checked
 * through LoginHelper, and the status and connect version the server reports are compared against
 * the running assembly. On success the session details are written into the static Login fields,
 * this window is hidden and an encoder status window is opened. The update button opens a modal
 * service dialog and reflects the service address it leaves in servicesettings.
 */
using System;
using Dormenia.Common.Entities;
using Dormenia.Common;
using System.Windows;
using System.Windows.Input;
using System.Configuration;
using Dormenia.Communication;

namespace EncoderTest
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private string inputLangType = string.Empty;
        private string lang1 = string.Empty;
        private string lang2 = string.Empty;
        private string userName = string.Empty;
        private string Password = string.Empty;
        private string login = string.Empty;
        private string cancel = string.Empty;
        private string updateservice = string.Empty;
        public int clientId = 0;

        public LoginWindow()
        {
            InitializeComponent();
            LoginHelper log = new LoginHelper();
            // Labels are always loaded in English here; the client's own language replaces
            // Login.ClientLang only after a successful login.
            string lang = "English";
            Login.ClientLang = lang;
            // The InputLanguageType app setting must exist, as ToString is called directly on the
            // lookup result.
            inputLangType= ConfigurationManager.AppSettings["InputLanguageType"].ToString();

            userName = Messages.GetAcsysconnectMessageByKeyLang("userName", lang);
            Password = Messages.GetAcsysconnectMessageByKeyLang("password", lang);
            login = Messages.GetAcsysconnectMessageByKeyLang("login", lang);
            cancel = Messages.GetAcsysconnectMessageByKeyLang("cancel", lang);
            updateservice = Messages.GetAcsysconnectMessageByKeyLang("updateservice", lang);

            lbUserName.Text = userName;
            lbPassword.Text = Password;
            btnCancel.Content = cancel;
            btnLogin.Content = login;
            btnupdate.Content = updateservice;
            LoginStatus.Text = string.Empty;
            // A missing and an empty wcfserviceip setting both show the same prompt to update the
            // service; only a URL that passes checkservice is copied into
            // servicesettings.WCFServiceIP, and this is the only place in this class that enables
            // the login button.
            if (Properties.Settings.Default["wcfserviceip"] != null)
            {
                if (Properties.Settings.Default["wcfserviceip"].ToString() == "")
                {
                    LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("updateiamsservice", Login.ClientLang);
                }
                else
                {
                    string url = checkservice(Properties.Settings.Default["wcfserviceip"].ToString());
                    if(url=="err")
                    {
                        LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("notvalidserviceurl", Login.ClientLang);
                    }
                    else
                    {
                        servicesettings.WCFServiceIP = Properties.Settings.Default["wcfserviceip"].ToString();
                        btnLogin.IsEnabled = true;
                    }
                }

            }
            else
            {
                LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("updateiamsservice", Login.ClientLang);
            }
        }
        /// <summary>
        /// Certificate callback used by checkservice: a server certificate is accepted only when
        /// the TLS handshake reported no policy errors at all, so a name mismatch or an untrusted
        /// chain fails the request.
        /// </summary>
        public bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Returns "success" only when a GET of the URL succeeds and the lower-cased response body
        /// contains "transferkeyclient"; everything else returns "err". For example, an HTTP 404
        /// makes GetResponse throw a WebException, which the catch turns into "err", as does a
        /// malformed URL.
        /// </summary>
        private string checkservice(string serurl)
        {
            System.Net.HttpWebResponse result = null;
            try
            {
                // Both settings are static on ServicePointManager, so they apply process-wide to
                // every later HttpWebRequest, not just to this probe.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAllCertifications);
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(serurl.ToString().Trim());
                req.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                req.UserAgent = "aaaaaaaa";

                result = (System.Net.HttpWebResponse)req.GetResponse();

                System.IO.Stream ReceiveStream = result.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(ReceiveStream);
                string fullText = sr.ReadToEnd().ToString();
                if (!fullText.ToString().ToLower().Contains("transferkeyclient"))
                    return "err";

                return "success";
            }
            catch(Exception)
            {
                return "err";
            }
            finally
            {
                GC.Collect();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Empty fields are handled first, in order: both empty focuses the user name, only the
        /// password empty focuses the password, and only the user name empty focuses the user name;
        /// each of these clears the status line without contacting the server.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (txtUserName.Text.Trim() == string.Empty && txtPassword.Password.Trim() == string.Empty)
            {
                LoginStatus.Text = string.Empty;
                txtUserName.Focus();
            }
            else if (txtUserName.Text.Trim() != string.Empty && txtPassword.Password.Trim() == string.Empty)
            {
                LoginStatus.Text = string.Empty;
                txtPassword.Focus();
            }
            else if (txtUserName.Text.Trim() == string.Empty)
            {
                LoginStatus.Text = string.Empty;
                txtUserName.Focus();
            }
            else
            {
                string status = string.Empty;

                string serverConVersion = string.Empty;
                string userName = txtUserName.Text.Trim();
                string password = txtPassword.Password.Trim();
                LoginHelper log = new LoginHelper();

                System.Data.DataTable loginresult = new System.Data.DataTable();
                loginresult = log.isValidUser(userName, password);

                // A null table and a table with no rows are both reported as a communication
                // error, and the handler stops there.
                if (loginresult == null)
                {
                    LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("communicationErr", Login.ClientLang);
                    return;
                }

                if (loginresult.Rows.Count == 0)
                {
                    LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("communicationErr", Login.ClientLang);
                    return;
                }

                if (loginresult.Rows.Count > 0)
                {
                    status = loginresult.Rows[0]["Status"].ToString();
                    // ConnectVersion is read on its own because the result may lack that column;
                    // any exception leaves serverConVersion empty, which later skips the version
                    // check.
                    try
                    {
                        serverConVersion = loginresult.Rows[0]["ConnectVersion"].ToString();
                    }
                    catch (Exception) { }
                }

                if (status != string.Empty)
                {
                    string ClientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // Any status other than "Valid User" is itself used as the message key, so the
                    // server decides which text is shown.
                    if (status != "Valid User")
                    {
                        string msg = Messages.GetAcsysconnectMessageByKeyLang(status.Trim(), Login.ClientLang);
                        LoginStatus.Text = msg;
                    }
                    else if (serverConVersion != ClientVersion && !string.IsNullOrEmpty(serverConVersion))
                    {
                        LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("conncetVersion_Mismatch", Login.ClientLang);
                    }
                    else
                    {
                        CommandDBEnginee commandDbEnginee = new CommandDBEnginee();
                        LoginHelper loginHelper = new LoginHelper();
                        // After validation the user id is looked up again from the same
                        // credentials, and the login is recorded before the name, client id and
                        // client language are fetched.
                        int userId = loginHelper.userID(userName, password);
                        commandDbEnginee.UpdateLoginStatus(userId, true, false);
                        string fullName = loginHelper.userFullName(userId);
                        clientId = loginHelper.GetClientId(userId);
                        string ClientLang = loginHelper.GetLanuage(clientId);

                        LoginStatus.Text = string.Empty;
                        EncoderEngine eng = new EncoderEngine(userId);
                        // The window is hidden rather than closed, and the static Login fields are
                        // filled before the EncoderStatusWindow is created and shown.
                        Hide();
                        Login.UserName = userName;
                        Login.password = password;
                        Login.LoggedInUserId = userId;
                        Login.FnameLname = fullName;
                        Login.ClientLang = ClientLang;
                        Login.ClientId = clientId;
                        EncoderStatusWindow encoderWindow = new EncoderStatusWindow();
                        encoderWindow.Show();
                    }
                }
            }
        }

        private void minimizeImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void closeImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void btnupdate_Click(object sender, RoutedEventArgs e)
        {
            Serviceupdate oserv = new Serviceupdate();
            // ShowDialog blocks until the service dialog closes, so servicesettings.WCFServiceIP
            // is read only after the dialog has had its chance to change it.
            oserv.ShowDialog();
             if (servicesettings.WCFServiceIP != null)
            {

                // A non-empty value other than "err" clears the status, and an empty or null value
                // shows the invalid-URL message; the value "err" leaves the current status text
                // unchanged.
                if (servicesettings.WCFServiceIP.ToString().Trim() != "" && servicesettings.WCFServiceIP.ToString().Trim() != "err")
                    LoginStatus.Text = string.Empty;
                else if (servicesettings.WCFServiceIP.ToString().Trim() == "")
                    LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("notvalidserviceurl", Login.ClientLang);
            } 
            else
                LoginStatus.Text = Messages.GetAcsysconnectMessageByKeyLang("notvalidserviceurl", Login.ClientLang);
        }
    }
}
