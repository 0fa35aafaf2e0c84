// Stand-in for the CDO mail component, written from its caller (001 EmailManagerExt): a message
// sent through System.Net.Mail with the SMTP server, port, authentication, account, password and
// SSL taken from the configuration fields.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace CDO
{
    public enum CdoSendUsing { cdoSendUsingPickup = 1, cdoSendUsingPort = 2 }

    public enum CdoProtocolsAuthentication { cdoAnonymous = 0, cdoBasic = 1 }

    public interface IConfiguration
    {
        ADODB.Fields Fields { get; }
    }

    public class Configuration : IConfiguration
    {
        private readonly ADODB.Fields fields = new ADODB.Fields();

        public ADODB.Fields Fields
        {
            get { return fields; }
        }
    }

    public class Attachments
    {
        internal readonly List<string> files = new List<string>();

        public void DeleteAll()
        {
            files.Clear();
        }
    }

    public class Message
    {
        private const string Schema = "http://schemas.microsoft.com/cdo/configuration/";
        private readonly Configuration configuration = new Configuration();
        private readonly Attachments attachments = new Attachments();

        public IConfiguration Configuration
        {
            get { return configuration; }
        }

        public Attachments Attachments
        {
            get { return attachments; }
        }

        public string From { get; set; }

        /// <summary>
        /// Addresses separated by semicolons.
        /// </summary>
        public string To { get; set; }

        public string CC { get; set; }

        public string Subject { get; set; }

        public string TextBody { get; set; }

        public void AddAttachment(string url, string userName, string password)
        {
            attachments.files.Add(url);
        }

        public void Send()
        {
            ADODB.Fields fields = configuration.Fields;
            SmtpClient client = new SmtpClient(Convert.ToString(fields.Committed(Schema + "smtpserver")), Convert.ToInt32(fields.Committed(Schema + "smtpserverport")));
            client.EnableSsl = Convert.ToBoolean(fields.Committed(Schema + "smtpusessl"));
            if (Convert.ToInt32(fields.Committed(Schema + "smtpauthenticate")) == (int)CdoProtocolsAuthentication.cdoBasic)
            {
                client.Credentials = new NetworkCredential(Convert.ToString(fields.Committed(Schema + "sendusername")), Convert.ToString(fields.Committed(Schema + "sendpassword")));
            }

            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(From);
                AddAddresses(mail.To, To);
                AddAddresses(mail.CC, CC);
                mail.Subject = Subject;
                mail.Body = TextBody;
                foreach (string file in attachments.files)
                {
                    mail.Attachments.Add(new Attachment(file));
                }
                client.Send(mail);
            }
        }

        private static void AddAddresses(MailAddressCollection collection, string addresses)
        {
            foreach (string address in (addresses ?? string.Empty).Split(';'))
            {
                if (address.Trim().Length > 0)
                {
                    collection.Add(address.Trim());
                }
            }
        }
    }
}
