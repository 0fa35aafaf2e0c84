namespace Dormenia.Common
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Mail;

    /// <summary>
    /// Sends mail over SMTP with System.Net.Mail; the parameterless constructor leaves host empty
    /// and port zero, so it only suits callers that never send.
    /// </summary>
    public class EmailManager
    {
        private string mailServerHost;
        private int mailServerPort;
        private string mailServerAccount;
        private string mailServerPassword;
        private bool isEnableSsl;

        public EmailManager()
        {
            this.mailServerHost = string.Empty;
            this.mailServerPort = 0;
            this.mailServerAccount = string.Empty;
            this.mailServerPassword = string.Empty;
            this.isEnableSsl = false;
        }

        public EmailManager(string serverHost, int serverPort, string serverAccount, string serverPassword, bool enableSsl)
        {
            this.mailServerHost = serverHost;
            this.mailServerPort = serverPort;
            this.mailServerAccount = serverAccount;
            this.mailServerPassword = serverPassword;
            this.isEnableSsl = enableSsl;
        }

        #region Normal email

        /// <summary>
        /// Send email without attachments
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="to">Email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body if email</param>
        public void SendEmail(string from, string to, string subject, string content)
        {
            SendEmail(from, to, subject, content, string.Empty);
        }

        /// <summary>
        /// Send email with attachments
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="to">Email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body of email</param>
        /// <param name="filename">Attachment file path</param>
        public void SendEmail(string from, string to, string subject, string content, string filename)
        {
            Attachment attachment = null;

            // An empty or null filename means no attachment; an empty array is passed instead of
            // null.
            if (!string.IsNullOrEmpty(filename))
            {
                attachment = new System.Net.Mail.Attachment(filename);
                this.SendEmail(from, new string[] { to }, null, subject, content, new System.Net.Mail.Attachment[] { attachment });
            }
            else
            {
                this.SendEmail(from, new string[] { to }, null, subject, content, new Attachment[] { });
            }
        }

        /// <summary>
        /// Send email with attachments and cc email
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="to">Email recipents</param>
        /// <param name="cc">CC email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body of email</param>
        /// <param name="filename">Attachment file path</param>
        public void SendEmail(string from, string to, string cc, string subject, string content, string filename)
        {                      
            // Unlike the overload above, the filename is always opened here, so an empty path
            // throws instead of sending without an attachment.
            Attachment attachment = new System.Net.Mail.Attachment(filename);         
            this.SendEmail(from, new string[] { to }, new string[] { cc }, subject, content, new Attachment[] { attachment });
        }

        /// <summary>
        /// Send email with attachments
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="to">Email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body of email</param>
        /// <param name="files">Attachments file path</param>
        public void SendEmail(string from, string to, string subject, string content, string[] files)
        {
            this.SendEmail(from, to, string.Empty, subject, content, files);
        }

        /// <summary>
        /// Send email with attachments and cc email
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="to">Email recipents</param>
        /// <param name="cc">CC email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body of email</param>
        /// <param name="files">Attachments file path</param>
        public void SendEmail(string from, string to, string cc, string subject, string content, string[] files)
        {
            List<Attachment> attachments = new List<System.Net.Mail.Attachment>();

            foreach(string s in files)
            {
                attachments.Add(new System.Net.Mail.Attachment(s));
            }

            // An empty cc becomes null so no blank CC address is added to the message.
            this.SendEmail(from, new string[] { to }, string.IsNullOrEmpty(cc)? null : new string[] { cc }, subject, content, attachments.ToArray());
        }

        /// <summary>
        /// Send email with attachments and cc email
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="addresses">Email recipents</param>
        /// <param name="ccAddresses">CC email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body of email</param>
        /// <param name="files">Attachments file path</param>
        public void SendEmail(string from, string[] addresses, string[] ccAddresses, string subject, string content, string[] files)
        {
            // Each path is opened as an attachment before sending; a missing file throws here,
            // outside the try block of the final overload.
            List<Attachment> attachments = new List<System.Net.Mail.Attachment>();

            foreach (string s in files)
            {
                attachments.Add(new System.Net.Mail.Attachment(s));
            }

            this.SendEmail(from, addresses, ccAddresses, subject, content, attachments.ToArray());
        }

        /// <summary>
        /// Send email with attachments
        /// </summary>
        /// <param name="from">Email sender</param>
        /// <param name="addresses">Email recipents</param>
        /// <param name="ccAddresses">CC email recipents</param>
        /// <param name="subject">Subject of email</param>
        /// <param name="content">Body of email</param>
        /// <param name="attaches">Attachments objects</param>
        public void SendEmail(string from, string[] addresses, string[] ccAddresses, string subject, string content, Attachment[] attaches)
        {           
            // Every failure, including a bad address or server error, is shown in a message box
            // and swallowed, so callers never see an exception.
            System.Net.Mail.SmtpClient mailClient = null;
            System.Net.Mail.MailMessage newMessage = null;
            try
            {                
                mailClient = new SmtpClient();
                mailClient.Host = this.mailServerHost;  // your smtp server address here           
                mailClient.Port = this.mailServerPort;
                // Default Windows credentials are turned off so the configured account and
                // password are the ones sent to the server.
                mailClient.UseDefaultCredentials = false;
                mailClient.Credentials = new NetworkCredential(this.mailServerAccount, this.mailServerPassword);

                mailClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                mailClient.EnableSsl = this.isEnableSsl;
                
                newMessage = new System.Net.Mail.MailMessage();
                newMessage.Subject = subject;
                // The display name is fixed; only the address comes from the caller.
                newMessage.From = new MailAddress(from, "Report Sender");
                
                // 如果收信人是复数，则依次将邮件地址加入到mailclient
                if (addresses != null && addresses.Length > 0)
                {
                    foreach (string s in addresses)
                    {
                        newMessage.To.Add(s);
                    }
                }

                // 如果抄送人是复数，则依次将邮件地址加入到mailclient
                if (ccAddresses != null && ccAddresses.Length > 0)
                {
                    foreach (string s in ccAddresses)
                    {
                        newMessage.CC.Add(s);
                    }
                }
                
                // Set email body
                newMessage.Body = content;

                // Attach files
                if (attaches != null && attaches.Length > 0)
                {
                    foreach(Attachment s in attaches)
                    {
                        newMessage.Attachments.Add(s);
                    }
                }               

                // Synchronous send; the calling thread blocks until the server accepts or rejects
                // the message.
                mailClient.Send(newMessage);
            }
            catch(System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (newMessage != null)
                {
                    newMessage.Dispose();
                }

                if (attaches != null)
                {
                    foreach (Attachment a in attaches)
                    {
                        if (a != null)
                        {
                            a.Dispose();
                        }
                    }
                }

                if (mailClient != null)
                {
                    mailClient.Dispose();
                }
            }            
        }

        #endregion


    }
}
